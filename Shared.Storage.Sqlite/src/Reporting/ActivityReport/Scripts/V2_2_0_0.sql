create index {tablePrefix}Activity_Start on {tablePrefix}Activity (ReportId, StartLocalTime);
