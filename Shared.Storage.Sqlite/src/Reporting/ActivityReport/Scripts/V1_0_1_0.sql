create table {tablePrefix}ActivityEntity (ActivityId integer not null, EntityId integer not null);
