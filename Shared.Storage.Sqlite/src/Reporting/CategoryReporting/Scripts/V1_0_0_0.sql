create table {tablePrefix}Category (ReportId integer not null, CategoryId integer not null, Name text, primary key (ReportId, CategoryId));
