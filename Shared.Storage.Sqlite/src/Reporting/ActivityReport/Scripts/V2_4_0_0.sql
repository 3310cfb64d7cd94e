create table {tablePrefix}ActivityByHour (ReportId integer not null, Hour text not null, ActivityId integer not null);
