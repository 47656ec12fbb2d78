/*
 * Storage kinds with fixed numbers; zero is Unknown, the enum's default value.
 */
namespace Devart.SytaTor.StartPage.ViewModels
{
	enum StorageType
	{
		Unknown = 0,
		Database = 1,
		Project = 2,
		Snapshot = 3,
		Backup = 4,
		VersionControl = 5,
		ScriptsFolder = 6,
		SourceControl = 7,
		VersionedSnapshot = 8,
		Empty = 9
	}
}
