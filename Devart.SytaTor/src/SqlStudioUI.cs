/*
 * Registers the SQL Server part of the shell's menus, toolbars and command handlers through the
 * shared services exposed by ServiceManager. Each Add…Bars method places buttons into command bars
 * named by string, mostly after checking a feature flag or the IDE type, so a feature that is off
 * leaves its buttons out. Methods reach bars created elsewhere by name: TasksMenu is created in
 * AddDatabaseProviderBars under a combined condition, and AddSchemaExportBars adds to it with no
 * check of its own. RegisterCommandHandlers wires two commands to the private handlers at the
 * bottom, which forward to another command, derive enabled state from the current connection, or
 * close unmodified documents.
 */
namespace Devart.SytaTor
{
	using System;
	using System.Collections.Generic;
	using Devart.Common;
	using Devart.SytaTor.SqlServer;
	using Devart.Shell;
	using Devart.Shell.Controls;

	/// <summary>
	/// Static helpers only; no state is kept between calls, and each method reads the services from
	/// ServiceManager when it runs.
	/// </summary>
	internal class SqlStudioUI
	{
		/// <summary>
		/// Adds command bars for DbEditors
		/// </summary>
		public static void AddDatabaseProviderBars()
		{
			ICommandBarService commandBars = ServiceManager.CommandBars;

			#region DbObjectEditors

			// All eight index buttons go into the popup MenuNewIndexInPopupTableIndexes with group
			// "Document", and their values fall into blocks by the hundred (10–30, 110–120, 210,
			// 310–320); NewDatabaseMenu takes 125 in CRDatabaseMenu, next to TasksMenu at 126
			// below.
			if (ServiceManager.Features.IsAvailable("DbObjectEditors"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "NewClusteredIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 10);
				commandBars.AddBarControl(CommandBarControlType.Button, "NewNonClusteredIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 20);
				commandBars.AddBarControl(CommandBarControlType.Button, "NewHashIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 30);
				
				commandBars.AddBarControl(CommandBarControlType.Button, "NewPrimaryXmlIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 110);
				commandBars.AddBarControl(CommandBarControlType.Button, "NewSecondaryXmlIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 120);
				
				commandBars.AddBarControl(CommandBarControlType.Button, "NewSpatialIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 210);
				commandBars.AddBarControl(CommandBarControlType.Button, "NewClusteredColumnstoreIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 310);
				commandBars.AddBarControl(CommandBarControlType.Button, "NewNonClusteredColumnstoreIndex", "Document",
					"MenuNewIndexInPopupTableIndexes", 320);

				commandBars.AddBarControl(CommandBarControlType.Button, "NewDatabaseMenu", "Database", "CRDatabaseMenu", 125);
			}

			#endregion

			#region Tasks

			// The condition lists exactly the features whose sections below add buttons to
			// TasksMenu (attach/detach, copy, backup/restore, scripts folder or snapshot), plus
			// the SchemaExport command that AddSchemaExportBars places in TasksMenu at 310, so the
			// menu is created when at least one of those sources is present; each section still
			// checks its own flag before adding its button.
			if (ServiceManager.Features.IsAvailable("ComparerScriptsFolder") ||
				ServiceManager.Features.IsAvailable("SchemaComparerSnapshot") ||
				ServiceManager.Features.IsAvailable("SqlServerAttachDetach") ||
				ServiceManager.Features.IsAvailable("SqlServerCopyDatabase") ||
				ServiceManager.Features.IsAvailable("SqlServerBackupRestoreWizard") ||
				ServiceManager.Commands.FindCommand("SchemaExport", "SchemaExport") != null
			)
				commandBars.AddCommandBar(CommandBarType.Menu, "TasksMenu", MsSqlSR.TasksMenuText, "CRDatabaseMenu", 126);

			#endregion

			#region QueryProfiler

			// ExecPlan is added twice, once to the SQL bar at 1505 and once to CRSqlMenu at 1510,
			// so the same command shows in both; LiveProfileMode takes 1511 on the SQL bar.
			if (ServiceManager.Features.IsAvailable("QueryProfiler"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "LiveProfileMode", "Document", "SQL", 1511);
				commandBars.AddBarControl(CommandBarControlType.Button, "ExecPlan", "Document", "SQL", 1505);
				commandBars.AddBarControl(CommandBarControlType.Button, "ExecPlan", "Document", "CRSqlMenu", 1510);

			}

			#endregion

			#region SqlServerAttachDetach

			// The TasksMenu values used here and in the next sections (110, 120, 210, 220, 330)
			// sit alongside 310 from AddSchemaExportBars.
			if (ServiceManager.Features.IsAvailable("SqlServerAttachDetach"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "ShowAttachDatabaseForm", "Database",
					"TasksMenu", 110);
			}

			#endregion

			#region SqlServerCopyDatabase

			if (ServiceManager.Features.IsAvailable("SqlServerCopyDatabase"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "TransferDatabaseMenu", "Database", "TasksMenu",
					120);
			}

			#endregion

			#region AdvancedFormatting (SQLFormatter)

			// SQLFormatter goes to the tools menu under group "Language", while InsertSemicolons,
			// in group "SqlCompleteSqlServer", is added both to EditAdvancedMenu and to the
			// refactoring popup.
			if (ServiceManager.Features.IsAvailable("AdvancedFormatting"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "SQLFormatter", "Language", "CRToolsMenu",
					100);
				commandBars.AddBarControl(CommandBarControlType.Button, "InsertSemicolons", "SqlCompleteSqlServer", "EditAdvancedMenu",
					325);
				commandBars.AddBarControl(CommandBarControlType.Button, "InsertSemicolons", "SqlCompleteSqlServer", "MenuPopupRefactoring",
					20);


			}

			#endregion

			#region SqlServerBackupRestoreWizard

			if (ServiceManager.Features.IsAvailable("SqlServerBackupRestoreWizard"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "BackupDatabaseMenu", "Database", "TasksMenu",
					210);
				commandBars.AddBarControl(CommandBarControlType.Button, "RestoreDatabaseManu", "Database", "TasksMenu",
					220);
			}

			#endregion
			
			#region Scripts folders and database snapshots

			// Either feature is enough, matching two of the conditions that create TasksMenu
			// above.
			if (ServiceManager.Features.IsAvailable("ComparerScriptsFolder") || ServiceManager.Features.IsAvailable("SchemaComparerSnapshot"))
			{
			    commandBars.AddBarControl(CommandBarControlType.Button, "CreateScriptsFolderOrSnapshotMenu", "Database", "TasksMenu", 330);
			}

		    #endregion
			
			#region EventsProfiler

			// The same feature also gates AddTraceBars; here it only adds the tools-menu entry at
			// 1010, next to the monitor entry at 1020 from AddMonitorBars.
			if (ServiceManager.Features.IsAvailable("EventsProfiler"))
			{
				commandBars.AddBarControl(CommandBarControlType.Button, "ProfileServerEventsMenu", "Database", "CRToolsMenu",
					1010);
			}

            #endregion
        }

		/// <summary>
		/// Adds command bars for diagram editor
		/// </summary>
		public static void AddDiagramBars()
		{
			// The diagram constants come from the container registered under
			// Constants.SqlProviderId and supply the toolbar id, its display name, the command
			// group and the UI context used throughout this method.
			DbDiagramUIConsts diagramConsts = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<DbDiagramUIConsts>();
			IUIContextsService uiContextsService = ServiceManager.GetService<IUIContextsService>();
			ICommandBarService commandBars = ServiceManager.CommandBars;

			// The toolbar is created with no parent bar before the buttons below name it as their
			// parent, and is then bound to the diagram UI context.
			commandBars.AddCommandBar(CommandBarType.ToolBar, diagramConsts.ToolbarDbDiagram,
				diagramConsts.ToolbarDisplayNameDbDiagram, null, 140);
			uiContextsService.SetCommandBarAutoVisibility(diagramConsts.ToolbarDbDiagram, diagramConsts.UIContextDbDiagram);

		    // The New Database Diagram entries in the file-new menu and the database menu are
		    // added only when the shell runs as VSStandalone; the toolbar buttons below are added
		    // for every IDE type.
		    if (ServiceManager.Shell.IdeType == IdeType.VSStandalone)
		    {
		        commandBars.AddBarControl(CommandBarControlType.Button, "NewDatabaseDiagram", diagramConsts.GroupDbDiagram,
                    "CRFileNew", 1030);
                commandBars.AddBarControl(CommandBarControlType.Button, "NewDatabaseDiagram", diagramConsts.GroupDbDiagram,
					"CRDatabaseMenu", 210);
            }

		    // Toolbar values rise from 510 to 920 in blocks (510; 610–690; 750; 850; 910–920);
		    // ViewVRManager alone uses group "Diagram" instead of GroupDbDiagram.
		    commandBars.AddBarControl(CommandBarControlType.Button, "SelectTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 510);
			commandBars.AddBarControl(CommandBarControlType.Button, "TableTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 610);
			commandBars.AddBarControl(CommandBarControlType.Button, "ViewTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 620);
			commandBars.AddBarControl(CommandBarControlType.Button, "ProcedureTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 630);
			commandBars.AddBarControl(CommandBarControlType.Button, "FunctionTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 640);
			commandBars.AddBarControl(CommandBarControlType.Button, "RelationTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 650);
			commandBars.AddBarControl(CommandBarControlType.Button, "VirtualRelationTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 655);
			commandBars.AddBarControl(CommandBarControlType.Button, "ContainerTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 660);
			commandBars.AddBarControl(CommandBarControlType.Button, "NoteTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 670);
			commandBars.AddBarControl(CommandBarControlType.Button, "StampTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 680);
			commandBars.AddBarControl(CommandBarControlType.Button, "ImageTool", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 690);
			commandBars.AddBarControl(CommandBarControlType.Button, "ShowComments", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 750);
            commandBars.AddBarControl(CommandBarControlType.Button, "ViewVRManager", "Diagram", diagramConsts.ToolbarDbDiagram, 850);
            commandBars.AddBarControl(CommandBarControlType.Button, "Refresh", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 910);
			commandBars.AddBarControl(CommandBarControlType.Button, "StopRefresh", diagramConsts.GroupDbDiagram, diagramConsts.ToolbarDbDiagram, 920);

			// Four bars not created in this method are bound to the same diagram UI context as the
			// diagram toolbar.
			uiContextsService.SetCommandBarAutoVisibility("Layout", diagramConsts.UIContextDbDiagram);
			uiContextsService.SetCommandBarAutoVisibility("CRLayoutMenu", diagramConsts.UIContextDbDiagram);
			uiContextsService.SetCommandBarAutoVisibility("Diagram", diagramConsts.UIContextDbDiagram);
			uiContextsService.SetCommandBarAutoVisibility("DocumentConnection", diagramConsts.UIContextDbDiagram);
		}


		/// <summary>
		/// Adds command bars for monitor editor
		/// </summary>
		public static void AddMonitorBars()
		{
			// Returns without adding anything when the Monitor feature is off.
			if (!ServiceManager.Features.IsAvailable("Monitor"))
				return;

			ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "ShowMonitor", "Monitor", "CRToolsMenu",
				1020);
		}

		/// <summary>
		/// Adds command bars for schema export tool
		/// </summary>
		public static void AddSchemaExportBars()
		{
			// No feature check here; the button goes into TasksMenu, which AddDatabaseProviderBars
			// creates when, among other cases, the SchemaExport command can be found.
			ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "SchemaExportMenu", "SchemaExport",
				"TasksMenu", 310);
		}

		/// <summary>
		/// Adds command bars for server event profiler
		/// </summary>
		public static void AddTraceBars()
		{
			if (!ServiceManager.Features.IsAvailable("EventsProfiler"))
				return;

			// The one string "Profiler" serves both as the toolbar id and as the UI context name
			// passed to SetCommandBarAutoVisibility.
			const string id = "Profiler";
			const int barIndex = 150;

			ICommandBarService bars = ServiceManager.CommandBars;
			// The binding is made before AddCommandBar creates the toolbar with this id.
			ServiceManager.GetService<IUIContextsService>().SetCommandBarAutoVisibility(id, id);

			// EventProfiler
			bars.AddCommandBar(CommandBarType.ToolBar, id, SqlTraceSR.ToolbarProfiler, null, barIndex);
			// Only the first button carries BeginGroup; the others take values in two blocks,
			// 210–230 for start and stop and 310–320 for the window options.
			bars.AddBarControl(CommandBarControlType.Button, "ChangeTraceProperties", "ServerEventProfiler", id, 110,
				CommandBarItemFlags.BeginGroup);
			bars.AddBarControl(CommandBarControlType.Button, "StartTrace", "ServerEventProfiler", id, 210);
			bars.AddBarControl(CommandBarControlType.Button, "StopTrace", "ServerEventProfiler", id, 230);

			bars.AddBarControl(CommandBarControlType.Button, "ClearTraceWindow", "ServerEventProfiler", id, 310);
			bars.AddBarControl(CommandBarControlType.Button, "AutoScrollWindow", "ServerEventProfiler", id, 320);
		}

		/// <summary>
		/// Adds command bars for unit tests
		/// </summary>
		public static void AddTestSupportBars()
		{
			if (ServiceManager.Features.IsAvailable("UnitTests"))
			{
				ICommandBarService commandBars = ServiceManager.CommandBars;

				// The UnitTests menu is created under CRDatabaseMenu at 136 before its four
				// buttons, which take 0 and 1 for the install commands and 1010–1011 for the test
				// commands.
				commandBars.AddCommandBar(CommandBarType.Menu, "UnitTests", TestSupportSR.UnitTests, "CRDatabaseMenu", 136, true,
					"UnitTests", "SqlUnitTest");

				commandBars.AddBarControl(CommandBarControlType.Button, "InstallTestingFramework", "SqlUnitTest", "UnitTests", 0);
				commandBars.AddBarControl(CommandBarControlType.Button, "InstallSampleDatabase", "SqlUnitTest", "UnitTests", 1);
				commandBars.AddBarControl(CommandBarControlType.Button, "ManageTests", "SqlUnitTest", "UnitTests", 1010);
				commandBars.AddBarControl(CommandBarControlType.Button, "AddTest", "SqlUnitTest", "UnitTests", 1011);
			}
		}

		/// <summary>
		/// Adds command bars for Source Control tool
		/// </summary>
		public static void AddSourceControlBars()
		{
			// Every source-control entry, including LinkDatabaseMenu in CRDatabaseMenu at 129, is
			// added only for the VSStandalone IDE type; otherwise the method does nothing.
			if (ServiceManager.Shell.IdeType == IdeType.VSStandalone)
			{
				ICommandBarService commandBars = ServiceManager.CommandBars;
				commandBars.AddBarControl(CommandBarControlType.Button, "LinkDatabase", "SourceControl", "SourceControlMenu",
					10);
				commandBars.AddBarControl(CommandBarControlType.Button, "LinkDatabaseMenu", "SourceControl", "CRDatabaseMenu",
					129);
				commandBars.AddBarControl(CommandBarControlType.Button, "NewSourceControlDocument", "SourceControl",
					"SourceControlMenu", 15);
				commandBars.AddBarControl(CommandBarControlType.Button, "CommitChanges", "SourceControl", "SourceControlMenu",
					20);
				commandBars.AddBarControl(CommandBarControlType.Button, "GetLatestChanges", "SourceControl", "SourceControlMenu",
					30);
				commandBars.AddBarControl(CommandBarControlType.Button, "ChangesHistory", "SourceControl", "SourceControlMenu",
					40);
				commandBars.AddBarControl(CommandBarControlType.Button, "UnlinkDatabase", "SourceControl", "SourceControlMenu",
					50);
				commandBars.AddBarControl(CommandBarControlType.Button, "EditLink", "SourceControl", "SourceControlMenu", 60);
			}
		}

		/// <summary>
		/// CloseAllUnmodified is registered on every call, with an invoke handler only;
		/// DocumenterTool is registered only with the Documenter feature and gets both an invoke
		/// and an update handler.
		/// </summary>
		public static void RegisterCommandHandlers(ICommandTarget commandTarget)
		{
			commandTarget.RegisterCommandHandlers("CloseAllUnmodified", "Standard", new CommandHandler(CloseAllUnmodified_Invoke));

			if (ServiceManager.Features.IsAvailable("Documenter"))
			{
				commandTarget.RegisterCommandHandlers("DocumenterTool", "Standard",
					new CommandHandler(DocumenterTool_Invoke), new CommandHandler(DocumenterTool_Update));
			}
		}

		#region Action handlers

		#region DocumenterTool

		private static void DocumenterTool_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			// Forwards the click to the command "Documenter" in group "Documenter"; if that
			// command cannot be found, an InvalidOperationException naming it is thrown instead of
			// doing nothing.
			ICommand documenterCommand = ServiceManager.Commands.FindCommand("Documenter", "Documenter");
			if (documenterCommand == null)
				throw new InvalidOperationException(string.Format("The command '{0}' was not found.", "Documenter"));

			ServiceManager.Commands.InvokeCommand(documenterCommand);
		}

		private static void DocumenterTool_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// The command stays visible in every case; only Enabled varies with the connection.
			command.Visible = true;

			// With no current connection or a closed one the command is enabled; on an open SQL
			// Azure connection whose database is "master" in any letter case it is disabled;
			// otherwise it needs ServerVersionNumber of at least 9000000, so 10500000 enables it
			// and 8000000 does not.
			IDataConnection connection = SytaTorUtils.GetCurrentConnection(false);
			var db = connection == null ? null : connection.ConnectionSupport;

			if (db == null || !db.IsOpen)
				command.Enabled = true;
			else if ((bool)db.ServerInformation.GetProperty("IsSqlAzure") &&
					 db.Database.ToLowerInvariant() == "master")
				command.Enabled = false;
			else
				command.Enabled = db.ServerInformation.ServerVersionNumber >= 9000000;

			// Status is set to supported and enabled whatever Enabled value was chosen above.
			status = CommandStatus.SupportedAndEnabled;
		}


		#endregion

		#region CloseAllUnmodified

		private static void CloseAllUnmodified_Invoke(ICommand command, ref CommandStatus status, object instance)
		{

			// Documents whose editor factory id is in this list stay open even when unmodified:
			// the empty Guid, the SQL Server monitor document factory and one further fixed
			// factory id.
			var excludeGuids = new List<Guid>
			{
				Guid.Empty,
				DocumentFactories.SqlServerMonitorDocumentIdGuid,
				new Guid("A2B2BBDC-EA75-4843-B862-C0BF1EB855AB")
			};


		    var documents = ServiceManager.Documents;
		    var forClose = new List<IDocument>();
            // Only unmodified documents are gathered, so closing them with SaveOptions.No discards
            // no edits; modified documents stay open.
            foreach (IDocument document in documents)
            {
                if (!document.Modified && !excludeGuids.Contains(document.EditorFactoryId))
                    forClose.Add(document);
            }

            // Closing happens in one call after the loop, so the document collection is not
            // changed while it is being enumerated.
            documents.CloseDocuments(forClose, SaveOptions.No);
        }


		#endregion

		#endregion
	}

}
