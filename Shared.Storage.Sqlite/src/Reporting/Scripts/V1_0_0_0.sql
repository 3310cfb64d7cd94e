create table {tablePrefix}Entity (EntityId integer primary key, Key text not null);
