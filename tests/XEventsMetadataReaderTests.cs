/*
 * Checks XEventsMetadataReader and its companions against the server at data source XEventsTests:
 * events, actions, event columns, comparators, predicate sources, file targets, the error log
 * folder, EventFileQuery, and the shipped profiler templates. Readers go through the project's
 * connection (Connect, then its ConnectionSupport), while setup and raw checks use plain
 * SqlConnection through OpenSqlConnection and Execute. Catalog rows the tests insert go to a
 * separate data source, PrivatePackageTests, and a reader made for that data source is checked.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Devart.SytaTor.SqlServer.Trace;
using Devart.Data.SqlServer;
using Devart.Shell.Common.Utils;
using Devart.SytaTor;
using Devart.SytaTor.Common.SqlServer;
using Devart.SytaTor.SqlServer.Trace.ExtendedEvents;
using Devart.SytaTor.SqlServer.Trace.Template;
using SqlServerXEvents;
using Xunit;

namespace SytaTor.Tests
{
	/// <summary>
	/// The Extended Events readers over the project's own connection, on the SQL Server stand-in.
	/// </summary>
	public class XEventsMetadataReaderTests
	{
		private const string ConnectionString = "Data Source=XEventsTests;Initial Catalog=master;Application Name=XEventsTests";

		/// <summary>
		/// Events are suppressed and each call gets a new Guid, so every reader has its own
		/// connection.
		/// </summary>
		private static IDataConnection Connect(string connectionString = ConnectionString)
		{
			return SytaTorUtils.CreateConnection(Constants.SqlProviderId, Guid.NewGuid(), "XEventsTests", null, connectionString, null,
				ConnectionCreationOptions.SuppressConnectionEvents, true);
		}

		private static XEventsMetadataReader CreateReader(string connectionString = ConnectionString)
		{
			return new XEventsMetadataReader(Connect(connectionString).ConnectionSupport);
		}

		private static SqlConnection OpenSqlConnection(string connectionString = ConnectionString)
		{
			SqlConnection connection = new SqlConnection(connectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Runs a statement with no result set through a fresh command that is disposed right away.
		/// </summary>
		private static void Execute(SqlConnection connection, string commandText)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = commandText;
				command.ExecuteNonQuery();
			}
		}

		[Fact]
		public void GetEventsLeavesOutThePrivatePackageAndMarksSameNamedEvents()
		{
			var events = CreateReader().GetEvents().ToList();

			Assert.Contains(events, e => e.Name == "sql_batch_completed" && e.GetPackage().Name == "sqlserver");
			Assert.Contains(events, e => e.Name == "wait_info" && e.GetPackage().Name == "sqlos");
			Assert.DoesNotContain(events, e => e.Name == "audit_event" || e.GetPackage().Name == "SecAudit");
			// error_reported is in both sqlserver packages: once each, with its own package's columns.
			var errors = events.Where(e => e.Name == "error_reported").ToList();
			// error_reported comes back twice, from two different module ids. Only those two carry
			// ShowPackName, the flag that tells same-named events apart.
			Assert.Equal(2, errors.Count);
			Assert.Equal(2, errors.Select(e => e.GetPackage().ModuleId).Distinct().Count());
			Assert.All(errors, e => Assert.True(e.ShowPackName));
			Assert.All(events.Where(e => e.Name != "error_reported"), e => Assert.False(e.ShowPackName));

			// An event that is not private itself is left out with its private package.
			const string privatePackage = "Data Source=PrivatePackageTests";
			using (SqlConnection connection = OpenSqlConnection(privatePackage))
			{
				// Adds audit_login as an event of the SecAudit package, plus a CHANNEL column row
				// for it. The assert shows the package alone is enough to exclude the event.
				Execute(connection, "INSERT INTO sys.dm_xe_objects (name, object_type, package_guid) SELECT 'audit_login', 'event', guid FROM sys.dm_xe_packages WHERE name = 'SecAudit'");
				Execute(connection, @"INSERT INTO sys.dm_xe_object_columns (name, object_name, object_package_guid, type_name, type_package_guid, column_type, column_value)
SELECT 'CHANNEL', 'audit_login', p.guid, 'etw_channel', t.guid, 'readonly', '1' FROM sys.dm_xe_packages p, sys.dm_xe_packages t WHERE p.name = 'SecAudit' AND t.name = 'package0'");
			}
			Assert.DoesNotContain(CreateReader(privatePackage).GetEvents(), e => e.Name == "audit_login");
		}

		[Fact]
		public void GetActionsReadsTheActionsWithTheirPackage()
		{
			var actions = CreateReader().GetActions().ToList();

			// Both sides are sorted ordinally, so only the set of names is under test, not the
			// reader's order.
			Assert.Equal(new[] { "client_app_name", "client_hostname", "database_name", "session_id", "sql_text", "username" },
				actions.Select(a => a.Name).OrderBy(n => n, StringComparer.Ordinal));
			Assert.All(actions, a => Assert.Equal("sqlserver", a.GetPackageName()));
		}

		[Fact]
		public void LoadColumnsReadsTheColumnsOfOneEvent()
		{
			XEventsMetadataReader reader = CreateReader();
			var batchCompleted = reader.GetEvents().Single(e => e.Name == "sql_batch_completed");

			// LoadColumns fills the Columns of the event passed in. It yields exactly 10 names,
			// including CHANNEL but not statement.
			reader.LoadColumns(batchCompleted);

			var names = batchCompleted.Columns.Select(c => c.Name).ToList();
			Assert.Contains("duration", names);
			Assert.Contains("batch_text", names);
			Assert.Contains("CHANNEL", names);
			Assert.DoesNotContain("statement", names);
			Assert.Equal(10, names.Count);
		}

		[Fact]
		public void ComparatorsStartWithTheBuiltInOperators()
		{
			var comparators = CreateReader().GetPredicateComparers().ToList();

			// The seven built-in operators come first, in this order and with no package, followed
			// by 22 more from the server's packages: 29 in all.
			Assert.Equal(new[] { "=", "<>", "!=", ">", ">=", "<", "<=" }, comparators.Take(7).Select(c => c.Name));
			Assert.All(comparators.Take(7), c => Assert.Null(c.PackageName));
			Assert.Equal(22, comparators.Skip(7).Count());
			Assert.Contains(comparators, c => c.Name == "like_i_sql_unicode_string" && c.PackageName == "sqlserver");
			Assert.Contains(comparators, c => c.Name == "greater_than_equal_uint64" && c.PackageName == "package0" && c.Type.Name == "uint64");
		}

		[Fact]
		public void PredicateSourcesAreReadWithTheirTypes()
		{
			var sources = CreateReader().GetPredicateSources().ToList();

			Assert.Equal(new[] { "client_app_name", "client_hostname", "counter", "cpu_id", "database_name", "session_id", "username" },
				sources.Select(s => s.Name).OrderBy(n => n, StringComparer.Ordinal));
			PredicateSource database = sources.Single(s => s.Name == "database_name");
			Assert.Equal("sqlserver", database.PackageName);
			// Each source's type maps to a CLR type: database_name to string and counter to ulong.
			// A float64 type built directly maps to double.
			Assert.Equal(typeof(string), database.Type.GetClrType());
			Assert.Equal(typeof(ulong), sources.Single(s => s.Name == "counter").Type.GetClrType());
			Assert.Equal(typeof(double), new EventTypeInfo(new XmlType { Name = "float64", PackageName = "package0" }).GetClrType());
		}

		[Fact]
		public void GetTargetsReturnsOneFileTarget()
		{
			using (SqlConnection connection = OpenSqlConnection())
			{
				// Single requires the server to report exactly one file target, named either
				// event_file or asynchronous_file_target.
				XTarget target = XEventsMetadataReader.GetTargets(connection).Single();

				Assert.Contains(target.Name, new[] { "event_file", "asynchronous_file_target" });
				Assert.Equal("package0", target.PackageName);
			}
		}

		[Fact]
		public void GetErrorLogPathGivesTheLogFolder()
		{
			// The expected data folder comes from SYTATOR_SQLSERVER_DATA, or a folder under the
			// temp path when that variable is unset. The log folder is its Log subfolder.
			string data = Environment.GetEnvironmentVariable("SYTATOR_SQLSERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "sytator-sqlserver");
			using (SqlConnection connection = OpenSqlConnection())
			{
				Assert.Equal(Path.Combine(data, "Log"), XEventsMetadataReader.GetErrorLogPath(connection));
			}
		}

		[Fact]
		public void EventFileQueryReadsTheFileAndTheWriteCountOfAStartedSession()
		{
			// A Guid in the session name keeps it and its folder unique on the server and on disk.
			string name = "XEventsTests_" + Guid.NewGuid().ToString("N");
			string folder = Path.Combine(Path.GetTempPath(), name);
			Directory.CreateDirectory(folder);
			using (SqlConnection connection = OpenSqlConnection())
			{
				Execute(connection, string.Format("CREATE EVENT SESSION [{0}] ON SERVER ADD EVENT sqlserver.sql_batch_starting, ADD EVENT sqlserver.sql_batch_completed " +
					"ADD TARGET package0.event_file (SET filename = N'{1}')", name, Path.Combine(folder, "trace.xel")));
				Execute(connection, string.Format("ALTER EVENT SESSION [{0}] ON SERVER STATE = START", name));
				try
				{
					string address = null;
					using (SqlCommand command = connection.CreateCommand())
					{
						command.CommandText = "SELECT address FROM sys.dm_xe_sessions WHERE name = @name";
						command.Parameters.Add("@name", name);
						// Turns the binary address into the "0x" hex form with the dashes removed.
						// For example, bytes 1A 2B become "1A-2B" and then "0x1A2B".
						address = "0x" + BitConverter.ToString((byte[])command.ExecuteScalar()).Replace("-", string.Empty);
					}
					EventFileQuery query = new EventFileQuery(connection, XEventsMetadataReader.GetTargets(connection).Single(), address);
					string fileName;
					// Before the first Read, both the write count and the file name throw
					// InvalidOperationException.
					Assert.Throws<InvalidOperationException>(() => query.GetWriteCount());
					Assert.Throws<InvalidOperationException>(() => query.GetFileName(out fileName));

					Assert.True(query.Read());
					Assert.Equal(0L, query.GetWriteCount());
					// One batch on the session's server fires the starting and completed events,
					// taking the count from 0 to 2.
					Execute(connection, "SELECT 1");
					Assert.True(query.Read());

					Assert.Equal(2L, query.GetWriteCount());
					Assert.True(query.GetFileName(out fileName));
					Assert.Equal(folder, Path.GetDirectoryName(fileName));
					// The server names the file after the given stem: trace_0_ followed by more
					// text, ending in .xel.
					Assert.StartsWith("trace_0_", Path.GetFileName(fileName));
					Assert.EndsWith(".xel", fileName);
					Assert.True(File.Exists(fileName));
				}
				finally
				{
					// Runs even when an assert fails, dropping the session and then its folder.
					Execute(connection, string.Format("DROP EVENT SESSION [{0}] ON SERVER", name));
					Directory.Delete(folder, true);
				}
			}
		}

		[Fact]
		public void EveryShippedTemplateLoadsAndEachServerBandHasOne()
		{
			// The folder the trace wizard reads templates from (TraceSession.UpdateTraceTemplates).
			string folder = RegUtils.GetDirectoryFromRegistry(string.Empty, "TraceTemplates", false);
			var templates = Directory.GetFiles(folder, "*.xml").Select(file =>
			{
				using (Stream stream = File.OpenRead(file))
				{
					return ProfilerTemplate.Load(stream);
				}
			}).ToList();

			Assert.All(templates, t =>
			{
				Assert.False(string.IsNullOrEmpty(t.Name));
				Assert.NotEmpty(t.Session.Events);
				Assert.NotEmpty(t.Session.Actions);
				Assert.NotEmpty(t.Columns);
				Assert.Contains(t.Session.Events, e => e.Predicates.OfType<XmlPredicate>().Any());
			});
			// Exactly one template has ServerVersion 1. Each band must have at least one: for
			// 11000000 that means 11000000 <= version < 12000000.
			Assert.Single(templates, t => t.ServerVersion == 1);
			foreach (int band in new[] { 10000000, 11000000, 12000000, 13000000 })
			{
				Assert.Contains(templates, t => band <= t.ServerVersion && t.ServerVersion < band + 1000000);
			}
			// The events and actions they name are the server's, so LoadFromTemplate finds them.
			XEventsMetadataReader reader = CreateReader();
			var events = reader.GetEvents().ToList();
			var actions = reader.GetActions().ToList();
			// Every event a template names must match a server event by name and package id, with
			// the module id compared case-insensitively. Actions are matched the same way by
			// package name and module id.
			Assert.All(templates.SelectMany(t => t.Session.Events), e => Assert.Contains(events, x => x.Name == e.Name &&
				x.GetPackage().Id == e.Package.Id && string.Equals(x.GetPackage().ModuleId, e.Package.ModuleId, StringComparison.OrdinalIgnoreCase)));
			Assert.All(templates.SelectMany(t => t.Session.Actions), a => Assert.Contains(actions, x => x.Name == a.Name &&
				x.GetPackageName() == a.PackageName && string.Equals(x.GetModuleId(), a.ModuleId, StringComparison.OrdinalIgnoreCase)));
		}
	}
}
