create table if not exists {tableName} (EntityId text primary key, EntityType text not null, CurrentChangeSequence integer not null, CurrentChangeType integer not null, BaseState text);
