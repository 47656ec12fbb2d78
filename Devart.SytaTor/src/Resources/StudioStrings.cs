/*
 * Groups the studio's fixed English UI texts into static classes by area. StudioSR covers the main
 * menus, commands and start page; each smaller class covers one area, such as tasks, unit tests,
 * diagrams, comparison, data generation, documentation, data reports, projects, the query builder,
 * common services, code completion and debugging. Every member is a read-only static property
 * returning a literal, so the texts never change at run time.
 */
namespace Devart.SytaTor
{
	/// <summary>
	/// Studio strings: menu and command texts, start page texts.
	/// </summary>
	public static class StudioSR
	{
		/// <summary>
		/// In menu text an ampersand before a letter makes that letter the access key, shown
		/// underlined and reached with Alt; a doubled ampersand shows a literal '&amp;'.
		/// </summary>
		public static string DatabaseBar_DisplayName { get { return "&Database"; } }
		public static string DataComparisonToolCmdText { get { return "New Data Comparison"; } }
		public static string DataComparisonToolCmdTooltip { get { return "Creates a new data comparison"; } }
		public static string FindDataCmdText { get { return "Find Data"; } }
		public static string FindDataCmdTooltip { get { return "Searches data in the database"; } }
		public static string MenuPopupFormatText { get { return "Format"; } }
		public static string MenuPopupRefactoringText { get { return "Refactoring"; } }
		public static string MenuPopupSettingsText { get { return "Settings"; } }
		public static string NewQueryBuilderToolCmdTooltip { get { return "Creates a new query in the visual query builder"; } }
		public static string NewQueryProfilerToolCmdText { get { return "New Query Profiler"; } }
		public static string NewQueryProfilerToolCmdTooltip { get { return "Creates a new SQL document in profiling mode"; } }
		/// <summary>
		/// There are two labels for the same command: the full "New SQL" here, and below a short
		/// form with an access key on S for use inside a menu.
		/// </summary>
		public static string NewSqlEditorCmdText { get { return "New SQL"; } }
		public static string NewSqlEditorCmdText2 { get { return "&SQL"; } }
		public static string NewSqlEditorCmdToolTip { get { return "Creates a new SQL document"; } }
		public static string NewSqlEditorToolCmdTooltip { get { return "Creates a new SQL document"; } }
		/// <summary>
		/// These two texts describe the empty state of the recent projects list: a title first,
		/// then a hint below it.
		/// </summary>
		public static string RecentFilesControl_NoRecentProjects { get { return "No recent projects"; } }
		public static string RecentFilesControl_NoRecentProjectsDescription { get { return "Projects you open or save are listed here"; } }
		/// <summary>
		/// Labels ending in a colon are followed by a value, such as a server or connection name.
		/// </summary>
		public static string Server { get { return "Server:"; } }
		public static string Standard { get { return "Standard"; } }
		public static string StartPageCaption { get { return "Start Page"; } }
		public static string StartPageConnection { get { return "Connection:"; } }
	}

	public static class MsSqlSR
	{
		public static string TasksMenuText { get { return "&Tasks"; } }
	}

	public static class TestSupportSR
	{
		public static string UnitTests { get { return "&Unit Test"; } }
	}

	public static class DiagrammingSR
	{
		/// <summary>
		/// Access keys within one menu should differ (here A, H, L, O, S and V), so that each Alt
		/// shortcut reaches a single item.
		/// </summary>
		public static string AlignMenu { get { return "&Align"; } }
		public static string HorizontalSpacingMenu { get { return "&Horizontal Spacing"; } }
		public static string LayoutMenu { get { return "&Layout"; } }
		public static string OrderMenu { get { return "&Order"; } }
		public static string SameSizeMenu { get { return "Make &Same Size"; } }
		public static string ToolbarDiagram { get { return "Diagram"; } }
		public static string VerticalSpacingMenu { get { return "&Vertical Spacing"; } }
	}

	public static class CompareSR
	{
		public static string ComparisonDocumentMenu { get { return "&Comparison"; } }
		public static string FilterCmdText { get { return "Filter"; } }
	}

	public static class DataGeneratorSR
	{
		/// <summary>
		/// The trailing ellipsis marks a command that opens a dialog or wizard before it does its
		/// work.
		/// </summary>
		public static string DataGeneratorCommandText { get { return "New Data Generation..."; } }
		public static string DataGeneratorCommandToolTipText { get { return "Generates test data for the database"; } }
	}

	public static class DocumenterSR
	{
		public static string DocumenterCommandText { get { return "New Database Documentation..."; } }
		public static string DocumenterCommandToolTipText { get { return "Creates documentation for the database"; } }
	}

	public static class DataReportSR
	{
		public static string CenterInFormMenu { get { return "&Center in Form"; } }
		public static string ToolbarDataReport { get { return "Data Report"; } }
	}

	public static class ProjectsSR
	{
		public static string FileRecentProjectsBarDisplayName { get { return "Recent &Projects"; } }
		public static string MoveToProject { get { return "&Move to Project"; } }
		public static string Project { get { return "Project"; } }
		public static string ProjectBarDisplayName { get { return "&Project"; } }
	}

	public static class QueryBuilderSR
	{
		public static string QueryMenu { get { return "&Query"; } }
	}

	public static class CommonServicesSR
	{
		public static string Connection { get { return "Connection"; } }
		public static string ProfilerHistoryMenu { get { return "Profiler History"; } }
		public static string SqlMenu { get { return "&SQL"; } }
	}

	public static class SqlCompleteSR
	{
		public static string EditCodeCompletionBar_DisplayName { get { return "Code Completion"; } }
	}

	public static class DebuggerSR
	{
		/// <summary>
		/// The menu texts carry access keys, while the toolbar caption has none, since an ampersand
		/// is only read as an access key in menu text.
		/// </summary>
		public static string MenuDebug { get { return "&Debug"; } }
		public static string MenuDebugWindows { get { return "&Windows"; } }
		public static string ToolbarDebug { get { return "Debug"; } }
	}
}
