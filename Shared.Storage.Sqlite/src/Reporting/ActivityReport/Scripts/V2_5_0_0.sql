alter table {tablePrefix}Activity add column IsActive boolean;
