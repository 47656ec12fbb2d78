using System;
using System.Windows.Forms;
using Devart.SytaTor.SqlServer.Trace;
using Devart.Shell;
using Devart.SytaTor.Controls;
using Devart.SytaTor.SqlSearch.Interfaces;
using Devart.SytaTor.SqlServer;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.SytaTor.StartPage;
using Devart.SytaTor.Studio;
using TraceProfiler.Wizard;

namespace Devart.SytaTor
{
	/// <summary>
	/// The product's start class: the shell calls RegisterProductInfo, shows its splash screen (which reads that
	/// information), then calls Load once, which registers the product's options, error handler, documents, tool
	/// windows, commands, menus, toolbars and handlers.
	/// </summary>
	public static class SytaTorProduct
	{
		public static void RegisterProductInfo()
		{
			ServiceManager.Shell.ProductInfo = new ProductInfo();
		}

		public static void Load()
		{
			ServiceManager.Options.RegisterOptionGroup(new SytaTorShellOptionGroup());
			ServiceManager.Options.RegisterOptionGroup(new SytaTorRestoreDocumentsOptionGroup());
			ServiceManager.ErrorReports.AddHandler(new CommonServiceErrorHandler());
			ServiceManager.GetContainer(Constants.SqlProviderId).Register<IConnectionModelBuilder>(new ConnectionModelBuilder());
			// The start page reads the server of a recent project through the provider's connection string builder.
			ServiceManager.GetService<IDatabaseProviderService>().Register(new DatabaseProvider(Constants.SqlProviderId, kind => new System.Data.Common.DbConnectionStringBuilder()));
			// NewSql, NewQuery and NewQueryProfilerTool create their documents with an empty editor factory id; so does
			// the shell's open-file path (Open, recent files), where a profiler project reopens as its trace document
			// when the profiler is available.
			((DocumentService)ServiceManager.Documents).RegisterFactory(Guid.Empty, (source, view) =>
				view == "Code" ? new SqlDocument(Convert.ToString(source))
				: ServiceManager.Features.IsAvailable("EventsProfiler") && Convert.ToString(source).EndsWith(".ssp", StringComparison.OrdinalIgnoreCase) ? TraceDocument.Open(Convert.ToString(source))
				: new DocumentBase(Convert.ToString(source), view, Guid.Empty));
			ServiceManager.Windows.RegisterToolWindow(ToolWindows.SqlSearch, StudioSR.FindDataCmdText, () => new SqlSearchToolWindowControl());
			// Registered by type only: the WPF control is created when the host first shows the start page.
			ServiceManager.Windows.RegisterToolWindow(typeof(StartPageToolWindowControl));

			SytaTorStudioUI.SetupUI();
			StudioUI.SetupUI();
			StudioUI.AddDiagramingBars();
			StudioUI.AddMasterDetailBars();
			StudioUI.AddCodeAnalysisBars();
			StudioUI.AddSqlCompleteBars();
			StudioUI.AddExecutionHistoryBars();
			StudioUI.AddCommonServicesBars();
			StudioUI.AddDocumentBars();
			StudioUI.AddLanguageServiceBars();
			StudioUI.AddCompareBars();
			StudioUI.AddComparingBars();
			StudioUI.AddDataGeneratorBars();
			StudioUI.AddDocumenterBars();
			StudioUI.AddDataImportBars();
			StudioUI.AddDataReportBars();
			StudioUI.AddDebuggerBars();
			StudioUI.AddPivotGridBars();
			StudioUI.AddProjectsBars();
			StudioUI.AddQueryBuilderBars();
			StudioUI.AddSchemaExportBars();
			StudioUI.AddTextComparerBars();
			StudioUI.AddSecurityBars();
			StudioUI.AddSessionManagerBars();
			SqlStudioUI.AddDatabaseProviderBars();
			SqlStudioUI.AddDiagramBars();
			SqlStudioUI.AddMonitorBars();
			SqlStudioUI.AddSchemaExportBars();
			SqlStudioUI.AddTraceBars();
			SqlStudioUI.AddTestSupportBars();
			SqlStudioUI.AddSourceControlBars();
			MiniToolsUI.AddLanguageServiceBars();
			MiniToolsUI.AddDocumentBars();

			ICommandTarget commandTarget = (ICommandTarget)ServiceManager.Commands;
			SytaTorStudioUI.RegisterCommandHandlers(commandTarget);
			StudioUI.RegisterCommandHandlers(commandTarget);
			SqlStudioUI.RegisterCommandHandlers(commandTarget);
			if (ServiceManager.Features.IsAvailable("EventsProfiler"))
			{
				ICommandService commands = ServiceManager.Commands;
				commands.AddCommand("ProfileServerEvents", "ServerEventProfiler", null, SqlTraceSR.NewEventsProfiler, SqlTraceSR.NewEventsProfiler, 10300, CommandBehaviour.New);
				commands.AddCommand("ProfileServerEventsMenu", "Database", null, SqlTraceSR.NewEventsProfiler, SqlTraceSR.NewEventsProfiler, 10300, CommandBehaviour.New);
				commands.AddCommand(EventsProfilerShell.EventsProfilerOpenFile, "Standard", null, SqlTraceSR.OpenEventsProfilerProject, SqlTraceSR.OpenEventsProfilerProject, 0, CommandBehaviour.Default);
				commandTarget.RegisterCommandHandlers("ProfileServerEvents", "ServerEventProfiler", ProfileServerEvents_Invoke);
				commandTarget.RegisterCommandHandlers("ProfileServerEventsMenu", "Database", ProfileServerEvents_Invoke);
				commandTarget.RegisterCommandHandlers(EventsProfilerShell.EventsProfilerOpenFile, "Standard", EventsProfilerOpenFile_Invoke);
				TraceCommands.Register(commandTarget);
			}
		}

		/// <summary>
		/// Opens the trace wizard on the current connection.
		/// </summary>
		private static void ProfileServerEvents_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			TraceProfilerWizard wizard = new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId), SytaTorUtils.GetCurrentConnection(false), null);
			wizard.ShowWizard(ServiceManager.MainWindow);
		}

		/// <summary>
		/// Asks for an events profiler project (*.ssp) and reads it.
		/// </summary>
		private static void EventsProfilerOpenFile_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = SqlTraceSR.OpenEventsProfilerProject + " (*.ssp)|*.ssp" })
			{
				if (dialog.ShowDialog(ServiceManager.MainWindow) != DialogResult.OK)
				{
					return;
				}
				TraceLaunchArgs model = TraceDocument.OpenProject(dialog.FileName);
				new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId), null, model).ShowWizard(ServiceManager.MainWindow);
			}
		}
	}

	/// <summary>
	/// The SQL ("Code") document: SQL text with its connection and database; in profiling mode it has a
	/// "Profiler" view.
	/// </summary>
	internal class SqlDocument : DocumentBase, ISqlDocument, IConnectable, IQueryProfilable
	{
		public SqlDocument(string moniker)
			: base(moniker, "Code", Guid.Empty)
		{
		}

		public IDataConnectionSupport ConnectionSupport { get; set; }

		public string DatabaseName { get; set; }

		public bool IsProfilingModeActive
		{
			get { return Views["Profiler"] != null; }
			set
			{
				if (value && !IsProfilingModeActive)
				{
					Views.Add("Profiler");
				}
				else if (!value)
				{
					Views.Remove("Profiler");
				}
			}
		}
	}

	/// <summary>
	/// The control of the SQL search tool window: a search box.
	/// </summary>
	internal class SqlSearchToolWindowControl : UserControl, ISearchToolWindow
	{
		private readonly TextBox searchText = new TextBox { Dock = DockStyle.Top };

		public SqlSearchToolWindowControl()
		{
			Controls.Add(searchText);
		}

		/// <summary>
		/// The mode of the search started last; null before the first search.
		/// </summary>
		public ObjectSearchMode? SearchMode { get; private set; }

		public void InitializeSearch(ObjectSearchMode mode)
		{
			SearchMode = mode;
			searchText.SelectAll();
			searchText.Focus();
		}
	}
}
