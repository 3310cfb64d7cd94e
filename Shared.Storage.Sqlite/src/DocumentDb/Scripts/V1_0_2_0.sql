create table DatabaseRegistry (Key text primary key, Timestamp integer not null, Value text);
