/*
 * Registers commands, toolbars, menus and popups, and the UI contexts that show them, through
 * static calls on ServiceManager, and supplies handlers for a few tool commands. Each Add...Bars
 * method covers one feature area and gates most of its items on
 * ServiceManager.Features.IsAvailable flags. Bars and controls refer to each other only by string
 * name, so many methods fill bars that another method creates, such as Layout and Diagram from
 * AddDiagramingBars or SQL from AddDocumentBars. SetupUI adds the top-level tool commands, and
 * RegisterCommandHandlers binds handlers that forward to another command or open a document or
 * tool window.
 */
using System;
using Devart.SytaTor.Controls;
using Devart.SytaTor.SqlSearch.Interfaces;
using Devart.Shell;


namespace Devart.SytaTor
{
	/// <summary>
	/// Holds only static methods and no fields, so every call works through ServiceManager and the
	/// string names and positions it passes; the links between methods are those shared bar and
	/// command names.
	/// </summary>
	class StudioUI
	{
		/// <summary>
		/// Adds the top-level tool commands to the Standard group. NewSqlTool is added
		/// unconditionally and the other four each depend on one feature flag. Only the commands
		/// are declared here: RegisterCommandHandlers binds their handlers, and ToolCommand_Invoke
		/// maps NewSqlTool, NewQueryTool and DataComparisonTool onto the commands they forward to.
		/// </summary>
		public static void SetupUI()
		{
			var cs = ServiceManager.Commands;

			cs.AddCommand("NewSqlTool", "Standard", null, StudioSR.NewSqlEditorCmdText, StudioSR.NewSqlEditorToolCmdTooltip, 800, CommandBehaviour.Default);

			if (ServiceManager.Features.IsAvailable("QueryBuilder"))
			{
				// This is the only command here given "File" as its third argument; the others
				// pass null.
				cs.AddCommand("NewQueryTool", "Standard", "File", SR.NewQueryBuilderCmdText, StudioSR.NewQueryBuilderToolCmdTooltip, 1900, CommandBehaviour.Default);
			}
			// Gated on DataComparer, while RegisterCommandHandlers binds the DataComparisonTool
			// handler under DataComparerUI, so the command and its handler depend on two separate
			// flags; keep both in mind when changing either check.
			if (ServiceManager.Features.IsAvailable("DataComparer"))
			{
				cs.AddCommand("DataComparisonTool", "Standard", null, StudioSR.DataComparisonToolCmdText, StudioSR.DataComparisonToolCmdTooltip, 1831, CommandBehaviour.Default);
			}
			if (ServiceManager.Features.IsAvailable("QueryProfiler"))
			{
				// Its handler is NewQueryProfilerTool_Invoke rather than ToolCommand_Invoke, so
				// this command opens a profiling document itself instead of forwarding to another
				// command.
				cs.AddCommand("NewQueryProfilerTool", "Standard", null, StudioSR.NewQueryProfilerToolCmdText, StudioSR.NewQueryProfilerToolCmdTooltip, 1603, CommandBehaviour.Default);
			}
			if (ServiceManager.Features.IsAvailable("Search"))
			{
				// Handled by FindData_Invoke, registered under the same Search flag, which opens
				// the SqlSearch tool window.
				cs.AddCommand("FindData", "Standard", null, StudioSR.FindDataCmdText, StudioSR.FindDataCmdTooltip, 1303, CommandBehaviour.Default);
			}
		}

		/// <summary>
		/// Builds the diagram editing UI: a Layout toolbar of alignment, sizing, spacing and
		/// ordering buttons, a CRLayoutMenu with five submenus holding the same commands, and a
		/// Diagram toolbar for zoom, layout, overview and printing. AddMasterDetailBars,
		/// AddQueryBuilderBars and AddDataReportBars tie these bars to their own contexts, and
		/// AddDataReportBars also adds items and a CenterInForm submenu to them.
		/// </summary>
		public static void AddDiagramingBars()
		{
			var cb = ServiceManager.CommandBars;

			// Layout toolbar positions run in blocks of hundreds: 5xx and 6xx fit and grid, 7xx
			// and 8xx align, 9xx size, 10xx horizontal and 11xx vertical spacing, 13xx order.
			// AddDataReportBars slots SizeToControl at 940 after SizeToGrid at 930, and its
			// centering buttons at 1201 and 1202 between the vertical spacing and order blocks.
			cb.AddBarControl(CommandBarControlType.Button, "BestFit", "Diagram", "Layout", 510);
			cb.AddBarControl(CommandBarControlType.Button, "ToGrid", "Diagram", "Layout", 610);
			cb.AddBarControl(CommandBarControlType.Button, "AlignLefts", "Diagram", "Layout", 710);
			cb.AddBarControl(CommandBarControlType.Button, "AlignCenters", "Diagram", "Layout", 720);
			cb.AddBarControl(CommandBarControlType.Button, "AlignRights", "Diagram", "Layout", 730);
			cb.AddBarControl(CommandBarControlType.Button, "AlignTops", "Diagram", "Layout", 810);
			cb.AddBarControl(CommandBarControlType.Button, "AlignMiddles", "Diagram", "Layout", 820);
			cb.AddBarControl(CommandBarControlType.Button, "AlignBottoms", "Diagram", "Layout", 830);
			cb.AddBarControl(CommandBarControlType.Button, "SameWidth", "Diagram", "Layout", 910);
			cb.AddBarControl(CommandBarControlType.Button, "SameHeight", "Diagram", "Layout", 920);
			cb.AddBarControl(CommandBarControlType.Button, "SizeToGrid", "Diagram", "Layout", 930);
			cb.AddBarControl(CommandBarControlType.Button, "HorizontalSpaceEqually", "Diagram", "Layout", 1010);
			cb.AddBarControl(CommandBarControlType.Button, "IncreaseHorizontalSpacing", "Diagram", "Layout", 1020);
			cb.AddBarControl(CommandBarControlType.Button, "DecreaseHorizontalSpacing", "Diagram", "Layout", 1030);
			cb.AddBarControl(CommandBarControlType.Button, "RemoveHorizontalSpacing", "Diagram", "Layout", 1040);
			cb.AddBarControl(CommandBarControlType.Button, "VerticalSpaceEqually", "Diagram", "Layout", 1101);
			cb.AddBarControl(CommandBarControlType.Button, "IncreaseVerticalSpacing", "Diagram", "Layout", 1102);
			cb.AddBarControl(CommandBarControlType.Button, "DecreaseVerticalSpacing", "Diagram", "Layout", 1103);
			cb.AddBarControl(CommandBarControlType.Button, "RemoveVerticalSpacing", "Diagram", "Layout", 1104);
			cb.AddBarControl(CommandBarControlType.Button, "BringToFront", "Diagram", "Layout", 1301);
			cb.AddBarControl(CommandBarControlType.Button, "SendToBack", "Diagram", "Layout", 1302);

			// The five submenus hang under CRLayoutMenu at 10, 11, 20, 21 and 30, so Align and
			// SameSize come first, then the two spacing menus, then Order. CenterInForm from
			// AddDataReportBars uses 29, placing it between VerticalSpacing at 21 and Order at 30.
			cb.AddCommandBar(CommandBarType.MenuBar, "CRAlignMenu", DiagrammingSR.AlignMenu, "CRLayoutMenu", 10, false, "Align", "Diagram");
			cb.AddCommandBar(CommandBarType.MenuBar, "CRSameSizeMenu", DiagrammingSR.SameSizeMenu, "CRLayoutMenu", 11, false, "SameSize", "Diagram");
			cb.AddCommandBar(CommandBarType.MenuBar, "CRHorizontalSpacingMenu", DiagrammingSR.HorizontalSpacingMenu, "CRLayoutMenu", 20, false, "HorizontalSpacing", "Diagram");
			cb.AddCommandBar(CommandBarType.MenuBar, "CRVerticalSpacingMenu", DiagrammingSR.VerticalSpacingMenu, "CRLayoutMenu", 21, false, "VerticalSpacing", "Diagram");
			cb.AddCommandBar(CommandBarType.MenuBar, "CROrderMenu", DiagrammingSR.OrderMenu, "CRLayoutMenu", 30, false, "Order", "Diagram");

			// Inside each submenu positions restart at 510, independent of the Layout toolbar
			// numbers, so AlignLefts sits at 710 on the toolbar and 510 in the Align menu. ToGrid
			// comes last in the Align menu at 710 although it is second on the toolbar.
			cb.AddBarControl(CommandBarControlType.Button, "AlignLefts", "Diagram", "CRAlignMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "AlignCenters", "Diagram", "CRAlignMenu", 520);
			cb.AddBarControl(CommandBarControlType.Button, "AlignRights", "Diagram", "CRAlignMenu", 530);
			cb.AddBarControl(CommandBarControlType.Button, "AlignTops", "Diagram", "CRAlignMenu", 610);
			cb.AddBarControl(CommandBarControlType.Button, "AlignMiddles", "Diagram", "CRAlignMenu", 620);
			cb.AddBarControl(CommandBarControlType.Button, "AlignBottoms", "Diagram", "CRAlignMenu", 630);
			cb.AddBarControl(CommandBarControlType.Button, "ToGrid", "Diagram", "CRAlignMenu", 710);

			cb.AddBarControl(CommandBarControlType.Button, "SameWidth", "Diagram", "CRSameSizeMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "SameHeight", "Diagram", "CRSameSizeMenu", 520);
			cb.AddBarControl(CommandBarControlType.Button, "SizeToGrid", "Diagram", "CRSameSizeMenu", 530);

			cb.AddBarControl(CommandBarControlType.Button, "HorizontalSpaceEqually", "Diagram", "CRHorizontalSpacingMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "IncreaseHorizontalSpacing", "Diagram", "CRHorizontalSpacingMenu", 520);
			cb.AddBarControl(CommandBarControlType.Button, "DecreaseHorizontalSpacing", "Diagram", "CRHorizontalSpacingMenu", 530);
			cb.AddBarControl(CommandBarControlType.Button, "RemoveHorizontalSpacing", "Diagram", "CRHorizontalSpacingMenu", 540);

			cb.AddBarControl(CommandBarControlType.Button, "VerticalSpaceEqually", "Diagram", "CRVerticalSpacingMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "IncreaseVerticalSpacing", "Diagram", "CRVerticalSpacingMenu", 520);
			cb.AddBarControl(CommandBarControlType.Button, "DecreaseVerticalSpacing", "Diagram", "CRVerticalSpacingMenu", 530);
			cb.AddBarControl(CommandBarControlType.Button, "RemoveVerticalSpacing", "Diagram", "CRVerticalSpacingMenu", 540);

			cb.AddBarControl(CommandBarControlType.Button, "BringToFront", "Diagram", "CROrderMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "SendToBack", "Diagram", "CROrderMenu", 520);

			// Zoom is the only ComboBox on the Diagram toolbar, at 530 between ActualZoom and
			// ZoomIn. AddDataReportBars builds its own zoom trio on the DataReport toolbar, and
			// AddQueryBuilderBars puts ZoomIn, ZoomOut and ActualZoom in CRQueryMenu.
			cb.AddBarControl(CommandBarControlType.Button, "ZoomToFit", "Diagram", "Diagram", 510);
			cb.AddBarControl(CommandBarControlType.Button, "ActualZoom", "Diagram", "Diagram", 520);
			cb.AddBarControl(CommandBarControlType.ComboBox, "Zoom", "Diagram", "Diagram", 530);
			cb.AddBarControl(CommandBarControlType.Button, "ZoomIn", "Diagram", "Diagram", 540);
			cb.AddBarControl(CommandBarControlType.Button, "ZoomOut", "Diagram", "Diagram", 550);
			cb.AddBarControl(CommandBarControlType.Button, "LayoutDiagram", "Diagram", "Diagram", 560);
			cb.AddBarControl(CommandBarControlType.Button, "DiagramOverview", "Diagram", "Diagram", 650);
			cb.AddBarControl(CommandBarControlType.Button, "PrintMarkup", "Diagram", "Diagram", 750);

			// The bars filled above are added only here, after their controls; every call names
			// its bar by string, the same way other methods add items to Layout or Diagram from
			// outside this method. PopupLayout uses position -1, as PopupToolbarDesignType and
			// PopupToolbarFilter do elsewhere.
			cb.AddCommandBar(CommandBarType.Popup, "PopupLayout", null, null, -1, false);
			cb.AddCommandBar(CommandBarType.ToolBar, "Layout", GlossaryRes.Layout, null, 30, false);
			// CRLayoutMenu takes 560 under CRMainMenu, the same value CRSqlMenu and CRQueryMenu
			// use; each of the three is tied to its own contexts, CRLayoutMenu to MasterDetail,
			// DataReport and Query.
			cb.AddCommandBar(CommandBarType.MenuBar, "CRLayoutMenu", DiagrammingSR.LayoutMenu, "CRMainMenu", 560, false);
			// The Diagram toolbar uses 150, the same position AddComparingBars gives the Compare
			// toolbar outside tool-behaviour mode.
			cb.AddCommandBar(CommandBarType.ToolBar, "Diagram", DiagrammingSR.ToolbarDiagram, null, 150, false);

			// ViewVRManager goes in at 546, one after DiagramOverview at 545 added on the next
			// line, so when both exist the overview entry comes first in CRViewOtherWindowsMenu
			// despite the call order.
			if (ServiceManager.Features.IsAvailable("VirtualRelationManager")) 
            {
				cb.AddBarControl(CommandBarControlType.Button, "ViewVRManager", "Diagram", "CRViewOtherWindowsMenu", 546);
			}
			cb.AddBarControl(CommandBarControlType.Button, "DiagramOverview", "Diagram", "CRViewOtherWindowsMenu", 545);
		}

		/// <summary>
		/// Adds the new master-detail command to the File New menu and the database menu, then ties
		/// the diagram bars from AddDiagramingBars and the DocumentConnection toolbar from
		/// AddDocumentBars to the MasterDetail context. It creates none of those four bars itself.
		/// </summary>
		public static void AddMasterDetailBars()
		{
			var cb = ServiceManager.CommandBars;
			var cui = ServiceManager.GetService<IUIContextsService>();

			// In CRFileNew, 1550 follows NewReportWizard 1510, NewReport 1520 and NewPivotGrid
			// 1530; in CRDatabaseMenu, 220 precedes NewReportWizardTool at 230 and NewPivotGrid at
			// 240.
			cb.AddBarControl(CommandBarControlType.Button, "NewMasterDetail", "MasterDetail", "CRFileNew", 1550);
			cb.AddBarControl(CommandBarControlType.Button, "NewMasterDetail", "MasterDetail", "CRDatabaseMenu", 220);

			cui.SetCommandBarAutoVisibility("Layout", "MasterDetail");
			cui.SetCommandBarAutoVisibility("CRLayoutMenu", "MasterDetail");
			cui.SetCommandBarAutoVisibility("Diagram", "MasterDetail");
			cui.SetCommandBarAutoVisibility("DocumentConnection", "MasterDetail");
		}

		/// <summary>
		/// Places one AnalyzeCode command in three bars: the Text toolbar at 2120, just after
		/// FormatDocument 2110 and FormatCurrentStatement 2111 from AddLanguageServiceBars; the
		/// code editor popup at 710; and CRSqlMenu at 2010, after the execution, profiling and
		/// report items AddDocumentBars puts there.
		/// </summary>
		public static void AddCodeAnalysisBars()
		{
			var cb = ServiceManager.CommandBars;

			cb.AddBarControl(CommandBarControlType.Button, "AnalyzeCode", "CodeAnalysis", "Text", 2120);
			cb.AddBarControl(CommandBarControlType.Button, "AnalyzeCode", "CodeAnalysis", "PopupCodeEditor", 710);
			cb.AddBarControl(CommandBarControlType.Button, "AnalyzeCode", "CodeAnalysis", "CRSqlMenu", 2010);
		}

		/// <summary>
		/// Builds the code completion UI: a completion submenu under the Edit menu, refactoring and
		/// settings submenus in the code editor popup, the completion buttons on the Text toolbar
		/// and in that submenu, and feature-gated snippet, go-to-definition and rename entries.
		/// When SqlCompleteAddin is available, snippets and rename go to the Tools menu instead of
		/// the editor menus and popup.
		/// </summary>
		public static void AddSqlCompleteBars()
		{
			var bs = ServiceManager.CommandBars;

			// These three submenus pass true as their visible argument. In PopupCodeEditor,
			// MenuPopupRefactoring at 600 and MenuPopupSettings at 900 bracket MenuPopupFormat at
			// 800 from AddLanguageServiceBars; AddDocumentBars fills MenuPopupSettings and
			// AddLanguageServiceBars adds ConvertExecToScript to MenuPopupRefactoring.
			bs.AddCommandBar(CommandBarType.MenuBar, "EditCodeCompletionMenu", SqlCompleteSR.EditCodeCompletionBar_DisplayName, "CREditMenu", 3040, true);
			bs.AddCommandBar(CommandBarType.MenuBar, "MenuPopupRefactoring", StudioSR.MenuPopupRefactoringText, "PopupCodeEditor", 600, true);
			bs.AddCommandBar(CommandBarType.MenuBar, "MenuPopupSettings", StudioSR.MenuPopupSettingsText, "PopupCodeEditor", 900, true);

			// Text toolbar items at 510-570 come before CommentCode and UncommentCode at 1510-1520
			// and the formatting and analysis items from 2110 up that other methods place on the
			// same toolbar.
			bs.AddBarControl(CommandBarControlType.Button, "ListMembers", "SqlComplete", "Text", 510);
			bs.AddBarControl(CommandBarControlType.Button, "ParameterInfo", "SqlComplete", "Text", 520);
			bs.AddBarControl(CommandBarControlType.Button, "QuickInfo", "SqlComplete", "Text", 530);
			bs.AddBarControl(CommandBarControlType.Button, "CompleteWord", "SqlComplete", "Text", 540);
			bs.AddBarControl(CommandBarControlType.Button, "Refresh", "SqlComplete", "Text", 550);
			bs.AddBarControl(CommandBarControlType.Button, "ClearSuggestions", "SqlComplete", "Text", 560);
			bs.AddBarControl(CommandBarControlType.Button, "CodeCompletionInDocument", "SqlComplete", "Text", 570);

			// In the submenu Refresh and ClearSuggestions move to 1020 and 1030, so InsertSnippet,
			// added below at 1010 when snippets are on without the add-in, falls between
			// CompleteWord at 540 and Refresh. CodeCompletionInDocument is left out of this
			// submenu.
			bs.AddBarControl(CommandBarControlType.Button, "ListMembers", "SqlComplete", "EditCodeCompletionMenu", 510);
			bs.AddBarControl(CommandBarControlType.Button, "ParameterInfo", "SqlComplete", "EditCodeCompletionMenu", 520);
			bs.AddBarControl(CommandBarControlType.Button, "QuickInfo", "SqlComplete", "EditCodeCompletionMenu", 530);
			bs.AddBarControl(CommandBarControlType.Button, "CompleteWord", "SqlComplete", "EditCodeCompletionMenu", 540);
			bs.AddBarControl(CommandBarControlType.Button, "Refresh", "SqlComplete", "EditCodeCompletionMenu", 1020);
			bs.AddBarControl(CommandBarControlType.Button, "ClearSuggestions", "SqlComplete", "EditCodeCompletionMenu", 1030);

			bs.AddBarControl(CommandBarControlType.Button, "CodeCompletionInDocument", "SqlComplete", "PopupCodeEditor", 510);

			// GotoDefinition at 410 in PopupCodeEditor falls after the debugger items at 310-340
			// from AddDebuggerBars and before CodeCompletionInDocument at 510.
			if (ServiceManager.Features.IsAvailable("GoToDefinition"))
				bs.AddBarControl(CommandBarControlType.Button, "GotoDefinition", "SqlComplete", "PopupCodeEditor", 410);

			// Snippet entries need CodeSnippets and then split on SqlCompleteAddin: with the
			// add-in only SnippetManager is added, at 310 in CRToolsMenu; without it InsertSnippet
			// goes to the completion submenu and editor popup, SnippetManager to CRToolsMenu at
			// 800 and ShowCodeSnippets to CRViewMenu.
			if (ServiceManager.Features.IsAvailable("CodeSnippets"))
			{
				if (ServiceManager.Features.IsAvailable("SqlCompleteAddin"))
				{
					bs.AddBarControl(CommandBarControlType.Button, "SnippetManager", "CodeSnippets", "CRToolsMenu", 310);
				}
				else
				{
					bs.AddBarControl(CommandBarControlType.Button, "InsertSnippet", "SqlComplete", "EditCodeCompletionMenu", 1010);
					// Position 10 puts InsertSnippet ahead of the execution group that
					// AddDocumentBars starts at 210 in the same popup.
					bs.AddBarControl(CommandBarControlType.Button, "InsertSnippet", "SqlComplete", "PopupCodeEditor", 10);
					bs.AddBarControl(CommandBarControlType.Button, "SnippetManager", "CodeSnippets", "CRToolsMenu", 800);
					bs.AddBarControl(CommandBarControlType.Button, "ShowCodeSnippets", "CodeSnippets", "CRViewMenu", 1540);
				}
			}

			// Rename follows the same add-in split: with SqlCompleteAddin it is one CRToolsMenu
			// entry at 135, otherwise it goes to EditAdvancedMenu and first into
			// MenuPopupRefactoring at 10, ahead of ConvertExecToScript at 30.
			if (ServiceManager.Features.IsAvailable("RefactorRename"))
			{
				if (ServiceManager.Features.IsAvailable("SqlCompleteAddin"))
				{
					bs.AddBarControl(CommandBarControlType.Button, "RefactorRename", "SqlComplete", "CRToolsMenu", 135);
				}
				else
				{
					bs.AddBarControl(CommandBarControlType.Button, "RefactorRename", "SqlComplete", "EditAdvancedMenu", 320);
					bs.AddBarControl(CommandBarControlType.Button, "RefactorRename", "SqlComplete", "MenuPopupRefactoring", 10);
				}
			}
		}

		/// <summary>
		/// Adds execution history entries only under the ExecutionHistory flag. On the SQL toolbar
		/// 585 falls between StopExecution at 540 and Parameters at 720, and in PopupCodeEditor
		/// OpenExecutedQuery at 985 follows MenuPopupSettings at 900.
		/// </summary>
		public static void AddExecutionHistoryBars()
		{
			if (ServiceManager.Features.IsAvailable("ExecutionHistory"))
			{
				// BeginGroup is passed for the menu and popup entries; the SQL toolbar copy at the
				// same position passes None.
				ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "ExecutionHistory", "ExecutionHistory", "CRViewOtherWindowsMenu", 585, CommandBarItemFlags.BeginGroup);
				ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "ExecutionHistory", "ExecutionHistory", "SQL", 585, CommandBarItemFlags.None);
				ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "OpenExecutedQuery", "ExecutionHistory", "PopupCodeEditor", 985 , CommandBarItemFlags.BeginGroup);
			}			
		}

		/// <summary>
		/// Adds connection-related commands in the SytaTor group: synchronize and add-connection
		/// buttons for the project toolbar and menu that AddProjectsBars creates, and a data source
		/// entry in the view menu, each block under its own feature flag.
		/// </summary>
		public static void AddCommonServicesBars()
		{
			var cb = ServiceManager.CommandBars;

			if (ServiceManager.Features.IsAvailable("Projects"))
			{
				// SynchronizeWithDB uses 616 on ToolbarProject, between BuildProject 610 and
				// Deploy 620, but 516 on MenuProject; AddConnection uses 716 on both.
				cb.AddBarControl(CommandBarControlType.Button, "SynchronizeWithDB", "SytaTor", "ToolbarProject", 616);
				cb.AddBarControl(CommandBarControlType.Button, "SynchronizeWithDB", "SytaTor", "MenuProject", 516);
				cb.AddBarControl(CommandBarControlType.Button, "AddConnection", "SytaTor", "ToolbarProject", 716);
				cb.AddBarControl(CommandBarControlType.Button, "AddConnection", "SytaTor", "MenuProject", 716);
			}

			// The same ShowDataSource command also goes on the DataReport toolbar in
			// AddDataReportBars, which ties the DataSource tool window to the DataReport context.
			if (ServiceManager.Features.IsAvailable("DataSourceWindow"))
				cb.AddBarControl(CommandBarControlType.Button, "ShowDataSource", "SytaTor", "CRViewOtherWindowsMenu", 560);
		}

		/// <summary>
		/// Builds the document-level UI: the DocumentConnection toolbar with connection combo and
		/// optional database selector, the SQL toolbar and CRSqlMenu with execution commands,
		/// Execute and StopExecution in the query builder bars, execution items in the code editor
		/// popup, and optional parameter and profiler popups. It also sets the contexts for SQL,
		/// CRSqlMenu, DocumentConnection and, outside IdeType.VisualStudio, the Text toolbar.
		/// </summary>
		public static void AddDocumentBars()
		{
			var bs = ServiceManager.CommandBars;
			var cs = ServiceManager.GetService<IUIContextsService>();

			// Position 14 and visible false apply to the connection toolbar only. toolBarIndex is
			// reused below for the SQL toolbar.
			int toolBarIndex = 14;
			bs.AddCommandBar(CommandBarType.ToolBar, "DocumentConnection", CommonServicesSR.Connection, null, toolBarIndex, false);
			// The connection combo and its open and close buttons use the SytaTor group while
			// DatabaseSelector_V2 uses Document; positions 510-530 and 610 keep the selector after
			// the buttons.
			bs.AddBarComboBox(CommandBarControlType.Combo, "ConnectionList", "SytaTor", "DocumentConnection", 510, 150, true);
			bs.AddBarControl(CommandBarControlType.Button, "OpenConnectionCombo", "SytaTor", "DocumentConnection", 520);
			bs.AddBarControl(CommandBarControlType.Button, "CloseConnectionCombo", "SytaTor", "DocumentConnection", 530);

			// The selector needs two checks: the Shell group must support DbSelectorEnabled, and
			// its value must be true. The value is unboxed with a (bool) cast, so it must be
			// stored as a boolean; any other boxed type throws InvalidCastException.
			var shellgroup = ServiceManager.Options.GetOptionGroup("Shell");
			if (shellgroup.IsOptionSupported("DbSelectorEnabled"))
			{
				if ((bool)shellgroup.GetValue("DbSelectorEnabled"))
					bs.AddBarComboBox(CommandBarControlType.ComboEdit, "DatabaseSelector_V2", "Document", "DocumentConnection", 610, 150, true);
			}

            // Connected is the first context for DocumentConnection; AddMasterDetailBars and
            // AddDataReportBars add MasterDetail and DataReport for the same toolbar.
            cs.SetCommandBarAutoVisibility("DocumentConnection", "Connected");
			cs.SetCommandBarAutoVisibility("SQL", "Sql");
			// With Debugger available SQL is also tied to the Code context, which AddDebuggerBars
			// uses for the Debug toolbar as well, and that method places its RunToolbar button on
			// SQL.
			if (ServiceManager.Features.IsAvailable("Debugger"))
				cs.SetCommandBarAutoVisibility("SQL", "Code");

			cs.SetCommandBarAutoVisibility("CRSqlMenu", "Sql");

			// Outside IdeType.VisualStudio the Text toolbar is tied to the Sql, Code, CodeObject
			// and TextEditor contexts; AddSqlCompleteBars, AddLanguageServiceBars and
			// AddCodeAnalysisBars fill that toolbar.
			if (ServiceManager.Shell.IdeType != IdeType.VisualStudio)
			{
				cs.SetCommandBarAutoVisibility("Text", "Sql");
				cs.SetCommandBarAutoVisibility("Text", "Code");
				cs.SetCommandBarAutoVisibility("Text", "CodeObject");
				cs.SetCommandBarAutoVisibility("Text", "TextEditor");
			}

            // Position of the SQL toolbar. It is 148, and moves forward to 18 below when
            // either comparer runs with tool behaviour.
            toolBarIndex = 148;

            if (ServiceManager.Features.IsAvailable("DataComparerToolBehavior") 
                || ServiceManager.Features.IsAvailable("SchemaComparerToolBehavior"))
            {
                // The same tool-behaviour check in AddComparingBars moves the Compare toolbar to
                // 22, so the two toolbars stay consistent in that mode.
                toolBarIndex = 18;
            }

            // With neither tool-behaviour flag SQL sits at 148, after Debug and Query at 140 and
            // before Compare and Diagram at 150; with either flag it moves to 18, after
            // DocumentConnection at 14 and ahead of ToolbarProject at 20.
            bs.AddCommandBar(CommandBarType.ToolBar, "SQL", GlossaryRes.Sql, null, toolBarIndex, false);
            // CRSqlMenu uses 560 under CRMainMenu, shared with CRLayoutMenu and CRQueryMenu, and
            // is tied to the Sql context above.
            bs.AddCommandBar(CommandBarType.MenuBar, "CRSqlMenu", CommonServicesSR.SqlMenu, "CRMainMenu", 560, false);

			// SQL toolbar positions leave gaps other methods fill: AddDebuggerBars puts RunToolbar
			// at 530 between ExecuteCurrent and StopExecution, AddExecutionHistoryBars adds
			// ExecutionHistory at 585, and the profiler and report buttons below take 1510 and
			// 1520. ExecuteSelection is not on the toolbar, only in the menu and popup.
			bs.AddBarControl(CommandBarControlType.Button, "Execute", "Document", "SQL", 510, CommandBarItemFlags.BeginGroup);
			bs.AddBarControl(CommandBarControlType.Button, "ExecuteCurrent", "Document", "SQL", 520);
			bs.AddBarControl(CommandBarControlType.Button, "StopExecution", "Document", "SQL", 540);
			bs.AddBarControl(CommandBarControlType.Button, "Parameters", "Document", "SQL", 720);
			bs.AddBarControl(CommandBarControlType.Button, "ResultsAsText", "Document", "SQL", 730);
			bs.AddBarControl(CommandBarControlType.Button, "ResultsAsGrid", "Document", "SQL", 740);

			// These fill MenuPopupSettings, the submenu AddSqlCompleteBars adds to
			// PopupCodeEditor; Options is reused at 820 in the profiler popup below.
			bs.AddBarControl(CommandBarControlType.Button, "ExecutionOptions", "Document", "MenuPopupSettings", 10);
			bs.AddBarControl(CommandBarControlType.Button, "Options", "Document", "MenuPopupSettings", 20);

			if (ServiceManager.Features.IsAvailable("QueryProfiler"))
			{
				bs.AddBarControl(CommandBarControlType.Button, "ProfileMode", "Document", "SQL", 1510);
			}			
            
            if (ServiceManager.Features.IsAvailable("DataReport"))
            {
                bs.AddBarControl(CommandBarControlType.Button, "CreateReport", "Document", "SQL", 1520);
            }    

            // The menu copy adds ExecuteSelection at 520, so ExecuteCurrent moves to 530 compared
            // with the toolbar, and Parameters through ResultsAsGrid use 610-630 instead of
            // 720-740.
            bs.AddBarControl(CommandBarControlType.Button, "Execute", "Document", "CRSqlMenu", 510);
			bs.AddBarControl(CommandBarControlType.Button, "ExecuteSelection", "Document", "CRSqlMenu", 520);
			bs.AddBarControl(CommandBarControlType.Button, "ExecuteCurrent", "Document", "CRSqlMenu", 530);
			bs.AddBarControl(CommandBarControlType.Button, "StopExecution", "Document", "CRSqlMenu", 540);
			bs.AddBarControl(CommandBarControlType.Button, "Parameters", "Document", "CRSqlMenu", 610);
			bs.AddBarControl(CommandBarControlType.Button, "ResultsAsText", "Document", "CRSqlMenu", 620);
			bs.AddBarControl(CommandBarControlType.Button, "ResultsAsGrid", "Document", "CRSqlMenu", 630);

			if (ServiceManager.Features.IsAvailable("QueryProfiler"))
			{
				bs.AddBarControl(CommandBarControlType.Button, "ProfileMode", "Document", "CRSqlMenu", 1510);
			}			

            if (ServiceManager.Features.IsAvailable("DataReport"))
            {
                bs.AddBarControl(CommandBarControlType.Button, "CreateReport", "Document", "CRSqlMenu", 1520);
            }

            // Execute and StopExecution at 210 and 215 come ahead of Refresh and StopRefresh at
            // 240 and 250, which AddQueryBuilderBars adds to Query and CRQueryMenu; they keep the
            // Document group, so they are the same commands as on the SQL toolbar.
            bs.AddBarControl(CommandBarControlType.Button, "Execute", "Document", "Query", 210, CommandBarItemFlags.BeginGroup);
			bs.AddBarControl(CommandBarControlType.Button, "Execute", "Document", "CRQueryMenu", 210);
			bs.AddBarControl(CommandBarControlType.Button, "StopExecution", "Document", "Query", 215);
			bs.AddBarControl(CommandBarControlType.Button, "StopExecution", "Document", "CRQueryMenu", 215);

			// PopupCodeEditor gets the execution group at 210-240, after InsertSnippet at 10 and
			// before the debugger items at 310-340, GotoDefinition at 410,
			// CodeCompletionInDocument at 510, MenuPopupRefactoring at 600 and AnalyzeCode at 710.
			bs.AddBarControl(CommandBarControlType.Button, "Execute", "Document", "PopupCodeEditor", 210, CommandBarItemFlags.BeginGroup);
			bs.AddBarControl(CommandBarControlType.Button, "ExecuteSelection", "Document", "PopupCodeEditor", 220);
			bs.AddBarControl(CommandBarControlType.Button, "ExecuteCurrent", "Document", "PopupCodeEditor", 230);
			bs.AddBarControl(CommandBarControlType.Button, "ExecuteToCursor", "Document", "PopupCodeEditor", 240);

			// The Parameters popup exists only under DbObjectEditors, at position 0; add and
			// delete at 510-520 and the move items at 1010-1020 form two separate position blocks.
			if (ServiceManager.Features.IsAvailable("DbObjectEditors"))
			{
				bs.AddCommandBar(CommandBarType.Popup, "Parameters", null, null, 0, false);
				bs.AddBarControl(CommandBarControlType.Button, "AddParameter", "Document", "Parameters", 510);
				bs.AddBarControl(CommandBarControlType.Button, "DeleteParameter", "Document", "Parameters", 520);
				bs.AddBarControl(CommandBarControlType.Button, "MoveUpParameter", "Document", "Parameters", 1010);
				bs.AddBarControl(CommandBarControlType.Button, "MoveDownParameter", "Document", "Parameters", 1020);
			}

			if (ServiceManager.Features.IsAvailable("QueryProfiler"))
			{
				// The profiler history popup mixes Document-group profiler commands with
				// Standard-group SelectAll, Copy, Delete and Print, in blocks 5xx, 6xx, 7xx and
				// 8xx.
				bs.AddCommandBar(CommandBarType.Popup, "PopupQueryProfiler", CommonServicesSR.ProfilerHistoryMenu, null, 0, false);
				bs.AddBarControl(CommandBarControlType.Button, "ProfilerGetNewResults", "Document", "PopupQueryProfiler", 510);
				bs.AddBarControl(CommandBarControlType.Button, "ProfilerCompareHistroryResults", "Document", "PopupQueryProfiler", 520);
				bs.AddBarControl(CommandBarControlType.Button, "ProfilerEditNodeLabel", "Document", "PopupQueryProfiler", 530);
				bs.AddBarControl(CommandBarControlType.Button, "SelectAll", "Standard", "PopupQueryProfiler", 610);
				bs.AddBarControl(CommandBarControlType.Button, "Copy", "Standard", "PopupQueryProfiler", 620);
				bs.AddBarControl(CommandBarControlType.Button, "Delete", "Standard", "PopupQueryProfiler", 710);
				bs.AddBarControl(CommandBarControlType.Button, "ProfilerRemoveAllHistoryResults", "Document", "PopupQueryProfiler", 720);
				bs.AddBarControl(CommandBarControlType.Button, "Print", "Standard", "PopupQueryProfiler", 810);
				bs.AddBarControl(CommandBarControlType.Button, "Options", "Document", "PopupQueryProfiler", 820);
			}
		}

		/// <summary>
		/// Adds commenting and formatting commands: CommentCode and UncommentCode to the Text
		/// toolbar and EditAdvancedMenu, FormatDocument to Text, FormatSelection to
		/// EditAdvancedMenu, FormatCurrentStatement to both, and all three format commands to a new
		/// MenuPopupFormat submenu at 800 in the code editor popup. ConvertExecToScript depends on
		/// its own flag.
		/// </summary>
		public static void AddLanguageServiceBars()
		{
			var cb = ServiceManager.CommandBars;

			cb.AddBarControl(CommandBarControlType.Button, "CommentCode", "Language", "Text", 1510);
			cb.AddBarControl(CommandBarControlType.Button, "UncommentCode", "Language", "Text", 1520);

			cb.AddBarControl(CommandBarControlType.Button, "CommentCode", "Language", "EditAdvancedMenu", 554);
			cb.AddBarControl(CommandBarControlType.Button, "UncommentCode", "Language", "EditAdvancedMenu", 555);

			cb.AddCommandBar(CommandBarType.MenuBar, "MenuPopupFormat", StudioSR.MenuPopupFormatText, "PopupCodeEditor", 800, false);
			// FormatDocument uses the TextEditor group while the other format commands use
			// Language; in MenuPopupFormat positions 10, 20 and 30 order document, selection, then
			// current statement.
			cb.AddBarControl(CommandBarControlType.Button, "FormatDocument", "TextEditor", "Text", 2110);
			cb.AddBarControl(CommandBarControlType.Button, "FormatDocument", "TextEditor", "MenuPopupFormat", 10);

			cb.AddBarControl(CommandBarControlType.Button, "FormatSelection", "Language", "EditAdvancedMenu", 502);
			cb.AddBarControl(CommandBarControlType.Button, "FormatSelection", "Language", "MenuPopupFormat", 20);

			cb.AddBarControl(CommandBarControlType.Button, "FormatCurrentStatement", "Language", "Text", 2111);
			cb.AddBarControl(CommandBarControlType.Button, "FormatCurrentStatement", "Language", "EditAdvancedMenu", 503);
			cb.AddBarControl(CommandBarControlType.Button, "FormatCurrentStatement", "Language", "MenuPopupFormat", 30);

			if (ServiceManager.Features.IsAvailable("ConvertExecToScript"))
			{
				// Position 30 follows RefactorRename at 10, which AddSqlCompleteBars adds to
				// MenuPopupRefactoring when SqlCompleteAddin is unavailable.
				cb.AddBarControl(CommandBarControlType.Button, "ConvertExecToScript", "Language", "MenuPopupRefactoring", 30);
			}
		}

		/// <summary>
		/// Only for IdeType.WinForms: adds schema and data comparison entries to MenuCompare from
		/// AddComparingBars. SchemaComparisonMenu at 410 precedes DataComparisonMenu at 420 despite
		/// the call order, and both come before ChangeComparison at 510. DataComparisonMenu in
		/// DatabaseCompare is the command ToolCommand_Invoke forwards DataComparisonTool to.
		/// </summary>
		public static void AddCompareBars()
		{
			if (ServiceManager.Shell.IdeType == IdeType.WinForms)
			{
				if (ServiceManager.Features.IsAvailable("DataComparerUI"))
					ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "DataComparisonMenu", "DatabaseCompare", "MenuCompare", 420);
				if (ServiceManager.Features.IsAvailable("SchemaComparerUI"))
					ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "SchemaComparisonMenu", "DatabaseCompare", "MenuCompare", 410);
			}
		}

		/// <summary>
		/// Builds the comparison UI: the Compare toolbar, MenuCompare with its MenuCompareFilter
		/// submenu, and PopupToolbarFilter opened from the toolbar's ComparisonFilter button.
		/// Shared commands are added for either comparer; schema-only and data-only items depend on
		/// shcmp, datacmp and the separate SchemaComparer and ComparerReport flags. Filter items
		/// are mirrored with the same positions in the popup and in MenuCompareFilter.
		/// </summary>
		public static void AddComparingBars()
		{
			var shcmp = ServiceManager.Features.IsAvailable("SchemaComparerUI");
			var datacmp = ServiceManager.Features.IsAvailable("DataComparerUI");
			// With neither SchemaComparerUI nor DataComparerUI the method adds nothing, not even
			// the Compare toolbar or its context.
			if (!shcmp && !datacmp)
				return;

			var cb = ServiceManager.CommandBars;
			var cui = ServiceManager.GetService<IUIContextsService>();
			cui.SetCommandBarAutoVisibility("Compare", "Compare");

			// Defaults for the normal case: MenuCompare visible and Compare toolbar at 150;
			// menuBar stays CRMainMenu on every path.
			bool menuVisible = true;
			string menuBar = "CRMainMenu";
			int toolBarIndex = 150;

			// In tool behaviour the comparison menu is shown only in the Compare context. It is
			// created not visible, and the toolbar takes position 22 instead of 150.
			if (ServiceManager.Features.IsAvailable("DataComparerToolBehavior") || ServiceManager.Features.IsAvailable("SchemaComparerToolBehavior"))
			{
				ServiceManager.GetService<IUIContextsService>().SetCommandBarAutoVisibility("MenuCompare", "Compare");
				menuVisible = false;
				toolBarIndex = 22;
			}

			// PopupToolbarFilter is added with position -1 and visible true. MenuCompare's 550
			// under CRMainMenu is the same position AddProjectsBars gives MenuProject.
			cb.AddCommandBar(CommandBarType.ToolBar, "Compare", GlossaryRes.Comparison, null, toolBarIndex, false);
			cb.AddCommandBar(CommandBarType.Popup, "PopupToolbarFilter", CompareSR.FilterCmdText, null, -1, true);
			cb.AddCommandBar(CommandBarType.MenuBar, "MenuCompare", CompareSR.ComparisonDocumentMenu, menuBar, 550, menuVisible);
			cb.AddCommandBar(CommandBarType.MenuBar, "MenuCompareFilter", CompareSR.FilterCmdText, "MenuCompare", 520, true, "ComparisonFilter", "DocumentCompare");

			cb.AddBarControl(CommandBarControlType.Button, "ChangeComparison", "DocumentCompare", "Compare", 410, CommandBarItemFlags.BeginGroup);
			cb.AddBarControl(CommandBarControlType.Button, "Refresh", "DocumentCompare", "Compare", 420);
			cb.AddBarControl(CommandBarControlType.Button, "StopComparison", "DocumentCompare", "Compare", 430);
			if (ServiceManager.Features.IsAvailable("ComparerReport"))
			{
				cb.AddBarControl(CommandBarControlType.Button, "GenerateComparisonReport", "DocumentCompare", "Compare", 540);
			}
			// ComparisonFilter is a Menu control whose last argument names PopupToolbarFilter,
			// filled in the following lines; AddQueryBuilderBars links its DesignType button to
			// PopupToolbarDesignType the same way.
			cb.AddBarControl(CommandBarControlType.Menu, "ComparisonFilter", "DocumentCompare", "Compare", 520, "PopupToolbarFilter");
			// Filter positions form blocks: 520 for All, 10xx for difference states (Different,
			// Equal, schema states 1030-1060, Conflict 1070), 20xx for Selected and UnSelected,
			// 30xx for Valid and InValid, so conditional items land in their block whatever the
			// call order.
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterAll", "DocumentCompare", "PopupToolbarFilter", 520);
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterDifferent", "DocumentCompare", "PopupToolbarFilter", 1010);
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterEqual", "DocumentCompare", "PopupToolbarFilter", 1020);
			// These check the SchemaComparer flag, not shcmp (SchemaComparerUI), so they are added
			// independently of the ScriptPreview buttons at the end, which use shcmp.
			if (ServiceManager.Features.IsAvailable("SchemaComparer"))
			{
				cb.AddBarComboBox(CommandBarControlType.ComboEdit, "SchemaComparisonGroupBy", "DocumentCompare", "Compare", 510, 100, true);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInTarget", "DocumentCompare", "PopupToolbarFilter", 1030);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInSource", "DocumentCompare", "PopupToolbarFilter", 1040);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInconsistent", "DocumentCompare", "PopupToolbarFilter", 1050);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterUnknown", "DocumentCompare", "PopupToolbarFilter", 1060);
			}
			if (datacmp)
			{
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterConflict", "DocumentCompare", "PopupToolbarFilter", 1070);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterValid", "DocumentCompare", "PopupToolbarFilter", 3010);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInValid", "DocumentCompare", "PopupToolbarFilter", 3020);
			}
			// Synchronize at 1030 starts a new group after the group-by combo at 510, filter
			// button at 520, ScriptPreview at 530 and the 540 slot that GenerateComparisonReport
			// and ChangeSyncDirection both use.
			cb.AddBarControl(CommandBarControlType.Button, "Synchronize", "DocumentCompare", "Compare", 1030, CommandBarItemFlags.BeginGroup);

			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterSelected", "DocumentCompare", "PopupToolbarFilter", 2010);
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterUnSelected", "DocumentCompare", "PopupToolbarFilter", 2020);

			// MenuCompare order: ChangeComparison 510, MenuCompareFilter 520, Refresh 530,
			// StopComparison 540, ChangeSyncDirection 610, then ScriptPreview 1005,
			// GenerateComparisonReport 1008 and Synchronize 1010; the WinForms entries from
			// AddCompareBars precede them at 410 and 420.
			cb.AddBarControl(CommandBarControlType.Button, "ChangeComparison", "DocumentCompare", "MenuCompare", 510);
			cb.AddBarControl(CommandBarControlType.Button, "Refresh", "DocumentCompare", "MenuCompare", 530);
			cb.AddBarControl(CommandBarControlType.Button, "StopComparison", "DocumentCompare", "MenuCompare", 540);
			if (ServiceManager.Features.IsAvailable("ComparerReport"))
			{
				cb.AddBarControl(CommandBarControlType.Button, "GenerateComparisonReport", "DocumentCompare", "MenuCompare", 1008);
			}
			cb.AddBarControl(CommandBarControlType.Button, "Synchronize", "DocumentCompare", "MenuCompare", 1010);
			if (datacmp)
			{
				cb.AddBarControl(CommandBarControlType.Button, "ChangeSyncDirection", "DocumentCompare", "MenuCompare", 610);
			}
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterAll", "DocumentCompare", "MenuCompareFilter", 520);
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterDifferent", "DocumentCompare", "MenuCompareFilter", 1010);
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterEqual", "DocumentCompare", "MenuCompareFilter", 1020);

			if (ServiceManager.Features.IsAvailable("SchemaComparer"))
			{
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInTarget", "DocumentCompare", "MenuCompareFilter", 1030);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInSource", "DocumentCompare", "MenuCompareFilter", 1040);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInconsistent", "DocumentCompare", "MenuCompareFilter", 1050);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterUnknown", "DocumentCompare", "MenuCompareFilter", 1060);
			}

			if (datacmp)
			{
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterConflict", "DocumentCompare", "MenuCompareFilter", 1070);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterValid", "DocumentCompare", "MenuCompareFilter", 3010);
				cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterInValid", "DocumentCompare", "MenuCompareFilter", 3020);
			}

			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterSelected", "DocumentCompare", "MenuCompareFilter", 2010);
			cb.AddBarControl(CommandBarControlType.Button, "ComparisonFilterUnSelected", "DocumentCompare", "MenuCompareFilter", 2020);

			// TextComparePopup comes from AddTextComparerBars, where HexView also uses 340 in the
			// same popup.
			cb.AddBarControl(CommandBarControlType.Button, "SortColumnsAlphabetical", "TextCompare", "TextComparePopup", 340, string.Empty);

			// ScriptPreview depends on shcmp and ChangeSyncDirection on datacmp.
			if (shcmp)
			{
				cb.AddBarControl(CommandBarControlType.Button, "ScriptPreview", "DocumentCompare", "Compare", 530);
				cb.AddBarControl(CommandBarControlType.Button, "ScriptPreview", "DocumentCompare", "MenuCompare", 1005);
			}
			if (datacmp)
			{
				cb.AddBarControl(CommandBarControlType.Button, "ChangeSyncDirection", "DocumentCompare", "Compare", 540);
			}
		}

		/// <summary>
		/// Adds the DataGeneratorTool command and its CRToolsMenu entry at 900, or nothing when
		/// DataGenerator is off. RegisterCommandHandlers binds this command under the same flag to
		/// DataGeneratorTool_Invoke, which forwards to the DataGenerator command.
		/// </summary>
		public static void AddDataGeneratorBars()
		{
			if (!ServiceManager.Features.IsAvailable("DataGenerator"))
				return;

			var cb = ServiceManager.CommandBars;
			ServiceManager.Commands.AddCommand("DataGeneratorTool", "Standard", null, DataGeneratorSR.DataGeneratorCommandText, DataGeneratorSR.DataGeneratorCommandToolTipText, 2600, CommandBehaviour.Default);
			cb.AddBarControl(CommandBarControlType.Button, "DataGeneratorTool", "Standard", "CRToolsMenu", 900);
		}

		/// <summary>
		/// Same pattern as AddDataGeneratorBars under the Documenter flag: the command plus a
		/// CRToolsMenu entry at 910, directly after DataGeneratorTool at 900.
		/// </summary>
		public static void AddDocumenterBars()
		{
			if (!ServiceManager.Features.IsAvailable("Documenter"))
				return;

			var cb = ServiceManager.CommandBars;

			ServiceManager.Commands.AddCommand("DocumenterTool", "Standard", null, DocumenterSR.DocumenterCommandText, DocumenterSR.DocumenterCommandToolTipText, 3000, CommandBehaviour.Default);
			cb.AddBarControl(CommandBarControlType.Button, "DocumenterTool", "Standard", "CRToolsMenu", 910);
		}

		/// <summary>
		/// One unconditional entry in CRDatabaseMenu at 2525, after the new-item entries at 220-240
		/// and the security and session entries at 1510-1520.
		/// </summary>
		public static void AddDataImportBars()
		{
			var cb = ServiceManager.CommandBars;

			cb.AddBarControl(CommandBarControlType.Button, "DataImportMenu", "DataImport", "CRDatabaseMenu", 2525);
		}

		/// <summary>
		/// Builds the data report designer UI: new-report entries, view menu entries, the
		/// DataReport formatting toolbar, extra buttons on the shared Layout toolbar and layout
		/// menus, and a CenterInForm submenu. It then ties DataReport, Layout, CRLayoutMenu,
		/// DocumentConnection and four tool windows to the DataReport context.
		/// </summary>
		public static void AddDataReportBars()
		{
			var cb = ServiceManager.CommandBars;
			var cui = ServiceManager.GetService<IUIContextsService>();

			cb.AddBarControl(CommandBarControlType.Button, "NewReport", "DataReport", "CRFileNew", 1520);
			cb.AddBarControl(CommandBarControlType.Button, "NewReportWizard", "DataReport", "CRFileNew", 1510);
			cb.AddBarControl(CommandBarControlType.Button, "NewReportWizardTool", "DataReport", "CRDatabaseMenu", 230);
			
			cb.AddBarControl(CommandBarControlType.Button, "Toolbox", "DataReport", "CRViewOtherWindowsMenu", 555);
			cb.AddBarControl(CommandBarControlType.Button, "GroupAndSort", "DataReport", "CRViewOtherWindowsMenu", 565);
			cb.AddBarControl(CommandBarControlType.Button, "ScriptErrors", "DataReport", "CRViewOtherWindowsMenu", 575);

			// DataReport toolbar positions go in blocks: 50 for the wizard, 1xx font, 2xx colour,
			// 3xx justification, 4xx zoom, 5xx tool window buttons.
			cb.AddBarControl(CommandBarControlType.Button, "DesignInReportWizard", "DataReport", "DataReport", 50);
			cb.AddBarComboBox(CommandBarControlType.ComboBox, "FontName", "DataReport", "DataReport", 110, 150, false);
			cb.AddBarComboBox(CommandBarControlType.ComboBox, "FontSize", "DataReport", "DataReport", 120, 50, false);
			cb.AddBarControl(CommandBarControlType.Button, "BoldFont", "DataReport", "DataReport", 130);
			cb.AddBarControl(CommandBarControlType.Button, "ItalicFont", "DataReport", "DataReport", 140);
			cb.AddBarControl(CommandBarControlType.Button, "UnderlineFont", "DataReport", "DataReport", 150);
			cb.AddBarControl(CommandBarControlType.Button, "ForegroundColor", "DataReport", "DataReport", 210);
			cb.AddBarControl(CommandBarControlType.Button, "BackgroundColor", "DataReport", "DataReport", 220);
			cb.AddBarControl(CommandBarControlType.Button, "JustifyLeft", "DataReport", "DataReport", 310);
			cb.AddBarControl(CommandBarControlType.Button, "JustifyCenter", "DataReport", "DataReport", 320);
			cb.AddBarControl(CommandBarControlType.Button, "JustifyRight", "DataReport", "DataReport", 330);
			cb.AddBarControl(CommandBarControlType.Button, "JustifyJustify", "DataReport", "DataReport", 340);
			// ZoomOut is added first but at 430, after the Zoom combo at 410 and ZoomIn at 420, so
			// the toolbar shows combo, ZoomIn, ZoomOut.
			cb.AddBarControl(CommandBarControlType.Button, "ZoomOut", "DataReport", "DataReport", 430);
			cb.AddBarControl(CommandBarControlType.ComboBox, "Zoom", "DataReport", "DataReport", 410);
			cb.AddBarControl(CommandBarControlType.Button, "ZoomIn", "DataReport", "DataReport", 420);
			cb.AddBarControl(CommandBarControlType.Button, "Toolbox", "DataReport", "DataReport", 510);
			cb.AddBarControl(CommandBarControlType.Button, "ShowDataSource", "SytaTor", "DataReport", 520);
			cb.AddBarControl(CommandBarControlType.Button, "GroupAndSort", "DataReport", "DataReport", 530);
			cb.AddBarControl(CommandBarControlType.Button, "ScriptErrors", "DataReport", "DataReport", 540);
			// SizeToControl at 940 follows SizeToGrid at 930 on the Layout toolbar, and the
			// centering buttons at 1201-1202 fall between RemoveVerticalSpacing 1104 and
			// BringToFront 1301.
			cb.AddBarControl(CommandBarControlType.Button, "SizeToControl", "DataReport", "Layout", 940);
			cb.AddBarControl(CommandBarControlType.Button, "CenterHorizontally", "DataReport", "Layout", 1201);
			cb.AddBarControl(CommandBarControlType.Button, "CenterVertically", "DataReport", "Layout", 1202);

			// SizeToControl at 540 ends CRSameSizeMenu after SizeToGrid at 530; CenterInForm is
			// filled before it is added at 29 under CRLayoutMenu.
			cb.AddBarControl(CommandBarControlType.Button, "SizeToControl", "DataReport", "CRSameSizeMenu", 540);
			cb.AddBarControl(CommandBarControlType.Button, "CenterHorizontally", "DataReport", "CenterInForm", 10);
			cb.AddBarControl(CommandBarControlType.Button, "CenterVertically", "DataReport", "CenterInForm", 20);
			cb.AddCommandBar(CommandBarType.MenuBar, "CenterInForm", DataReportSR.CenterInFormMenu, "CRLayoutMenu", 29, false, "CenterInForm", "DataReport");

			// The DataReport toolbar is added only when the module with this identifier is
			// registered, while the controls above name it regardless.
			if (ServiceManager.Modules.IsModuleRegistered(new Guid("56DE8665-542A-452a-BA3D-49B182C23168")))
				cb.AddCommandBar(CommandBarType.ToolBar, "DataReport", DataReportSR.ToolbarDataReport, null, 160, false);

			// The shared Layout toolbar and CRLayoutMenu gain DataReport next to the MasterDetail
			// and Query contexts set elsewhere.
			cui.SetCommandBarAutoVisibility("DataReport", "DataReport");
			cui.SetCommandBarAutoVisibility("Layout", "DataReport");
			cui.SetCommandBarAutoVisibility("CRLayoutMenu", "DataReport");

			cui.SetToolWindowAutoVisibility(DataReportToolWindows.ScripErrorsToolWindow, "DataReport");
			cui.SetToolWindowAutoVisibility(DataReportToolWindows.GroupAndSortWindow, "DataReport");
			cui.SetToolWindowAutoVisibility(DataReportToolWindows.ToolboxWindow, "DataReport");
            cui.SetToolWindowAutoVisibility(ToolWindows.DataSource, "DataReport");

            cui.SetCommandBarAutoVisibility("DocumentConnection", "DataReport");
		}


		/// <summary>
		/// Builds the debugger UI only under the Debugger flag: the Debug toolbar, CRDebugMenu at
		/// 570 with its CRDebugWindowsMenu submenu, run, step, breakpoint and compile commands,
		/// code editor popup entries, and a RunToolbar button on the SQL toolbar.
		/// </summary>
		public static void AddDebuggerBars()
		{
			if (!ServiceManager.Features.IsAvailable("Debugger"))
				return;

			var cb = ServiceManager.CommandBars;
			var cui = ServiceManager.GetService<IUIContextsService>();

			// Debug is tied to the Debug, Code and CodeObject contexts before it is added.
			cui.SetCommandBarAutoVisibility("Debug", "Debug");
			cui.SetCommandBarAutoVisibility("Debug", "Code");
			cui.SetCommandBarAutoVisibility("Debug", "CodeObject");

			cb.AddCommandBar(CommandBarType.ToolBar, "Debug", DebuggerSR.ToolbarDebug, null, 140, false);

			cb.AddCommandBar(CommandBarType.MenuBar, "CRDebugMenu", DebuggerSR.MenuDebug, "CRMainMenu", 570, true);
			cb.AddCommandBar(CommandBarType.MenuBar, "CRDebugWindowsMenu", DebuggerSR.MenuDebugWindows, "CRDebugMenu", 510, true);

			cb.AddBarControl(CommandBarControlType.Button, "Run", "Debugger", "Debug", 510);
			// Execute is the Document command from AddDocumentBars, placed between Run and Break
			// with BeginGroup.
			cb.AddBarControl(CommandBarControlType.Button, "Execute", "Document", "Debug", 520, CommandBarItemFlags.BeginGroup);
			cb.AddBarControl(CommandBarControlType.Button, "Break", "Debugger", "Debug", 530);
			cb.AddBarControl(CommandBarControlType.Button, "Stop", "Debugger", "Debug", 540);
			cb.AddBarControl(CommandBarControlType.Button, "Restart", "Debugger", "Debug", 550);
			// Toolbar blocks are 5xx run control, 10xx stepping and debug windows, 15xx compile;
			// the menu uses 15xx for breakpoints and 16xx for compile, and keeps the windows in
			// its submenu.
			cb.AddBarControl(CommandBarControlType.Button, "StepInto", "Debugger", "Debug", 1010);
			cb.AddBarControl(CommandBarControlType.Button, "StepOver", "Debugger", "Debug", 1020);
			cb.AddBarControl(CommandBarControlType.Button, "StepOut", "Debugger", "Debug", 1030);
			cb.AddBarControl(CommandBarControlType.Button, "ShowCallStack", "Debugger", "Debug", 1040);
			cb.AddBarControl(CommandBarControlType.Button, "ShowBreakpoints", "Debugger", "Debug", 1050);
			cb.AddBarControl(CommandBarControlType.Button, "ShowWatches", "Debugger", "Debug", 1060);
			cb.AddBarControl(CommandBarControlType.Button, "CompileObject", "Debugger", "Debug", 1510);
			cb.AddBarControl(CommandBarControlType.Button, "CompileObjectDebug", "Debugger", "Debug", 1520);

			cb.AddBarControl(CommandBarControlType.Button, "Run", "Debugger", "CRDebugMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "Break", "Debugger", "CRDebugMenu", 520);
			cb.AddBarControl(CommandBarControlType.Button, "Stop", "Debugger", "CRDebugMenu", 530);
			cb.AddBarControl(CommandBarControlType.Button, "Restart", "Debugger", "CRDebugMenu", 540);
			cb.AddBarControl(CommandBarControlType.Button, "StepInto", "Debugger", "CRDebugMenu", 1010);
			cb.AddBarControl(CommandBarControlType.Button, "StepOver", "Debugger", "CRDebugMenu", 1020);
			cb.AddBarControl(CommandBarControlType.Button, "StepOut", "Debugger", "CRDebugMenu", 1030);
			cb.AddBarControl(CommandBarControlType.Button, "ToggleBreakpoint", "Debugger", "CRDebugMenu", 1510);
			cb.AddBarControl(CommandBarControlType.Button, "DeleteBreakpoints", "Debugger", "CRDebugMenu", 1520);
			cb.AddBarControl(CommandBarControlType.Button, "CompileObject", "Debugger", "CRDebugMenu", 1610);
			cb.AddBarControl(CommandBarControlType.Button, "CompileObjectDebug", "Debugger", "CRDebugMenu", 1620);

			cb.AddBarControl(CommandBarControlType.Button, "ShowCallStack", "Debugger", "CRDebugWindowsMenu", 510);
			cb.AddBarControl(CommandBarControlType.Button, "ShowBreakpoints", "Debugger", "CRDebugWindowsMenu", 520);
			cb.AddBarControl(CommandBarControlType.Button, "ShowWatches", "Debugger", "CRDebugWindowsMenu", 530);

			cb.AddBarControl(CommandBarControlType.Button, "Run", "Debugger", "PopupCodeEditor", 310);
			cb.AddBarControl(CommandBarControlType.Button, "AddWatch", "Debugger", "PopupCodeEditor", 320);
			cb.AddBarControl(CommandBarControlType.Button, "RunToCursor", "Debugger", "PopupCodeEditor", 330);
			cb.AddBarControl(CommandBarControlType.Button, "InsertBreakpoint", "Debugger", "PopupCodeEditor", 340);
			// RunToolbar at 530 lands between ExecuteCurrent at 520 and StopExecution at 540 on
			// the SQL toolbar.
			cb.AddBarControl(CommandBarControlType.Button, "RunToolbar", "Debugger", "SQL", 530, CommandBarItemFlags.BeginGroup);
		}

		/// <summary>
		/// Adds the new pivot grid command to CRFileNew at 1530 and CRDatabaseMenu at 240 with no
		/// feature check.
		/// </summary>
		public static void AddPivotGridBars()
		{
			var cb = ServiceManager.CommandBars;

			cb.AddBarControl(CommandBarControlType.Button, "NewPivotGrid", "PivotGrid", "CRFileNew", 1530);
			cb.AddBarControl(CommandBarControlType.Button, "NewPivotGrid", "PivotGrid", "CRDatabaseMenu", 240);
		}

		/// <summary>
		/// Builds the project UI: move-to-project entries and their File submenu, the project
		/// toolbar and menu tied to ProjectExists, build, deploy and file commands, view entries,
		/// and for IdeType.WinForms the recent project lists plus open and close entries.
		/// </summary>
		public static void AddProjectsBars()
		{
			var cb = ServiceManager.CommandBars;
			var uics = ServiceManager.UIContexts;

			// Creates MoveToProjectItem0 to MoveToProjectItem5 with positions equal to their
			// index, before MenuMoveToProject itself is added below.
			for (int i = 0; i < 6; i++)
				cb.AddBarControl(CommandBarControlType.Button, "MoveToProjectItem" + i, "Project", "MenuMoveToProject", i);

			uics.SetCommandBarAutoVisibility("ToolbarProject", "ProjectExists");
			uics.SetCommandBarAutoVisibility("MenuProject", "ProjectExists");

			// ToolbarProject at 20 follows DocumentConnection at 14 and, in tool-behaviour mode,
			// sits between SQL at 18 and Compare at 22.
			cb.AddCommandBar(CommandBarType.ToolBar, "ToolbarProject", ProjectsSR.Project, null, 20, false);
			cb.AddCommandBar(CommandBarType.MenuBar, "MenuProject", ProjectsSR.ProjectBarDisplayName, "CRMainMenu", 550, false);
			cb.AddCommandBar(CommandBarType.MenuBar, "MenuMoveToProject", ProjectsSR.MoveToProject, "CRFileMenu", 2810, false, "MenuMoveToProject", "Project");

			// The configuration combo at 520 precedes BuildProject 610 and Deploy 620;
			// AddCommonServicesBars inserts SynchronizeWithDB at 616 and AddConnection at 716 into
			// this toolbar.
			cb.AddBarComboBox(CommandBarControlType.ComboEdit, "ProjectCfgCombo", "Project", "ToolbarProject", 520, 100, true);
			cb.AddBarControl(CommandBarControlType.Button, "BuildProject", "Project", "ToolbarProject", 610);
			cb.AddBarControl(CommandBarControlType.Button, "Deploy", "Project", "ToolbarProject", 620);
			cb.AddBarControl(CommandBarControlType.Button, "ShowProjectManager", "Project", "CRViewMenu", 1020);

			cb.AddBarControl(CommandBarControlType.Button, "ShowObjectView", "Project", "CRViewMenu", 1520);

			// MenuProject blocks: 5xx build and deploy (SynchronizeWithDB joins at 516), 7xx
			// AddConnection, 15xx add items, 20xx exclude, 30xx cancel, 40xx properties.
			cb.AddBarControl(CommandBarControlType.Button, "BuildProject", "Project", "MenuProject", 510);
			cb.AddBarControl(CommandBarControlType.Button, "Deploy", "Project", "MenuProject", 520);
			cb.AddBarControl(CommandBarControlType.Button, "BuildOrder", "Project", "MenuProject", 550);
			cb.AddBarControl(CommandBarControlType.Button, "ConfigurationManager", "Project", "MenuProject", 560);

			cb.AddBarControl(CommandBarControlType.Button, "AddNewFile", "Project", "MenuProject", 1520);
			cb.AddBarControl(CommandBarControlType.Button, "AddExFile", "Project", "MenuProject", 1530);
			cb.AddBarControl(CommandBarControlType.Button, "AddFolder", "Project", "MenuProject", 1540);

			cb.AddBarControl(CommandBarControlType.Button, "Exclude", "Project", "MenuProject", 2010);

			cb.AddBarControl(CommandBarControlType.Button, "CancelBuild", "Project", "MenuProject", 3010);
			cb.AddBarControl(CommandBarControlType.Button, "CancelDeploy", "Project", "MenuProject", 3020);

			cb.AddBarControl(CommandBarControlType.Button, "ProjectProperties", "Project", "MenuProject", 4010);

			if (ServiceManager.Shell.IdeType == IdeType.WinForms)
			{

				// Thirty entries, RecentProject0 to RecentProject29, each go into
				// MenuFileRecentProjects and PopupRecentFiles with position equal to their index;
				// the submenu is created after the loop at 2520 in CRFileMenu.
				for (int i = 0; i < 30; i++)
				{
					cb.AddBarControl(CommandBarControlType.Button, "RecentProject" + i, "Project", "MenuFileRecentProjects", i);
					cb.AddBarControl(CommandBarControlType.Button, "RecentProject" + i, "Project", "PopupRecentFiles", i);
				}

				cb.AddCommandBar(CommandBarType.MenuBar, "MenuFileRecentProjects", ProjectsSR.FileRecentProjectsBarDisplayName, "CRFileMenu", 2520, true, "RecentProjectsMenu", "Project");

				cb.AddBarControl(CommandBarControlType.Button, "OpenProject", "Project", "CRFileMenu", 1010);
				cb.AddBarControl(CommandBarControlType.Button, "CloseProject", "Project", "CRFileMenu", 1020);
			}
		}

		/// <summary>
		/// Builds the query builder UI: the Query toolbar and CRQueryMenu tied to the Query
		/// context, a design-type popup and matching submenu, refresh, subquery, sort, join and
		/// zoom commands, and optional report creation. It ends by tying the shared Layout,
		/// CRLayoutMenu and Diagram bars to Query as well.
		/// </summary>
		public static void AddQueryBuilderBars()
		{
			var cb = ServiceManager.CommandBars;
			var cs = ServiceManager.GetService<IUIContextsService>();

			cs.SetCommandBarAutoVisibility("Query", "Query");
			cs.SetCommandBarAutoVisibility("CRQueryMenu", "Query");


			// Query at 140 uses the same toolbar position as Debug from AddDebuggerBars, and
			// CRQueryMenu shares 560 with CRSqlMenu and CRLayoutMenu.
			cb.AddCommandBar(CommandBarType.ToolBar, "Query", GlossaryRes.Query, null, 140, false);
			cb.AddCommandBar(CommandBarType.MenuBar, "CRQueryMenu", QueryBuilderSR.QueryMenu, "CRMainMenu", 560, false);
			cb.AddCommandBar(CommandBarType.Popup, "PopupToolbarDesignType", "Change Type", null, -1, false, "DesignType", "QueryBuilder");
			// MenuDesignType at 305 in CRQueryMenu falls between StopRefresh at 250 and the
			// subquery items at 310.
			cb.AddCommandBar(CommandBarType.MenuBar, "MenuDesignType", "Change Type", "CRQueryMenu", 305, true, "DesignType", "QueryBuilder");

			cb.AddBarControl(CommandBarControlType.Button, "Refresh", "QueryBuilder", "Query", 240);
			cb.AddBarControl(CommandBarControlType.Button, "StopRefresh", "QueryBuilder", "Query", 250);


			// DesignType is a Menu control linked to PopupToolbarDesignType; the five design types
			// use 10-50 in both the popup and MenuDesignType, keeping the two lists in the same
			// order.
			cb.AddBarControl(CommandBarControlType.Menu, "DesignType", "QueryBuilder", "Query", 305, "PopupToolbarDesignType");
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeSelect", "QueryBuilder", "PopupToolbarDesignType", 10);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeInsertResults", "QueryBuilder", "PopupToolbarDesignType", 20);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeInsertValues", "QueryBuilder", "PopupToolbarDesignType", 30);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeUpdate", "QueryBuilder", "PopupToolbarDesignType", 40);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeDelete", "QueryBuilder", "PopupToolbarDesignType", 50);

			// The toolbar order is CreateSubquery, ParentQuery, WrapToSubQuery; CRQueryMenu below
			// swaps the first two and adds WrapToInsert, which has no toolbar button.
			if (ServiceManager.Features.IsAvailable("QueryBuilderSubQueries"))
			{
				cb.AddBarControl(CommandBarControlType.Button, "CreateSubquery", "QueryBuilder", "Query", 310);
				cb.AddBarControl(CommandBarControlType.Button, "ParentQuery", "QueryBuilder", "Query", 320);
				cb.AddBarControl(CommandBarControlType.Button, "WrapToSubQuery", "QueryBuilder", "Query", 330);
			}

			// Toolbar blocks: 2xx refresh after Execute and StopExecution at 210-215 from
			// AddDocumentBars, 3xx design type and subqueries, 7xx grouping, sorting and columns,
			// 8xx joins, 9xx tabbed editor and report.
			cb.AddBarControl(CommandBarControlType.Button, "GroupBy", "QueryBuilder", "Query", 710);
			cb.AddBarControl(CommandBarControlType.Button, "SortAsc", "QueryBuilder", "Query", 720);
			cb.AddBarControl(CommandBarControlType.Button, "SortDesc", "QueryBuilder", "Query", 730);
			cb.AddBarControl(CommandBarControlType.Button, "SelectAllColumns", "QueryBuilder", "Query", 740);
			cb.AddBarControl(CommandBarControlType.Button, "UnselectAllColumns", "QueryBuilder", "Query", 750);
			cb.AddBarControl(CommandBarControlType.Button, "LeftJoin", "QueryBuilder", "Query", 810);
			cb.AddBarControl(CommandBarControlType.Button, "RightJoin", "QueryBuilder", "Query", 820);
			cb.AddBarControl(CommandBarControlType.Button, "ShowTabbedEditor", "QueryBuilder", "Query", 910);
            
            if (ServiceManager.Features.IsAvailable("DataReport"))
            {
                cb.AddBarControl(CommandBarControlType.Button, "CreateReport", "Document", "Query", 920);
            }
            
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeSelect", "QueryBuilder", "MenuDesignType", 10);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeInsertResults", "QueryBuilder", "MenuDesignType", 20);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeInsertValues", "QueryBuilder", "MenuDesignType", 30);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeUpdate", "QueryBuilder", "MenuDesignType", 40);
			cb.AddBarControl(CommandBarControlType.Button, "DesignTypeDelete", "QueryBuilder", "MenuDesignType", 50);

			if (ServiceManager.Features.IsAvailable("QueryBuilderSubQueries"))
			{
				cb.AddBarControl(CommandBarControlType.Button, "ParentQuery", "QueryBuilder", "CRQueryMenu", 310);
				cb.AddBarControl(CommandBarControlType.Button, "CreateSubquery", "QueryBuilder", "CRQueryMenu", 320);
				cb.AddBarControl(CommandBarControlType.Button, "WrapToSubQuery", "QueryBuilder", "CRQueryMenu", 330);
				cb.AddBarControl(CommandBarControlType.Button, "WrapToInsert", "QueryBuilder", "CRQueryMenu", 340);
			}

			cb.AddBarControl(CommandBarControlType.Button, "Refresh", "QueryBuilder", "CRQueryMenu", 240);
			cb.AddBarControl(CommandBarControlType.Button, "StopRefresh", "QueryBuilder", "CRQueryMenu", 250);

			cb.AddBarControl(CommandBarControlType.Button, "ZoomIn", "QueryBuilder", "CRQueryMenu", 610);
			cb.AddBarControl(CommandBarControlType.Button, "ZoomOut", "QueryBuilder", "CRQueryMenu", 620);
			cb.AddBarControl(CommandBarControlType.Button, "ActualZoom", "QueryBuilder", "CRQueryMenu", 630);

			// Menu positions are tighter than the toolbar's (GroupBy 700, SortAsc 705, SortDesc
			// 707, SelectAllColumns 710), with zoom before them at 610-630 and PrintMarkup last at
			// 1020.
			cb.AddBarControl(CommandBarControlType.Button, "GroupBy", "QueryBuilder", "CRQueryMenu", 700);
			cb.AddBarControl(CommandBarControlType.Button, "SortAsc", "QueryBuilder", "CRQueryMenu", 705);
			cb.AddBarControl(CommandBarControlType.Button, "SortDesc", "QueryBuilder", "CRQueryMenu", 707);
			cb.AddBarControl(CommandBarControlType.Button, "SelectAllColumns", "QueryBuilder", "CRQueryMenu", 710);
			cb.AddBarControl(CommandBarControlType.Button, "UnselectAllColumns", "QueryBuilder", "CRQueryMenu", 720);
			cb.AddBarControl(CommandBarControlType.Button, "LeftJoin", "QueryBuilder", "CRQueryMenu", 810);
			cb.AddBarControl(CommandBarControlType.Button, "RightJoin", "QueryBuilder", "CRQueryMenu", 820);
			cb.AddBarControl(CommandBarControlType.Button, "ShowTabbedEditor", "QueryBuilder", "CRQueryMenu", 910);
            if (ServiceManager.Features.IsAvailable("DataReport"))
            {
                cb.AddBarControl(CommandBarControlType.Button, "CreateReport", "Document", "CRQueryMenu", 920);
            }
			cb.AddBarControl(CommandBarControlType.Button, "PrintMarkup", "QueryBuilder", "CRQueryMenu", 1020);

			cs.SetCommandBarAutoVisibility("Layout", "Query");
			cs.SetCommandBarAutoVisibility("CRLayoutMenu", "Query");
			cs.SetCommandBarAutoVisibility("Diagram", "Query");
		}

		public static void AddSchemaExportBars()
		{
			var cb = ServiceManager.CommandBars;

			// Schema export and import go into ExportImportMenu at 10 and 20.
			cb.AddBarControl(CommandBarControlType.Button, "SchemaExportMenu", "SchemaExport", "ExportImportMenu", 10);
			cb.AddBarControl(CommandBarControlType.Button, "SchemaImportMenu", "SchemaExport", "ExportImportMenu", 20);
		}

		/// <summary>
		/// Builds TextComparePopup with empty label, parent and trailing arguments, then fills it:
		/// Copy and SelectAll at 10-20, ignore options at 110-140, font sizes at 210-230, view
		/// options at 310-330, and HexView at 340, the position AddComparingBars also gives
		/// SortColumnsAlphabetical.
		/// </summary>
		public static void AddTextComparerBars()
		{
			var cb = ServiceManager.CommandBars;

			cb.AddCommandBar(CommandBarType.Popup, "TextComparePopup", string.Empty, string.Empty, 0, false, string.Empty, string.Empty);

			cb.AddBarControl(CommandBarControlType.Button, "Copy", "Standard", "TextComparePopup", 10, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "SelectAll", "Standard", "TextComparePopup", 20, string.Empty);

			cb.AddBarControl(CommandBarControlType.Button, "IgnoreSpacesLocal", "TextCompare", "TextComparePopup", 110, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "IgnoreCommentsLocal", "TextCompare", "TextComparePopup", 120, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "IgnoreLineBreaksLocal", "TextCompare", "TextComparePopup", 130, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "IgnoreCaseLocal", "TextCompare", "TextComparePopup", 140, string.Empty);

			cb.AddBarControl(CommandBarControlType.Button, "SmallFontLocal", "TextCompare", "TextComparePopup", 210, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "MediumFontLocal", "TextCompare", "TextComparePopup", 220, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "LargeFontLocal", "TextCompare", "TextComparePopup", 230, string.Empty);

			cb.AddBarControl(CommandBarControlType.Button, "WordWrapLocal", "TextCompare", "TextComparePopup", 310, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "ShowLineNumbersLocal", "TextCompare", "TextComparePopup", 320, string.Empty);
			cb.AddBarControl(CommandBarControlType.Button, "ViewWhiteSpaceLocal", "TextCompare", "TextComparePopup", 330, string.Empty);

			cb.AddBarControl(CommandBarControlType.Button, "HexView", "DocumentCompare", "TextComparePopup", 340, string.Empty);
		}

		public static void AddSecurityBars()
		{
			// Security at 1510 and Sessions at 1520 in AddSessionManagerBars sit together in
			// CRDatabaseMenu, before DataImportMenu at 2525.
			ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "Security", "SecurityManager", "CRDatabaseMenu", 1510);
		}

		public static void AddSessionManagerBars()
		{
			ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "Sessions", "SessionManager", "CRDatabaseMenu", 1520);
		}

		/// <summary>
		/// Binds invoke and update handlers on the given command target. NewSqlTool and
		/// NewQueryTool are registered without a flag check and the rest each under a flag. Every
		/// command here shares ToolCommand_Update; ToolCommand_Invoke forwards the first three,
		/// while the profiler, search and data generator commands get their own handlers.
		/// </summary>
		public static void RegisterCommandHandlers(ICommandTarget commandTarget)
		{
			commandTarget.RegisterCommandHandlers("NewSqlTool", "Standard", ToolCommand_Invoke, ToolCommand_Update);
			commandTarget.RegisterCommandHandlers("NewQueryTool", "Standard", ToolCommand_Invoke, ToolCommand_Update);
			if (ServiceManager.Features.IsAvailable("DataComparerUI"))
			{
				commandTarget.RegisterCommandHandlers("DataComparisonTool", "Standard", ToolCommand_Invoke, ToolCommand_Update);
			}
			if (ServiceManager.Features.IsAvailable("QueryProfiler"))
			{
				commandTarget.RegisterCommandHandlers("NewQueryProfilerTool", "Standard", NewQueryProfilerTool_Invoke, ToolCommand_Update);
			}
            if (ServiceManager.Features.IsAvailable("Search"))
            {
                commandTarget.RegisterCommandHandlers("FindData", "Standard", FindData_Invoke, ToolCommand_Update);
            }
            if (ServiceManager.Features.IsAvailable("DataGenerator"))
            {
                commandTarget.RegisterCommandHandlers("DataGeneratorTool", "Standard", DataGeneratorTool_Invoke, ToolCommand_Update);
            }
		}

		/// <summary>
		/// Sets the command enabled and visible on every update regardless of state; status is left
		/// as passed in.
		/// </summary>
		protected static void ToolCommand_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = true;
		}

		/// <summary>
		/// Forwards a tool command: the switch maps the command's name to a target name and group,
		/// FindCommand looks it up, and InvokeCommand runs it with the same instance, its result
		/// becoming status. Example: NewQueryTool maps to NewQuery in Standard; if found, its
		/// invoke status is returned.
		/// </summary>
		protected static void ToolCommand_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			string toolCmd = null;
			string toolGroup = null;
			switch (command.Name)
			{
				case "NewSqlTool":
					toolCmd = "NewSql";
					toolGroup = "Standard";
					break;
				case "NewQueryTool":
					toolCmd = "NewQuery";
					toolGroup = "Standard";
					break;
				case "DataComparisonTool":
					toolCmd = "DataComparisonMenu";
					toolGroup = "DatabaseCompare";
					break;
			}

			// toolCmd stays null for any name outside the three cases, which goes straight to
			// Unsupported.
			if (toolCmd != null)
			{
				ICommand targetCommand = ServiceManager.Commands.FindCommand(toolCmd, toolGroup);
				// A null lookup, such as when the target command was never added, also ends in
				// Unsupported.
				if (targetCommand != null)
				{
					status = ServiceManager.Commands.InvokeCommand(targetCommand, instance);
					return;
				}
			}
			status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// Opens a new code document in profiling mode: creates it from a generated SQL moniker,
		/// marks it when it implements IQueryProfilable, creates its window and then opens the view
		/// named Profiler from its Views collection.
		/// </summary>
		private static void NewQueryProfilerTool_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument doc = ServiceManager.Documents.CreateDocument(DocumentUtils.GenerateSqlMoniker(string.Empty, "Code"), "Code", Guid.Empty, true);
			var profilableDoc = doc as IQueryProfilable;
			// The flag is set before CreateDocumentWindow and OpenView run, so both act on a
			// document already marked for profiling; a document not implementing IQueryProfilable
			// opens unmarked.
			if (profilableDoc != null)
			{
				profilableDoc.IsProfilingModeActive = true;
			}
			ServiceManager.Windows.CreateDocumentWindow(doc);
			doc.OpenView(doc.Views["Profiler"]);
		}

		/// <summary>
		/// Finds the SqlSearch tool window, starts a search in ObjectSearchMode.Default on its
		/// hosted control, then activates the window. The hosted control must implement
		/// ISearchToolWindow, as any other type fails the explicit cast with InvalidCastException.
		/// </summary>
		static void FindData_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			var window = ServiceManager.Windows.FindToolWindow(ToolWindows.SqlSearch);
			((ISearchToolWindow)window.HostedControl).InitializeSearch(ObjectSearchMode.Default);
			window.Activate();
		}

        /// <summary>
        /// Forwards to the DataGenerator command in the DataGenerator group, passing null instead
        /// of the instance it received.
        /// </summary>
        private static void DataGeneratorTool_Invoke(ICommand command, ref CommandStatus status, object instance) 
        {
            ServiceManager.Commands.InvokeCommand("DataGenerator", "DataGenerator", null);
        }
    }
}
