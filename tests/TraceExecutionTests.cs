/*
 * Runs the trace wizard's steps (loading the session's filters, opening and listening on a trace
 * document) against the server at data source TraceTests. BuildSession reads Extended Events
 * metadata and picks the two batch events, a master-database filter on the completed one, and the
 * client_app_name action. Execute fills the wizard data with three columns and the stop and file
 * settings, loads the filters into the session, then opens the session on a new or a given
 * TraceDocument and starts listening. The tests then run batches over separate SqlConnections and
 * call ReadNewEvents to pull captured events into the grid. They check its rows, the session's
 * catalog rows on the server, and the trace commands' state.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.SytaTor.SqlServer.Trace;
using Devart.Data.SqlServer;
using Devart.Shell;
using Devart.SytaTor;
using Devart.SytaTor.Common.SqlServer;
using Devart.SytaTor.SqlServer;
using Devart.SytaTor.SqlServer.Trace.Filter;
using FileLogging;
using SqlServerXEvents;
using TraceProfiler.Wizard;
using Xunit;

namespace SytaTor.Tests
{
	/// <summary>
	/// The steps the wizard's execute runs (the session, the trace document), driven directly: execute itself is
	/// behind the licence check.
	/// </summary>
	public class TraceExecutionTests
	{
		/// <summary>
		/// The application name here is TraceTests. The batches to capture run under other names,
		/// such as OtherApp.
		/// </summary>
		private const string ConnectionString = "Data Source=TraceTests;Initial Catalog=master;Application Name=TraceTests";

		private static IDataConnection Connect()
		{
			return SytaTorUtils.CreateConnection(Constants.SqlProviderId, Guid.NewGuid(), "TraceTests", null, ConnectionString, null,
				ConnectionCreationOptions.SuppressConnectionEvents, true);
		}

		private static object Scalar(SqlConnection connection, string text, string name)
		{
			using (SqlCommand command = new SqlCommand(text, connection))
			{
				command.Parameters.Add("@name", name);
				return command.ExecuteScalar();
			}
		}

		/// <summary>
		/// The order matters: the columns and settings go into wizard.Data before LoadEventFilters
		/// and TraceDocument.New read it, and OpenSession comes before ListenEvents. StopTraceAt is
		/// always a minute in the past but only takes effect when stopInPast enables it. A document
		/// passed in is reused for the new session instead of a new one being made.
		/// </summary>
		private static TraceDocument Execute(TraceLoadResult session, bool stopInPast, string traceFile = null, TraceDocument document = null)
		{
			IDataConnection connection = Connect();
			TraceProfilerWizard wizard = new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId), connection, null);
			foreach (string column in new[] { "name", "batch_text", "client_app_name" })
			{
				wizard.Data.GetColumnSelection().GetColumns().Add(new ColumnInfo(column, wizard.Data.GetItemFactory()));
			}
			wizard.Data.GetTraceSettings().StopTraceEnabled = stopInPast;
			wizard.Data.GetTraceSettings().StopTraceAt = DateTime.Now.AddMinutes(-1);
			wizard.Data.GetTraceSettings().UseTraceFile = traceFile != null;
			wizard.Data.GetTraceSettings().TraceFileName = traceFile;
			session.LoadEventFilters(connection.ConnectionSupport.ConnectionString, wizard.Data.CreateFileSettings());
			document = document ?? TraceDocument.New(wizard.Data);
			document.OpenSession(session, wizard.Data);
			document.ListenEvents();
			return document;
		}

		private static TraceLoadResult BuildSession()
		{
			XEventsMetadataReader reader = new XEventsMetadataReader(Connect().ConnectionSupport);
			// GroupBy keeps one event per name, because the server can list a name more than once.
			EventDefinition[] events = reader.GetEvents().Where(e => e.GetPackage().Name == "sqlserver" &&
				(e.Name == "sql_batch_starting" || e.Name == "sql_batch_completed")).GroupBy(e => e.Name).Select(g => g.First()).ToArray();
			// Only sql_batch_completed gets the database_name = master filter.
			events.First(e => e.Name == "sql_batch_completed").SetFilter(new PredicateExpression().AddPredicate(
				reader.GetPredicateSources().First(p => p.Name == "database_name"), reader.GetPredicateComparers().First(c => c.Name == "="), "master"));
			return new TraceLoadResult(events, reader.GetActions().Where(a => a.Name == "client_app_name"));
		}

		[Fact]
		public void ExecutedSessionRecordsABatchOfAnotherConnectionAsAGridRow()
		{
			TraceLoadResult session = BuildSession();
			TraceDocument document = Execute(session, false);

			using (SqlConnection other = new SqlConnection("Data Source=TraceTests;Application Name=OtherApp"))
			{
				other.Open();
				using (SqlCommand command = new SqlCommand("SELECT 42", other))
				{
					command.ExecuteScalar();
				}
				// Reads the session's actions back from the server catalog to confirm
				// client_app_name was added.
				Assert.Equal("client_app_name", Convert.ToString(Scalar(other, "SELECT a.name FROM sys.server_event_session_actions a JOIN sys.server_event_sessions s ON s.event_session_id = a.event_session_id WHERE s.name = @name", session.SessionName)));
				// The stored predicate carries the wizard's master filter plus a condition leaving
				// out the profiler's own application name. The OtherApp batch therefore passes and
				// the profiler's traffic does not.
				Assert.Contains("(sqlserver.database_name = N'master') AND [CE79811F-1A80-40E1-8F5D-7445A3F375E7].sqlserver.client_app_name <> N'Devart sytaTor SQL Server Profiler'",
					Convert.ToString(Scalar(other, "SELECT e.predicate FROM sys.server_event_session_events e JOIN sys.server_event_sessions s ON s.event_session_id = e.event_session_id WHERE s.name = @name AND e.name = 'sql_batch_completed'", session.SessionName)));
			}
			// The profiler's own connections (the session's, the trace document's) carry the name the session leaves out.
			Assert.Equal("Devart sytaTor SQL Server Profiler", new DbConnectionStringBuilder { ConnectionString = session.GetConnection().ConnectionString }["Application Name"]);
			// Auto scroll (the toolbar's AutoScrollWindow) keeps the newest row in view as events arrive.
			CommandService commands = (CommandService)ServiceManager.Commands;
			// Registers the trace commands on the shared service before AutoScrollWindow is
			// invoked. Each invoke toggles AutoScroll.
			TraceCommands.Register(commands);
			commands.InvokeCommand("AutoScrollWindow", "ServerEventProfiler", document);
			Assert.True(document.AutoScroll);
			document.ReadNewEvents();

			DataGridViewRow[] rows = document.Grid.GridControl.Rows.Cast<DataGridViewRow>().ToArray();
			Assert.Contains(rows, r => (string)r.Cells["name"].Value == "sql_batch_completed" && (string)r.Cells["batch_text"].Value == "SELECT 42" &&
				(string)r.Cells["client_app_name"].Value == "OtherApp");
			// More than one row is needed for the scroll check to mean anything. A first displayed
			// index of rows.Length - 1 means the newest row is at the top of the view.
			Assert.True(rows.Length > 1);
			Assert.Equal(rows.Length - 1, document.Grid.GridControl.FirstDisplayedScrollingRowIndex);
			commands.InvokeCommand("AutoScrollWindow", "ServerEventProfiler", document);
			Assert.False(document.AutoScroll);
			document.StopTrace();
			Assert.False(document.IsRunning);
			// After stopping, ClearTrace empties the grid down to zero rows.
			document.ClearTrace();
			Assert.Equal(0, document.Grid.GridControl.RowCount);
		}

		[Fact]
		public void StopTimeInThePastStopsTheTraceAndDisablesStop()
		{
			// This test reads ServiceManager.Commands without Load, so it clears the shared
			// manager itself first.
			ServiceManager.Reset();
			TraceDocument document = Execute(BuildSession(), true);
			CommandService commands = (CommandService)ServiceManager.Commands;
			TraceCommands.Register(commands);

			// Both commands are recomputed for this document. Because the stop time has passed,
			// the trace is not running, Stop is off and Start is on.
			commands.UpdateCommand(commands.FindCommand("StopTrace", "ServerEventProfiler"), document);
			commands.UpdateCommand(commands.FindCommand("StartTrace", "ServerEventProfiler"), document);

			Assert.False(document.IsRunning);
			Assert.False(commands.FindCommand("StopTrace", "ServerEventProfiler").Enabled);
			Assert.True(commands.FindCommand("StartTrace", "ServerEventProfiler").Enabled);
		}

		[Fact]
		public void NewPropertiesOfARunningTraceStopItsSessionAndRunTheNewOne()
		{
			TraceLoadResult first = BuildSession(), second = BuildSession();
			// The first session runs on a new document, then the second reopens that same
			// document. Afterwards only the second session is listed among the server's running
			// sessions.
			TraceDocument document = Execute(second, false, null, Execute(first, false));
			using (SqlConnection other = new SqlConnection(ConnectionString))
			{
				other.Open();
				Assert.Null(Scalar(other, "SELECT name FROM sys.dm_xe_sessions WHERE name = @name", first.SessionName));
				Assert.Equal(second.SessionName, Scalar(other, "SELECT name FROM sys.dm_xe_sessions WHERE name = @name", second.SessionName));
			}
			Assert.True(document.IsRunning);
		}

		[Fact]
		public void WithTheTraceFileOnTheEventsAreReadFromFilesInTheChosenFolder()
		{
			// A fresh folder under a Guid name, so the single Trace*.xel match can only be this
			// run's file.
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			TraceDocument document = Execute(BuildSession(), false, Path.Combine(folder, "Trace.pdtf"));
			using (SqlConnection other = new SqlConnection(ConnectionString))
			{
				other.Open();
				new SqlCommand("SELECT 43", other).ExecuteScalar();
			}
			document.ReadNewEvents();

			Assert.Contains(document.Grid.GridControl.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["batch_text"].Value == "SELECT 43");
			// The name given ends in .pdtf, yet the server's file is found as Trace*.xel. Single
			// requires exactly one such file.
			Assert.Contains("SELECT 43", File.ReadAllText(Directory.GetFiles(folder, "Trace*.xel").Single()));
		}
	}
}
