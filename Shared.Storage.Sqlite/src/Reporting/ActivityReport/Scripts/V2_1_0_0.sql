alter table {tablePrefix}CommonGroup add column UpperKey text;
alter table {tablePrefix}CommonGroupList add column UpperKey text;
update {tablePrefix}CommonGroup set UpperKey = upper(Key);
update {tablePrefix}CommonGroupList set UpperKey = upper(Key);
