drop table if exists {tablePrefix}Entity;
