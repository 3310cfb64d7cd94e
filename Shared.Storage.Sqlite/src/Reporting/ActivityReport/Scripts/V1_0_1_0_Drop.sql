drop table if exists {tablePrefix}ActivityEntity;
drop table if exists {tablePrefix}Activity;
