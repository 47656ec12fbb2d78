/*
 * Places existing commands into the shell's menus and bars through the command-bar service.
 * AddLanguageServiceBars puts completion, formatting and comment commands into the code-editor
 * context menu and the Text bar. AddDocumentBars adds execution and option entries and a
 * database-menu script command, and it adds schema-export entries only when the ExecuteScript
 * feature is available.
 */
using Devart;
using Devart.Shell;

namespace Devart.SytaTor
{
	/// <summary>
	/// Setup UI utility class.
	/// </summary>
	class MiniToolsUI
	{
		public static void AddLanguageServiceBars()
		{
			var cbs = ServiceManager.CommandBars;

			// Each call names a command by id and category, then the target bar and a number. The
			// close numbers 510, 511 and 512 keep the three format commands together in
			// PopupCodeEditor.
			cbs.AddBarControl(CommandBarControlType.Command, "CodeCompletionInDocument", "SqlComplete",
				"PopupCodeEditor", 400, null);

			cbs.AddBarControl(CommandBarControlType.Command, "FormatDocument", "TextEditor",
				"PopupCodeEditor", 510, null);
			cbs.AddBarControl(CommandBarControlType.Command, "FormatSelection", "Language",
				"PopupCodeEditor", 511, null);
			cbs.AddBarControl(CommandBarControlType.Command, "FormatCurrentStatement", "Language",
				"PopupCodeEditor", 512, null);

			cbs.AddBarControl(CommandBarControlType.Command, "CommentCode", "Language", "Text", 1510, null);
			cbs.AddBarControl(CommandBarControlType.Command, "UncommentCode", "Language", "Text", 1520, null);

			cbs.AddBarControl(CommandBarControlType.Command, "FormatDocument", "TextEditor",
				"Text", 2110, null);
			cbs.AddBarControl(CommandBarControlType.Command, "FormatCurrentStatement", "Language",
				"Text", 2111, null);
		}

		public static void AddDocumentBars()
		{
			ICommandBarService cbs = ServiceManager.CommandBars;

			cbs.AddBarControl(CommandBarControlType.Command, "ExecutionOptions", "Document",
				"PopupCodeEditor", 3600, null);
			cbs.AddBarControl(CommandBarControlType.Command, "Options", "Document",
				"PopupCodeEditor", 3650, null);
			cbs.AddBarControl(CommandBarControlType.Command, "ExecuteScript", "Database",
				"CRDatabaseMenu", 3020, null);

			// ExecuteScript in the Database category is placed unconditionally above. This branch
			// first lets StudioUI set up its schema-export bars, then adds the
			// SchemaExport-category entry to CRDatabaseMenu at the same number, 3020.
			if (ServiceManager.Features.IsAvailable("ExecuteScript"))
			{
				StudioUI.AddSchemaExportBars();

				cbs.AddBarControl(CommandBarControlType.Command, "ExecuteScript", "SchemaExport",
				"CRDatabaseMenu", 3020, null);
			}
		}
	}
}
