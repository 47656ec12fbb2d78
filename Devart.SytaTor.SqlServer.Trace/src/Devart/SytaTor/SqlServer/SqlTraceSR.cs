/*
 * Supplies the fixed English texts of the server events profiler. These are the wizard caption,
 * the caption and description of each wizard page (General, Events, Actions, Columns, Filters),
 * its validation and warning messages, and the labels of its commands and toolbar. Each text is a
 * read-only static property returning a literal, so every read gives the same string and nothing
 * is loaded from resources.
 */
namespace Devart.SytaTor.SqlServer
{
	/// <summary>
	/// Strings of the server events profiler.
	/// </summary>
	public static class SqlTraceSR
	{
		public static string ChooseTraceFile { get { return "Choose the file the trace is saved to."; } }
		/// <summary>
		/// Sends the user to the page whose caption is ProfilerFiltersPageCaption, so the two texts
		/// should name the same page.
		/// </summary>
		public static string CorrectXEventFilter { get { return "The event filter is not correct. Correct it on the Filters page."; } }
		public static string New { get { return "New"; } }
		public static string NewEventsProfiler { get { return "Events Profiler"; } }
		public static string NoPermissionToWriteCreateFile { get { return "You have no permission to create or write the file."; } }
		public static string Open { get { return "Open"; } }
		public static string OpenEventsProfilerProject { get { return "Events Profiler Project"; } }
		public static string ProfilerActionsPageCaption { get { return "Actions"; } }
		public static string ProfilerActionsPageDescription { get { return "Select the actions whose data is added to each event."; } }
		public static string ProfilerColumnsPageCaption { get { return "Columns"; } }
		public static string ProfilerColumnsPageDescription { get { return "Select the columns the trace shows."; } }
		/// <summary>
		/// File dialog filters are pairs of display text and pattern separated by '|': here
		/// profiler data files come first and all files second.
		/// </summary>
		public static string ProfilerDataFileFilter { get { return "Profiler data files (*.pdtf)|*.pdtf|All files (*.*)|*.*"; } }
		public static string ProfilerEventsPageCaption { get { return "Events"; } }
		public static string ProfilerEventsPageDescription { get { return "Select the server events to trace."; } }
		public static string ProfilerFiltersPageCaption { get { return "Filters"; } }
		public static string ProfilerFiltersPageDescription { get { return "Set the conditions an event must meet to be traced."; } }
		public static string ProfilerGeneralPageCaption { get { return "General"; } }
		public static string ProfilerGeneralPageDescription { get { return "Choose the connection, the template and where the trace is saved."; } }
		public static string ProfilerWizardCaption { get { return "Profile Server Events"; } }
		public static string SelectXEvent { get { return "Select at least one event to trace."; } }
		public static string ServerNotSupportXEvents { get { return "The server does not support extended events."; } }
		public static string ToolbarProfiler { get { return "Profiler"; } }
		public static string WarningTextDirectoryNotExists { get { return "The folder does not exist."; } }
		public static string WarningTextInvalidChars { get { return "The file name contains invalid characters."; } }
		/// <summary>
		/// {0} is a composite-format placeholder: string.Format(WarningTextSpecifyName, ".pdtf")
		/// reads "Specify a file name with the .pdtf extension."
		/// </summary>
		public static string WarningTextSpecifyName { get { return "Specify a file name with the {0} extension."; } }
	}
}
