create table {tablePrefix}Activity (ActivityId integer primary key, ReportId integer not null, StartLocalTime text, EndLocalTime text);
