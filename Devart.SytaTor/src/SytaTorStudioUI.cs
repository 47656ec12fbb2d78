/*
 * Builds the studio's commands and menus and connects its own commands to handlers. SetupUI
 * registers commands with the command service and creates the standard toolbar and the database
 * submenu. It then places command controls into menus and toolbars, gating many of them on
 * ServiceManager.Features. RegisterCommandHandlers binds NewSql, NewQuery and UnsupportedFeature
 * to private static handlers, repeating the QueryBuilder check that SetupUI uses when adding
 * NewQuery. The handlers open new SQL or query-design documents in a window, or show a
 * not-supported message.
 */
using Devart;
using Devart.Shell;
using System;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;

namespace Devart.SytaTor
{
	/// <summary>
	/// Setup UI utility class.
	/// </summary>
	internal class SytaTorStudioUI
	{
		/// <summary>
		/// The private constructor prevents instances, leaving the class as a holder of static
		/// methods.
		/// </summary>
		private SytaTorStudioUI()
		{
		}

		/// <summary>
		/// Setup Studio UI.
		/// </summary>
		public static void SetupUI()
		{
			ICommandService commands = ServiceManager.Commands;
			ICommandBarService commandBars = ServiceManager.CommandBars;

			commands.AddCommand("NewSql", "Standard",
				"File",
				StudioSR.NewSqlEditorCmdText2, StudioSR.NewSqlEditorCmdToolTip, 800, CommandBehaviour.New);

			if (ServiceManager.Features.IsAvailable("QueryBuilder"))
			{
				commands.AddCommand("NewQuery", "Standard", 
					"File",
					SR.NewQueryBuilderNewCmdText, StudioSR.NewQueryBuilderToolCmdTooltip, 1900, CommandBehaviour.New);
			}

			// UnsupportedFeature gets no menu, text or tooltip, -1 as its number, and no bar
			// placement in this class. Its handler only shows a not-supported message.
			commands.AddCommand("UnsupportedFeature", "Standard", null, null, null, -1, CommandBehaviour.New);

			// This creates ToolbarStandard, which the later toolbar placements target.
			commandBars.AddCommandBar(CommandBarType.StandardToolbar, "ToolbarStandard", StudioSR.Standard,
				null, 10, true, null, null, Guid.Empty);

			// Insert Commands in Help Menu
			commandBars.AddBarControl(CommandBarControlType.Command, "ShowContents", "Standard", 
				"CRHelpMenu", 1010, null);
			commandBars.AddBarControl(CommandBarControlType.Command, "Feedback", "Standard", 
				"CRHelpMenu", 3020, null);
			commandBars.AddBarControl(CommandBarControlType.Command, "SuggestFeature", "Standard", 
				"CRHelpMenu", 3025, null);
			commandBars.AddBarControl(CommandBarControlType.Command, "CheckUpdates", "Standard", 
				"CRHelpMenu", 3030, null);

			if (ServiceManager.Features.IsAvailable("DatabaseExplorer"))
				commandBars.AddBarControl(CommandBarControlType.Command, "ShowExplorer",
					"ObjectExplorer",
					"CRViewMenu", 1010, null);

			if (ServiceManager.Features.IsAvailable("SummaryWindow"))
				commandBars.AddBarControl(CommandBarControlType.Command, "ShowSummary",
					"SytaTor",
					"CRViewMenu", 1040, null);

			if (ServiceManager.Features.IsAvailable("DocumentOutline"))
				commandBars.AddBarControl(CommandBarControlType.Command, "ShowDocOutline",
					"SytaTor",
					"CRViewMenu", 1530, null);

			// Database Menu
			commandBars.AddBarControl(CommandBarControlType.Command, "NewConnectionNew",
				"SytaTor",
				"CRDatabaseMenu", 510, null);

			// NewConnectionNew appears twice: in the database menu and again in the
			// DocumentConnection bar.
			commandBars.AddBarControl(CommandBarControlType.Command, "NewConnectionNew", "SytaTor",
				"DocumentConnection", 505, null);

			// ConnectionManager is likewise placed in both bars, and only when the feature is
			// available.
			if (ServiceManager.Features.IsAvailable("ConnectionManager"))
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "ConnectionManager",
					"SytaTor",
					"CRDatabaseMenu", 520, null);
				commandBars.AddBarControl(CommandBarControlType.Command, "ConnectionManager",
					"SytaTor",
					"DocumentConnection", 520, null);
			}

			// Adds CRDatabaseMenu as a submenu of CRMainMenu at 540. The database entries above
			// are all placed into this bar id.
			commandBars.AddCommandBar(CommandBarType.SubMenu, "CRDatabaseMenu", StudioSR.DatabaseBar_DisplayName, 
				"CRMainMenu", 540, true, null, null, Guid.Empty);


			// Standard Toolbar
			commandBars.AddBarControl(CommandBarControlType.Command, "NewSql",
				"Standard",
				"ToolbarStandard", 510, CommandBarItemFlags.BeginAGroup);

			if (ServiceManager.Features.IsAvailable("QueryBuilder"))
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "NewQuery",
					"Standard",
					"ToolbarStandard", 520, CommandBarItemFlags.BeginAGroup);

				// NewFile is added only when QueryBuilder and at least one of the two comparer
				// features are available.
				if (ServiceManager.Features.IsAvailable("DataComparer") || ServiceManager.Features.IsAvailable("SchemaComparer"))
				{
					commandBars.AddBarControl(CommandBarControlType.Command, "NewFile",
					  "Standard",
					  "ToolbarStandard", 540, null);
				}
			}

			// Open is a drop-down fed by PopupRecentFiles. Undo and Redo below are split buttons
			// fed by their own popup lists.
			commandBars.AddBarControl(CommandBarControlType.DropDownButton, "Open",
				"Standard",
				"ToolbarStandard", 1010, "PopupRecentFiles");

			commandBars.AddBarControl(CommandBarControlType.Command, "Save",
				"Standard",
				"ToolbarStandard", 1020, null);

			commandBars.AddBarControl(CommandBarControlType.Command, "SaveAll",
				"Standard",
				"ToolbarStandard", 1030, null);

			commandBars.AddBarControl(CommandBarControlType.Command, "Cut", "Standard",
				"ToolbarStandard", 1510, null);

			commandBars.AddBarControl(CommandBarControlType.Command, "Copy", "Standard",
				"ToolbarStandard", 1520, null);

			commandBars.AddBarControl(CommandBarControlType.Command, "Paste", "Standard",
				"ToolbarStandard", 1530, null);

			commandBars.AddBarControl(CommandBarControlType.SplitDropDownButton, "Undo",
				"Standard",
				"ToolbarStandard", 2010, "PopupUndoList");

			commandBars.AddBarControl(CommandBarControlType.SplitDropDownButton, "Redo",
				"Standard",
				"ToolbarStandard", 2020, "PopupRedoList");

			// With either comparer tool behaviour, NewSql goes straight into CRFileMenu. Otherwise
			// NewSqlTool goes into CRFileNew at 1010.
			if (ServiceManager.Features.IsAvailable("DataComparerToolBehavior") ||
				ServiceManager.Features.IsAvailable("SchemaComparerToolBehavior"))
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "NewSql",
					"Standard",
					"CRFileMenu", 420, null);
			}
			else
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "NewSqlTool",
					"Standard",
					"CRFileNew", 1010, null);
			}

			if (ServiceManager.Features.IsAvailable("QueryBuilder"))
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "NewQueryTool",
					"Standard",
					"CRFileNew", 1020, null);
			}

			if (ServiceManager.Features.IsAvailable("StartPage"))
				commandBars.AddBarControl(CommandBarControlType.Command, "ShowStartPage",
					"Standard",
					"CRViewMenu", 900, null);

			if (ServiceManager.Features.IsAvailable("Search"))
			{
				commandBars.AddBarControl(CommandBarControlType.Command, "FindObjectMenu", "SytaTor",
					"CRDatabaseMenu", 2515, null);
			}
		}

		/// <summary>
		/// Register command handlers for Studio.
		/// </summary>
		public static void RegisterCommandHandlers(ICommandTarget commandTarget)
		{
			// Handlers are matched by the same id and category pair used in SetupUI.
			commandTarget.RegisterCommandHandlers("NewSql", "Standard", NewSql_Invoke, null);

			if (ServiceManager.Features.IsAvailable("QueryBuilder"))
				commandTarget.RegisterCommandHandlers("NewQuery", "Standard", NewQuery_Invoke, null);

			commandTarget.RegisterCommandHandlers("UnsupportedFeature", "Standard", UnsupportedFeature_Invoke, null);
		}

		/// <summary>
		/// The connection is inherited only when the active document is a SQL document whose window
		/// is also the active window. When another window has focus, the new editor starts without
		/// a copied connection.
		/// </summary>
		private static void NewSql_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ISqlDocument sqlDocument = null;
			if (ServiceManager.Documents.ActiveDocument != null && ServiceManager.Windows.ActiveWindow == ServiceManager.Documents.ActiveDocument.Window)
				sqlDocument = ServiceManager.Documents.ActiveDocument as ISqlDocument;

			IDocument document = ServiceManager.Documents.CreateDocument(DocumentUtils.GenerateSqlMoniker(string.Empty, "Code"),
				"Code", Guid.Empty, true, null, null, null);

			if (sqlDocument != null)
			{
				// The new document is cast directly, so a created "Code" document that is not both
				// ISqlDocument and IConnectable would throw InvalidCastException.
				IConnectable connectable = (IConnectable)(ISqlDocument)document;
				connectable.ConnectionSupport = ((IConnectable)sqlDocument).ConnectionSupport;
				connectable.DatabaseName = ((IConnectable)sqlDocument).DatabaseName;
			}
			// The connection and database are copied before the window is created, so the window
			// opens with them already set.
			ServiceManager.Windows.CreateDocumentWindow(document);
		}

		/// <summary>
		/// Opens a new "Design" document in a window. Unlike NewSql, it copies no connection from
		/// the active document.
		/// </summary>
		private static void NewQuery_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument document = ServiceManager.Documents.CreateDocument(DocumentUtils.GenerateSqlMoniker(string.Empty, "Design"),
				"Design", Guid.Empty, true, null, null, null);
			ServiceManager.Windows.CreateDocumentWindow(document);
		}

		/// <summary>
		/// Shows the FeatureNotSupported text and ignores the command, status and instance
		/// arguments.
		/// </summary>
		private static void UnsupportedFeature_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			SytaTorUtils.ShowNotSupportedMessage(ErrorsRes.FeatureNotSupported);
		}
	}
}
