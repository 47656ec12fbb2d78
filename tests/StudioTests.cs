/*
 * Runs the studio's commands, menus, documents, windows, options and product info through the
 * static ServiceManager, reloading the product for each scenario. Load clears the shared manager,
 * adds the named features to its available set, then registers product info and loads the product,
 * so the features must be in place before the load reads them. Invoke, Items, Connect and NewSql
 * are short paths into the command, command bar, connection and document services. Every test
 * depends on that reset and on tests running one at a time, because all of them share the one
 * static manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Devart.Data.SqlServer;
using Devart.Shell;
using Devart.Shell.Config;
using Devart.SytaTor;
using Devart.SytaTor.Common.SqlServer;
using Devart.SytaTor.Controls;
using Devart.SytaTor.Data;
using Devart.SytaTor.SqlSearch.Interfaces;
using Devart.SytaTor.Studio;
using Xunit;

// The shell stand-in is one static service manager: the tests that use it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SytaTor.Tests
{
	/// <summary>The studio's jobs, with the product loaded through its start class as the start example loads it.</summary>
	public class StudioTests
	{
		/// <summary>
		/// The reset must come first. Without it, commands, bars and documents from an earlier load
		/// stay registered, and the second half of MenusAndToolbarsFollowTheFeatures would still
		/// find the feature-gated items. Features are added before RegisterProductInfo and Load
		/// because the asserts show that what gets registered follows them.
		/// </summary>
		private static void Load(params string[] features)
		{
			ServiceManager.Reset();
			foreach (string feature in features)
			{
				ServiceManager.Features.Available.Add(feature);
			}
			SytaTorProduct.RegisterProductInfo();
			SytaTorProduct.Load();
		}

		/// <summary>
		/// Looks the command up by name and category ("Standard" unless given) and invokes it with
		/// a null argument, handing back the status it reports.
		/// </summary>
		private static CommandStatus Invoke(string name, string category = "Standard")
		{
			return ServiceManager.Commands.InvokeCommand(ServiceManager.Commands.FindCommand(name, category), null);
		}

		/// <summary>
		/// Reduces a bar's items to their command names in bar order, so the menu asserts test
		/// placement by name only.
		/// </summary>
		private static List<string> Items(string barName)
		{
			return ServiceManager.CommandBars.GetItems(barName).Select(i => i.CommandName).ToList();
		}

		/// <summary>
		/// Each call makes a new connection with its own Guid from the data source and database
		/// ("master" unless given). The connection string is built by concatenation: "X" and
		/// "sales" give "Data Source=X;Initial Catalog=sales".
		/// </summary>
		private static IDataConnection Connect(string dataSource, string database = "master")
		{
			return SytaTorUtils.CreateConnection(Constants.SqlProviderId, Guid.NewGuid(), dataSource, null,
				"Data Source=" + dataSource + ";Initial Catalog=" + database, null, ConnectionCreationOptions.None, true);
		}

		/// <summary>
		/// The cast throws if the command left anything but a SqlDocument active.
		/// </summary>
		private static SqlDocument NewSql()
		{
			Invoke("NewSql");
			return (SqlDocument)ServiceManager.Documents.ActiveDocument;
		}

		[Fact]
		public void MenusAndToolbarsFollowTheFeatures()
		{
			// QueryBuilder and EventsProfiler add the query and profiler entries. The Profiler bar
			// is checked as well as the ProfileServerEvents command's status.
			Load("QueryBuilder", "EventsProfiler");
			Assert.Contains("NewQuery", Items("ToolbarStandard"));
			Assert.Contains("NewQueryTool", Items("CRFileNew"));
			Assert.Contains("ProfileServerEventsMenu", Items("CRToolsMenu"));
			Assert.NotNull(ServiceManager.CommandBars.FindBar("Profiler"));
			Assert.Equal(CommandStatus.SupportedAndEnabled, ((CommandService)ServiceManager.Commands).UpdateCommand(ServiceManager.Commands.FindCommand("ProfileServerEvents", "ServerEventProfiler"), null));

			// With no features, the same bars keep only the SQL entries, and the gated bars and
			// commands are gone entirely. This holds only because Load resets the manager first.
			Load();
			Assert.Contains("NewSql", Items("ToolbarStandard"));
			Assert.Contains("NewSqlTool", Items("CRFileNew"));
			Assert.DoesNotContain("NewQuery", Items("ToolbarStandard"));
			Assert.DoesNotContain("NewQueryTool", Items("CRFileNew"));
			Assert.DoesNotContain("ProfileServerEventsMenu", Items("CRToolsMenu"));
			Assert.Null(ServiceManager.CommandBars.FindBar("Profiler"));
			Assert.Null(ServiceManager.Commands.FindCommand("NewQuery", "Standard"));
			Assert.Null(ServiceManager.CommandBars.FindBar("TasksMenu"));

			// The scripts folder entry alone still gets the Tasks menu it is placed in.
			Load("ComparerScriptsFolder");
			Assert.NotNull(ServiceManager.CommandBars.FindBar("TasksMenu"));
			Assert.Contains("CreateScriptsFolderOrSnapshotMenu", Items("TasksMenu"));
		}

		[Fact]
		public void NewSqlTakesConnectionAndDatabaseFromTheActiveSqlDocumentOnly()
		{
			Load();
			SqlDocument first = NewSql();
			// Monikers count up within one load, so a fresh Load makes the first document SQL1.sql
			// and the next SQL2.sql.
			Assert.Equal("SQL1.sql", first.Moniker);
			Assert.Null(first.ConnectionSupport);
			// The connection and database set here are what the next NewSql copies, because first
			// is the active document at that moment.
			first.ConnectionSupport = Connect("StudioTests").ConnectionSupport;
			first.DatabaseName = "sales";

			SqlDocument second = NewSql();
			Assert.Equal("SQL2.sql", second.Moniker);
			Assert.Same(first.ConnectionSupport, second.ConnectionSupport);
			Assert.Equal("sales", second.DatabaseName);
			Assert.Same(second.Window, ServiceManager.Windows.ActiveWindow);

			// With the search tool window active rather than a SQL document, the new document gets
			// neither a connection nor a database. This shows the copy comes only from an active
			// SqlDocument.
			ServiceManager.Windows.FindToolWindow(ToolWindows.SqlSearch).Activate();
			SqlDocument third = NewSql();
			Assert.Null(third.ConnectionSupport);
			Assert.Null(third.DatabaseName);
		}

		[Fact]
		public void ToolCommandsForwardToTheirCommandsOrAreUnsupported()
		{
			Load("QueryBuilder", "DataComparer", "DataComparerUI");
			Assert.Equal(CommandStatus.SupportedAndEnabled, Invoke("NewSqlTool"));
			Assert.IsType<SqlDocument>(ServiceManager.Documents.ActiveDocument);
			// NewQueryTool forwards to NewQuery, which opens a query designer document.
			Assert.Equal(CommandStatus.SupportedAndEnabled, Invoke("NewQueryTool"));
			DocumentBase query = (DocumentBase)ServiceManager.Documents.ActiveDocument;
			Assert.Equal("Query1.sql", query.Moniker);
			// The query document has only the Design view, and it is current.
			Assert.Equal(new[] { "Design" }, query.Views);
			Assert.Equal("Design", query.CurrentView);
			Assert.False(query is ISqlDocument);
			Assert.NotNull(query.Window);
			// DataComparisonTool forwards to DataComparisonMenu, which no module of this code registers.
			Assert.Equal(CommandStatus.Unsupported, Invoke("DataComparisonTool"));
			// Two documents: the SQL one and the query one. The unsupported forward opened
			// nothing.
			Assert.Equal(2, ServiceManager.Documents.Count());
		}

		[Fact]
		public void NewQueryProfilerToolOpensASqlDocumentInProfilingMode()
		{
			Load("QueryProfiler");
			Invoke("NewQueryProfilerTool");
			SqlDocument document = (SqlDocument)ServiceManager.Documents.ActiveDocument;
			Assert.True(document.IsProfilingModeActive);
			Assert.Equal("Profiler", document.CurrentView);
			Assert.NotNull(document.Window);
			// A plain SqlDocument has no Profiler view, so only the profiler tool path adds it.
			Assert.Null(NewSql().Views["Profiler"]);
		}

		[Fact]
		public void FindDataActivatesTheSearchWindowAndStartsASearch()
		{
			Load("Search");
			Invoke("FindData");
			IToolWindow window = ServiceManager.Windows.FindToolWindow(ToolWindows.SqlSearch);
			Assert.Same(window, ServiceManager.Windows.ActiveWindow);
			// FindData leaves the hosted search control in the default search mode.
			Assert.Equal(ObjectSearchMode.Default, ((SqlSearchToolWindowControl)window.HostedControl).SearchMode);
		}

		[Fact]
		public void CloseAllUnmodifiedSkipsModifiedAndExcludedDocuments()
		{
			Load();
			Guid other = Guid.NewGuid();
			IDocument unmodified = ServiceManager.Documents.CreateDocument("a.txt", "Code", other);
			DocumentBase modified = (DocumentBase)ServiceManager.Documents.CreateDocument("b.txt", "Code", other);
			modified.Modified = true;
			IDocument sql = NewSql();
			// These two documents are created with fixed type Guids. The final assert requires
			// both to stay open even though neither is modified.
			IDocument monitor = ServiceManager.Documents.CreateDocument("monitor", null, new Guid("5E3A1C9B-7D2F-4B8A-A6C1-E4F09B2D7C35"));
			IDocument excluded = ServiceManager.Documents.CreateDocument("c", null, new Guid("A2B2BBDC-EA75-4843-B862-C0BF1EB855AB"));

			Invoke("CloseAllUnmodified");
			// The remaining documents are compared in creation order. Only a.txt, which is
			// unmodified and has an ordinary type Guid, is closed. The new SQL document also stays
			// open, although nothing marks it modified.
			Assert.Equal(new[] { modified, sql, monitor, excluded }, ServiceManager.Documents.ToArray());
			Assert.DoesNotContain(unmodified, ServiceManager.Documents);
		}

		[Fact]
		public void DocumenterToolRunsTheDocumenterAndIsDisabledOnAzureMasterAndOnServersBeforeVersion9()
		{
			Load("Documenter");
			ICommand command = ServiceManager.Commands.FindCommand("DocumenterTool", "Standard");
			CommandService commands = (CommandService)ServiceManager.Commands;
			Assert.Equal(CommandStatus.SupportedAndEnabled, Invoke("DocumenterTool"));
			Assert.Equal("Documenter", ServiceManager.Documents.ActiveDocument.Moniker);
			SqlDocument document = NewSql();

			// UpdateCommand recomputes Enabled for the current state. With a SQL document active
			// and no connection on it, the command stays enabled.
			commands.UpdateCommand(command, null);
			Assert.True(command.Enabled);

			document.ConnectionSupport = Connect("StudioTests").ConnectionSupport;
			commands.UpdateCommand(command, null);
			Assert.True(command.Enabled);

			// An Azure SQL Database server: the stand-in keeps its SERVERPROPERTY values in a table.
			IDataConnection azure = Connect("StudioTestsAzure");
			// Locks the connection's underlying db connection to rewrite the EngineEdition value
			// the server reports, then unlocks it. The lock and unlock must pair.
			IDbConnectionExtension locked = azure.ConnectionSupport.LockIDbConnection(null);
			using (System.Data.IDbCommand update = locked.CreateCommand())
			{
				update.CommandText = "UPDATE sys.serverproperty_values SET value = 5 WHERE name = 'EngineEdition'";
				update.ExecuteNonQuery();
			}
			azure.ConnectionSupport.UnlockIDbConnection(locked);
			// Connected to master on that server, the command turns off.
			document.ConnectionSupport = azure.ConnectionSupport;
			commands.UpdateCommand(command, null);
			Assert.False(command.Enabled);
			// The same server with database "sales" is enabled again, so turning it off needs both
			// that edition and master.
			document.ConnectionSupport = Connect("StudioTestsAzure", "sales").ConnectionSupport;
			commands.UpdateCommand(command, null);
			Assert.True(command.Enabled);

			// OldServer reports version 8.00.2039, below 9. The command is then disabled but stays
			// visible.
			document.ConnectionSupport = new OldServer();
			commands.UpdateCommand(command, null);
			Assert.False(command.Enabled);
			Assert.True(command.Visible);
		}

		[Fact]
		public void DataGeneratorToolRunsTheDataGeneratorCommand()
		{
			Load("DataGenerator");
			// Single requires exactly one DataGeneratorTool item in the Tools menu. That item's
			// own category is used to find the command.
			CommandBarItem item = ServiceManager.CommandBars.GetItems("CRToolsMenu").Single(i => i.CommandName == "DataGeneratorTool");
			Assert.NotNull(ServiceManager.Commands.FindCommand(item.CommandName, item.Category));
			Assert.Equal(CommandStatus.SupportedAndEnabled, Invoke("DataGeneratorTool"));
			Assert.Equal("DataGenerator", ServiceManager.Documents.ActiveDocument.Moniker);
		}

		[Fact]
		public void UnsupportedFeatureShowsTheNotSupportedMessage()
		{
			Load();
			Invoke("UnsupportedFeature");
			// The message text comes from ErrorsRes.FeatureNotSupported and is shown with a
			// warning icon.
			Assert.Equal(ErrorsRes.FeatureNotSupported, ServiceManager.Messages.LastMessage);
			Assert.Equal(System.Windows.Forms.MessageBoxIcon.Warning, ServiceManager.Messages.LastIcon);
		}

		[Fact]
		public void ProductInfoNamesTheProductAndItsLauncher()
		{
			Load();
			IProductInfo info = ServiceManager.Shell.ProductInfo;
			Assert.Equal("sytaTor Studio for SQL Server", info.GetString(ProductInfoString.ProductName));
			Assert.Equal("sytaTor Studio", info.GetString(ProductInfoString.ProductShortName));
			// The splash and the start page read these names.
			Assert.Equal("sytaTor Studio", info.GetString(ProductInfoString.ProductTitle));
			Assert.Equal("Standard", info.GetString(ProductInfoString.Edition));
			Assert.Equal("mailto:support@fenravia.com", info.GetString(ProductInfoString.SupportEmail));
			Assert.Equal("Fenravia sytaTor Studio for SQL Server", info.GetString(ProductInfoString.ProductFullName));
			Assert.Equal("Fenravia sytaTor Studio", info.GetString(ProductInfoString.ProductMutex));
			Assert.Equal("mailto:support@fenravia.com", info.GetString(ProductInfoString.Email));
			Assert.Equal("Standard", info.GetString(ProductInfoString.LicenseEdition));
			Assert.Equal(string.Empty, info.GetString(ProductInfoString.BlogLink));
			// The launcher is expected beside the product assembly's file, so the expected path
			// follows wherever the test run loads that assembly from.
			string assembly = typeof(SytaTorProduct).Assembly.Location;
			Assert.Equal(Path.Combine(Path.GetDirectoryName(assembly), "Devart.SytaTor.com"), info.GetString(ProductInfoString.CommandLineLauncher));
			Assert.NotNull(info.Icon);
		}

		[Fact]
		public void ErrorReportsListTheOpenConnections()
		{
			Load();
			// The returned connection is dropped, yet the report still lists it with its server,
			// its database and the version the server reports.
			Connect("StudioTestsReport", "sales");
			string report = ServiceManager.ErrorReports.CreateReport(this, new InvalidOperationException("broken"));
			Assert.Contains("broken", report);
			Assert.Contains("Connections:", report);
			Assert.Contains("Server: StudioTestsReport; Database: sales; Version: 13.00.4001", report);
		}

		[Fact]
		public void OptionGroupsHaveTheProductDefaults()
		{
			Load();
			OptionGroup shell = ServiceManager.Options.GetOptionGroup("Shell");
			// GetValue returns object, so these asserts compare boxed values, and the types must
			// match: a string "True" would fail against true.
			Assert.Equal(StartupAction.ShowStartupPage, shell.GetValue("StartupAction"));
			Assert.Equal(true, shell.GetValue("DbSelectorEnabled"));
			Assert.Equal(true, shell.GetValue("CheckUpdatesOnStartup"));
			Assert.Equal(true, shell.GetValue("EnableMainFormSkin"));
			Assert.Equal(true, shell.GetValue("UseEncodingFileDialog"));
			OptionGroup restore = ServiceManager.Options.GetOptionGroup("RestoreDocuments");
			Assert.Equal("sql|xml|txt|ssp", restore.GetValue("RestorableFileTypes"));
			Assert.Equal(true, restore.GetValue("RestoreOpenDocuments"));
			Assert.Equal(false, restore.GetValue("ActivateLastActiveWindow"));
		}

		/// <summary>An open connection to a SQL Server 2000 (version 8), which the stand-in server is not.</summary>
		internal class OldServer : IDataConnection, IDataConnectionSupport
		{
			/// <summary>
			/// Read once in the constructor from the opened OldSqlConnection. ServerVersion and
			/// ServerInformation both answer from it.
			/// </summary>
			private readonly ServerInformation information;

			/// <summary>
			/// The connection is opened before ServerInformation reads it, so the information
			/// carries the overridden version.
			/// </summary>
			public OldServer()
			{
				OldSqlConnection connection = new OldSqlConnection();
				connection.Open();
				information = new ServerInformation(connection);
			}

			public event EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenAsyncCompleted;

			/// <summary>
			/// The object is its own connection support, so setting document.ConnectionSupport to
			/// it exposes its version directly.
			/// </summary>
			public IDataConnectionSupport ConnectionSupport { get { return this; } }

			public string ConnectionString { get { return null; } }

			public string DisplayConnectionString { get { return null; } }

			public string Database { get { return "sales"; } }

			public bool IsBusy { get { return false; } }

			/// <summary>
			/// Always reports open, so code that checks IsOpen goes on to read the version.
			/// </summary>
			public bool IsOpen { get { return true; } }

			public ServerInformation ServerInformation { get { return information; } }

			public string ServerVersion { get { return information.ServerVersion; } }

			public void Open()
			{
			}

			public Task OpenAsync()
			{
				throw new NotSupportedException();
			}

			public void OpenAsyncCancel()
			{
			}

			/// <summary>
			/// Throws, so any path that needs the raw db connection of this object fails.
			/// </summary>
			public IDbConnectionExtension LockIDbConnection(object owner)
			{
				throw new NotSupportedException();
			}

			public void UnlockIDbConnection(IDbConnectionExtension connection)
			{
			}
		}

		/// <summary>
		/// Connects to data source StudioTests but overrides ServerVersion, so every reader sees
		/// 8.00.2039 whatever the server answers.
		/// </summary>
		private class OldSqlConnection : SqlConnection
		{
			public OldSqlConnection()
				: base("Data Source=StudioTests")
			{
			}

			public override string ServerVersion { get { return "8.00.2039"; } }
		}
	}
}
