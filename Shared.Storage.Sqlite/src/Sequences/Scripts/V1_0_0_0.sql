create table Sequence (Name text primary key, Value integer not null);
