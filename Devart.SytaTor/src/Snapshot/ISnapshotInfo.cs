namespace Devart.SytaTor.Snapshot
{
	/// <summary>
	/// Describes a schema snapshot that a recent project compares.
	/// </summary>
	public interface ISnapshotInfo
	{
	}
}
