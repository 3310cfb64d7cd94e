create table if not exists {tableName} (EntityId text primary key, CurrentChangeSequence integer not null, CurrentChangeType integer not null);
