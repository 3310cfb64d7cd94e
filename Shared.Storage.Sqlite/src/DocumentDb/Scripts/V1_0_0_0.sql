create table Document (Key text primary key, Timestamp integer not null, Value text);
