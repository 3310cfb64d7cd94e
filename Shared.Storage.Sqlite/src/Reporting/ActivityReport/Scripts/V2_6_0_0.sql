create unique index {tablePrefix}CommonGroup_Key on {tablePrefix}CommonGroup (Key);
