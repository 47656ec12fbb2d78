namespace Devart.SytaTor.Controls
{
	/// <summary>
	/// Ids of the studio's tool windows.
	/// </summary>
	internal static class ToolWindows
	{
		public static string DataSource { get { return "7D1C4E0B-2F3A-4B6C-9E1D-5A8F0C2B3D41"; } }

		public static string SqlSearch { get { return "3B9E2A6F-8C4D-4E1A-B7F2-0D6C5A9E1F72"; } }
	}

	/// <summary>
	/// Ids of the data report designer's tool windows.
	/// </summary>
	internal static class DataReportToolWindows
	{
		public static string GroupAndSortWindow { get { return "A4E7C1D2-5B3F-4A8E-9C6D-2F1B0E7A3C58"; } }

		public static string ScripErrorsToolWindow { get { return "C8F2B5A1-6D4E-4F9A-8B3C-7E0D1A2F5B96"; } }

		public static string ToolboxWindow { get { return "E1A9D3C7-2B6F-4C5E-A8D4-9F3B7C0E6A21"; } }
	}
}
