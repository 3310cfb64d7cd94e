create table {tablePrefix}Team (ReportId integer not null, TeamId integer not null, Name text, primary key (ReportId, TeamId));
