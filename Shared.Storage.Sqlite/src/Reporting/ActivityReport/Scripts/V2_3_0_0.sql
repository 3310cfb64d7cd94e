create index {tablePrefix}Group_Name on {tablePrefix}Group (ReportId, Name);
