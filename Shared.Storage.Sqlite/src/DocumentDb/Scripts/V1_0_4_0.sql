create table Report (ReportId integer primary key, Key text not null unique);
