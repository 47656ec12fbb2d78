using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Ahkm;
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

		private static TraceDocument Execute(TraceLoadResult session, bool stopInPast)
		{
			IDataConnection connection = Connect();
			TraceProfilerWizard wizard = new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId), connection, null);
			foreach (string column in new[] { "name", "batch_text", "client_app_name" })
			{
				wizard.Data.GetColumnSelection().GetColumns().Add(new ColumnInfo(column, wizard.Data.GetItemFactory()));
			}
			wizard.Data.GetTraceSettings().StopTraceEnabled = stopInPast;
			wizard.Data.GetTraceSettings().StopTraceAt = DateTime.Now.AddMinutes(-1);
			session.LoadEventFilters(connection.ConnectionSupport.ConnectionString, wizard.Data.CreateFileSettings());
			TraceDocument document = TraceDocument.New(wizard.Data);
			document.OpenSession(session, wizard.Data);
			document.ListenEvents();
			return document;
		}

		private static TraceLoadResult BuildSession()
		{
			XEventsMetadataReader reader = new XEventsMetadataReader(Connect().ConnectionSupport);
			EventDefinition[] events = reader.GetEvents().Where(e => e.GetPackage().Name == "sqlserver" &&
				(e.Name == "sql_batch_starting" || e.Name == "sql_batch_completed")).GroupBy(e => e.Name).Select(g => g.First()).ToArray();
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
				Assert.Equal("client_app_name", Convert.ToString(Scalar(other, "SELECT a.name FROM sys.server_event_session_actions a JOIN sys.server_event_sessions s ON s.event_session_id = a.event_session_id WHERE s.name = @name", session.SessionName)));
				Assert.Contains("(sqlserver.database_name = N'master') AND sqlserver.client_app_name <> N'" + TraceLoadResult.ClientAppName + "'",
					Convert.ToString(Scalar(other, "SELECT e.predicate FROM sys.server_event_session_events e JOIN sys.server_event_sessions s ON s.event_session_id = e.event_session_id WHERE s.name = @name AND e.name = 'sql_batch_completed'", session.SessionName)));
			}
			// Auto scroll (the toolbar's AutoScrollWindow) keeps the newest row in view as events arrive.
			CommandService commands = (CommandService)ServiceManager.Commands;
			TraceCommands.Register(commands);
			commands.InvokeCommand("AutoScrollWindow", "ServerEventProfiler", document);
			Assert.True(document.AutoScroll);
			document.ReadNewEvents();

			DataGridViewRow[] rows = document.Grid.GridControl.Rows.Cast<DataGridViewRow>().ToArray();
			Assert.Contains(rows, r => (string)r.Cells["name"].Value == "sql_batch_completed" && (string)r.Cells["batch_text"].Value == "SELECT 42" &&
				(string)r.Cells["client_app_name"].Value == "OtherApp");
			Assert.True(rows.Length > 1);
			Assert.Equal(rows.Length - 1, document.Grid.GridControl.FirstDisplayedScrollingRowIndex);
			commands.InvokeCommand("AutoScrollWindow", "ServerEventProfiler", document);
			Assert.False(document.AutoScroll);
			document.StopTrace();
			Assert.False(document.IsRunning);
			document.ClearTrace();
			Assert.Equal(0, document.Grid.GridControl.RowCount);
		}

		[Fact]
		public void StopTimeInThePastStopsTheTraceAndDisablesStop()
		{
			ServiceManager.Reset();
			TraceDocument document = Execute(BuildSession(), true);
			CommandService commands = (CommandService)ServiceManager.Commands;
			TraceCommands.Register(commands);

			commands.UpdateCommand(commands.FindCommand("StopTrace", "ServerEventProfiler"), document);
			commands.UpdateCommand(commands.FindCommand("StartTrace", "ServerEventProfiler"), document);

			Assert.False(document.IsRunning);
			Assert.False(commands.FindCommand("StopTrace", "ServerEventProfiler").Enabled);
			Assert.True(commands.FindCommand("StartTrace", "ServerEventProfiler").Enabled);
		}
	}
}
