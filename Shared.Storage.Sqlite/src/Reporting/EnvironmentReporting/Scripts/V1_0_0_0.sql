create table {tablePrefix}Environment (ReportId integer not null, EnvironmentId integer not null, Name text, primary key (ReportId, EnvironmentId));
