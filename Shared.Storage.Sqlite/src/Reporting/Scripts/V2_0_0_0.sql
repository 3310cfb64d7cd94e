create table {tablePrefix}CommonGroup (CommonId integer primary key, Key text not null);
create table {tablePrefix}CommonGroupList (CommonId integer primary key, Key text not null);
create table {tablePrefix}Group (ReportId integer not null, GroupId integer not null, Name text, Other text, primary key (ReportId, GroupId));
