/// <summary>
/// Numbers update, backup, extraction and rollback states as fixed ints; Initializing, zero, is the
/// default.
/// </summary>
internal enum State : int {
	Initializing = 0,
	UpdateFlagNotFound = 1,
	UpdateFileNotFound = 2,
	CleaningOldBackups = 3,
	BackingUpCurrentInstall = 4,
	BackupFailed = 5,
	Extracting = 6,
	ExtractionFailed = 7,
	CleaningUp = 8,
	Finished = 9,
	RollingBack = 10,
}
