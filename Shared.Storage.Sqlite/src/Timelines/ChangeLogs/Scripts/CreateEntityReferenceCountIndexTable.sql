create table if not exists {tableName} (EntityId text primary key, ReferenceCount integer not null);
