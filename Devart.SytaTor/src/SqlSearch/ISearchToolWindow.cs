namespace Devart.SytaTor.SqlSearch.Interfaces
{
	/// <summary>
	/// What a search starts from.
	/// </summary>
	public enum ObjectSearchMode
	{
		Default
	}

	/// <summary>
	/// The control hosted in the SQL search tool window.
	/// </summary>
	public interface ISearchToolWindow
	{
		void InitializeSearch(ObjectSearchMode mode);
	}
}
