// Stand-in for SQL Server itself: an in-process server per Data Source that runs T-SQL on SQLite
// (Mono.Data.Sqlite), holds the Extended Events catalog and records batches for the started event sessions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace Devart.Data.SqlServer
{
	internal sealed partial class XEventsServer
	{
		/// <summary>
		/// A fixed version string, whatever the engine underneath, whereas SQL Server reports the
		/// build it runs.
		/// </summary>
		public const string Version = "13.00.4001";

		private static readonly Dictionary<string, XEventsServer> servers = new Dictionary<string, XEventsServer>(StringComparer.OrdinalIgnoreCase);

		private readonly SqliteConnection db;
		private int lastSessionId = 50;

		internal sealed class ResultSet
		{
			public static readonly ResultSet Empty = new ResultSet { Names = new string[0], Types = new Type[0] };
			public string[] Names;
			public Type[] Types;
			public readonly List<object[]> Rows = new List<object[]>();
		}

		internal sealed class BatchResult
		{
			public readonly List<ResultSet> Sets = new List<ResultSet>();
			public int RecordsAffected = -1;
		}

		/// <summary>The folder the server's files live under: the SYTATOR_SQLSERVER_DATA setting, else a temp folder.</summary>
		public static string DataFolder
		{
			get { return Environment.GetEnvironmentVariable("SYTATOR_SQLSERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "sytator-sqlserver"); }
		}

		public static string LogFolder
		{
			get { return Path.Combine(DataFolder, "Log"); }
		}

		public static XEventsServer Get(string dataSource)
		{
			lock (servers)
			{
				XEventsServer server;
				if (!servers.TryGetValue(dataSource, out server))
					servers.Add(dataSource, server = new XEventsServer());
				return server;
			}
		}

		private XEventsServer()
		{
			// Each Data Source gets its own in-memory SQLite database that lives only as long as
			// the process, whereas a real server keeps its databases on disk.
			db = new SqliteConnection("Data Source=:memory:");
			db.Open();
			Query("ATTACH DATABASE ':memory:' AS sys");
			using (Stream stream = typeof(XEventsServer).Assembly.GetManifestResourceStream("XEventsCatalog.sql"))
			using (StreamReader reader = new StreamReader(stream))
				Query(reader.ReadToEnd());
			Directory.CreateDirectory(LogFolder);
			Query("INSERT INTO sys.serverproperty_values (name, value) VALUES ('EngineEdition', 3), ('ErrorLogFileName', @log)", "@log", Path.Combine(LogFolder, "ERRORLOG"));
		}

		public int NextSessionId()
		{
			lock (this)
				return ++lastSessionId;
		}

		/// <summary>Runs a batch; batches that do not touch sys.* are recorded for the started event sessions.</summary>
		public BatchResult Execute(SqlConnection connection, string text, IEnumerable<SqlParameter> parameters)
		{
			// Batches from all connections to one Data Source run one at a time under this lock,
			// whereas SQL Server runs them concurrently.
			lock (this)
			{
				Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				foreach (SqlParameter parameter in parameters)
					values[parameter.ParameterName] = parameter.Value is Guid ? parameter.Value.ToString() : parameter.Value ?? DBNull.Value;
				// Batches that mention sys. or EVENT SESSION raise no events here, whereas SQL
				// Server fires sql_batch_starting and sql_batch_completed for every batch.
				bool traced = running.Count > 0 && !Regex.IsMatch(text, @"\bsys\s*\.|\bEVENT\s+SESSION\b", RegexOptions.IgnoreCase);
				if (traced)
					Record(connection, "sql_batch_starting", text, new Dictionary<string, object> { { "batch_text", text } });
				Stopwatch watch = Stopwatch.StartNew();
				TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
				BatchResult result = null;
				try
				{
					result = Run(TSql.Tokenize(text), values);
					return result;
				}
				catch (SqliteException e)
				{
					throw new SqlException(e.Message, e);
				}
				finally
				{
					if (traced)
					{
						// Reads and writes are always reported as 0 here, whereas SQL Server
						// counts them.
						Record(connection, "sql_batch_completed", text, new Dictionary<string, object>
						{
							{ "cpu_time", (long)((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds * 1000) },
							{ "duration", watch.ElapsedTicks * 1000000 / Stopwatch.Frequency },
							{ "physical_reads", 0 }, { "logical_reads", 0 }, { "writes", 0 },
							{ "row_count", result == null ? 0 : result.Sets.Sum(s => s.Rows.Count) + Math.Max(result.RecordsAffected, 0) },
							{ "result", result == null ? 1 : 0 },
							{ "batch_text", text }
						});
					}
				}
			}
		}

		/// <summary>Event session DDL, or plain SQL for SQLite.</summary>
		private BatchResult Run(List<string> t, Dictionary<string, object> values)
		{
			int first = TSql.Next(t, -1), i = TSql.Next(t, first);
			if (TSql.Is(t, first, "CREATE", "ALTER", "DROP") && TSql.Is(t, i, "EVENT") && TSql.Is(t, TSql.Next(t, i), "SESSION"))
			{
				ExecuteSessionStatement(t);
				return new BatchResult();
			}
			string sql = TSql.ToSqlite(t, argument => LoadEventFiles(argument, values));
			return Query(sql, values.SelectMany(p => new[] { p.Key, p.Value }).ToArray());
		}

		/// <summary>Runs SQLite text with (name, value) parameter pairs and keeps every result set.</summary>
		private BatchResult Query(string sql, params object[] parameters)
		{
			BatchResult result = new BatchResult();
			long changes = TotalChanges();
			using (SqliteCommand command = new SqliteCommand(sql, db))
			{
				for (int i = 0; i < parameters.Length; i += 2)
					command.Parameters.Add(new SqliteParameter((string)parameters[i], parameters[i + 1] ?? DBNull.Value));
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					do
					{
						if (reader.FieldCount == 0)
							continue;
						ResultSet set = new ResultSet { Names = new string[reader.FieldCount], Types = new Type[reader.FieldCount] };
						for (int i = 0; i < reader.FieldCount; i++)
						{
							set.Names[i] = reader.GetName(i);
							set.Types[i] = reader.GetFieldType(i);
						}
						while (reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							for (int i = 0; i < row.Length; i++)
								row[i] = reader.GetValue(i);
							set.Rows.Add(row);
						}
						result.Sets.Add(set);
					}
					while (reader.NextResult());
				}
			}
			// Like SQL Server: rows changed by INSERT / UPDATE / DELETE, else -1.
			if (Regex.IsMatch(sql, @"\b(INSERT|UPDATE|DELETE|REPLACE)\b", RegexOptions.IgnoreCase))
				result.RecordsAffected = (int)(TotalChanges() - changes);
			return result;
		}

		private long TotalChanges()
		{
			using (SqliteCommand command = new SqliteCommand("SELECT total_changes()", db))
				return (long)command.ExecuteScalar();
		}

		private List<object[]> Rows(string sql, params object[] parameters)
		{
			BatchResult result = Query(sql, parameters);
			return result.Sets.Count > 0 ? result.Sets[0].Rows : new List<object[]>();
		}

		private static string ResolvePath(string path)
		{
			return Path.IsPathRooted(path) ? path : Path.Combine(LogFolder, path);
		}

		/// <summary>Fills sys.xe_file_rows from the event file that the path parameter of sys.fn_xe_file_target_read_file names.</summary>
		private void LoadEventFiles(string argument, Dictionary<string, object> values)
		{
			object value;
			if (!values.TryGetValue(argument, out value))
				throw new SqlException("sys.fn_xe_file_target_read_file: the stand-in takes the path as a parameter.");
			Query("DELETE FROM sys.xe_file_rows");
			string path = Convert.ToString(value, CultureInfo.InvariantCulture);
			// The path is opened as one exact file of one XML event per line, whereas SQL Server
			// reads binary .xel files and expands wildcards in the path.
			if (!File.Exists(path))
				return;
			long offset = 0;
			foreach (string line in File.ReadAllLines(path))
			{
				XElement e = XElement.Parse(line);
				Query(@"INSERT INTO sys.xe_file_rows SELECT p.module_guid, p.guid, o.name, @data, @file, @offset
FROM sys.dm_xe_objects o INNER JOIN sys.dm_xe_packages p ON p.guid = o.package_guid
WHERE o.object_type = 'event' AND o.name = @name AND p.name = @package LIMIT 1",
					"@data", line, "@file", path, "@offset", offset, "@name", (string)e.Attribute("name"), "@package", (string)e.Attribute("package"));
				offset += line.Length + 1;
			}
		}

		/// <summary>Writes one event per line to the file targets of every started session that has the event.</summary>
		private void Record(SqlConnection connection, string eventName, string text, Dictionary<string, object> data)
		{
			string timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
			foreach (RunningSession session in running.Values)
			{
				foreach (SessionEvent sessionEvent in session.Events.Where(e => e.Name == eventName))
				{
					XElement e = new XElement("event", new XAttribute("name", eventName), new XAttribute("package", sessionEvent.Package),
						new XAttribute("timestamp", timestamp));
					foreach (object[] column in Rows(@"SELECT c.name, c.type_name, c.type_package_guid FROM sys.dm_xe_object_columns c
WHERE c.object_name = @name AND c.object_package_guid = @package AND c.column_type = 'data' ORDER BY c.column_id",
						"@name", eventName, "@package", sessionEvent.PackageGuid))
					{
						object value;
						if (!data.TryGetValue((string)column[0], out value))
							continue;
						XElement field = new XElement("data", new XAttribute("name", column[0]), new XElement("value", value));
						foreach (object[] map in Rows("SELECT map_value FROM sys.dm_xe_map_values WHERE name = @type AND object_package_guid = @package AND map_key = @key",
							"@type", column[1], "@package", column[2], "@key", value))
							field.Add(new XElement("text", map[0]));
						e.Add(field);
					}
					foreach (string[] action in sessionEvent.Actions)
					{
						object value = ActionValue(connection, action[1], text);
						if (value != null)
							e.Add(new XElement("action", new XAttribute("name", action[1]), new XAttribute("package", action[0]), new XElement("value", value)));
					}
					session.Write(this, e.ToString(SaveOptions.DisableFormatting));
				}
			}
		}

		private static object ActionValue(SqlConnection connection, string action, string text)
		{
			switch (action)
			{
				case "client_app_name":
					return connection.ApplicationName ?? string.Empty;
				case "client_hostname":
					return Environment.MachineName;
				case "database_name":
					return connection.Database;
				case "session_id":
					return connection.SessionId;
				case "sql_text":
					return text;
				case "username":
					return connection.UserName;
			}
			// Only these actions give a value, and any other action named in the session is left
			// out of the event, whereas SQL Server collects it.
			return null;
		}
	}
}
