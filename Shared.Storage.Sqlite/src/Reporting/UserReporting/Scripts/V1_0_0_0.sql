create table {tablePrefix}User (ReportId integer not null, UserId integer not null, Name text, primary key (ReportId, UserId));
