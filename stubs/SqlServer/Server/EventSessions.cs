// Stand-in for SQL Server's event sessions: CREATE / ALTER ... STATE / DROP EVENT SESSION, the session definition
// views (sys.server_event_session_*) and the running sessions (sys.dm_xe_sessions, sys.dm_xe_session_targets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Devart.Data.SqlServer
{
	internal sealed class SessionEvent
	{
		public string Package;
		public string PackageGuid;
		public string Name;
		public readonly List<string[]> Actions = new List<string[]>();
	}

	internal sealed class RunningSession
	{
		public byte[] Address;
		public readonly List<SessionEvent> Events = new List<SessionEvent>();
		public readonly List<string[]> FileTargets = new List<string[]>();
		public long Logged;

		/// <summary>Appends an event to each file target and updates target_data.</summary>
		public void Write(XEventsServer server, string eventXml)
		{
			Logged++;
			foreach (string[] target in FileTargets)
			{
				// Each event goes to the file as one line of XML text, written at once during the
				// batch, whereas SQL Server buffers events, dispatches them later and writes
				// event_file targets in its binary .xel format.
				File.AppendAllText(target[1], eventXml + "\n");
				server.UpdateTarget(this, target);
			}
		}
	}

	internal sealed partial class XEventsServer
	{
		private readonly Dictionary<string, RunningSession> running = new Dictionary<string, RunningSession>(StringComparer.OrdinalIgnoreCase);
		private int lastEventSessionId = 65535;

		private sealed class Parser
		{
			public readonly List<string> T;
			public int I;

			public Parser(List<string> tokens)
			{
				T = tokens;
				I = TSql.Next(T, -1);
			}

			public string Peek { get { return I < T.Count ? T[I] : string.Empty; } }

			public string Take()
			{
				if (I >= T.Count)
					throw new SqlException("Incorrect syntax near the end of the event session statement.");
				string token = T[I];
				I = TSql.Next(T, I);
				return token;
			}

			public bool Accept(string word)
			{
				if (!TSql.Is(T, I, word))
					return false;
				Take();
				return true;
			}

			public void Expect(string word)
			{
				if (!Accept(word))
					throw new SqlException(string.Format("Incorrect syntax near '{0}'.", Peek));
			}

			/// <summary>package.name: { package, name }.</summary>
			public string[] Name()
			{
				// Events, actions and targets must be written as package.name here, whereas SQL
				// Server also accepts a bare name and finds its package.
				string package = Take();
				Expect(".");
				return new[] { package, Take() };
			}

			/// <summary>'text', N'text' or a number.</summary>
			public object Value()
			{
				string token = Take();
				long number;
				if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
					return number;
				return TSql.Unquote(token);
			}
		}

		private void ExecuteSessionStatement(List<string> tokens)
		{
			Parser p = new Parser(tokens);
			string verb = p.Take().ToUpperInvariant();
			p.Expect("EVENT");
			p.Expect("SESSION");
			string name = TSql.Unquote(p.Take());
			p.Expect("ON");
			p.Expect("SERVER");
			List<object[]> found = Rows("SELECT event_session_id FROM sys.server_event_sessions WHERE name = @name", "@name", name);
			if (verb == "CREATE")
			{
				if (found.Count > 0)
					throw new SqlException(string.Format("The event session, \"{0}\", already exists. Choose a unique name for the event session.", name));
				CreateSession(p, name);
				return;
			}
			if (found.Count == 0)
				throw new SqlException(string.Format("Cannot {0} the event session '{1}', because it does not exist or you do not have permission.", verb.ToLowerInvariant(), name));
			long id = (long)found[0][0];
			if (verb == "DROP")
			{
				if (running.ContainsKey(name))
					StopSession(name);
				foreach (string table in new[] { "sessions", "session_events", "session_actions", "session_targets", "session_fields" })
					Query("DELETE FROM sys.server_event_" + table + " WHERE event_session_id = @id", "@id", id);
				return;
			}
			// ALTER here only changes STATE, whereas SQL Server's ALTER EVENT SESSION can also add
			// or drop events and targets.
			p.Expect("STATE");
			p.Expect("=");
			string state = p.Take().ToUpperInvariant();
			if (state == "START" && !running.ContainsKey(name))
				StartSession(id, name);
			else if (state == "STOP" && running.ContainsKey(name))
				StopSession(name);
			else
				throw new SqlException(string.Format("The event session '{0}' cannot be changed to state {1}: it is {2}.", name, state, running.ContainsKey(name) ? "already started" : "not started"));
		}

		/// <summary>Checks the whole definition against the catalog first, then writes it to the sys tables.</summary>
		private void CreateSession(Parser p, string name)
		{
			long id = ++lastEventSessionId;
			List<object[]> inserts = new List<object[]>();
			long latency = 30000;
			int objectId = 0;
			while (p.I < p.T.Count && p.Peek != ";")
			{
				if (p.Accept(","))
					continue;
				if (p.Accept("WITH"))
				{
					p.Expect("(");
					// WITH takes only MAX_DISPATCH_LATENCY, and only as its single option, whereas
					// SQL Server accepts a list of session options such as MAX_MEMORY or
					// STARTUP_STATE.
					p.Expect("MAX_DISPATCH_LATENCY");
					p.Expect("=");
					latency = (long)p.Value() * 1000;
					p.Expect("SECONDS");
					p.Expect(")");
					continue;
				}
				p.Expect("ADD");
				bool isEvent = p.Accept("EVENT");
				if (!isEvent)
					p.Expect("TARGET");
				string[] objectName = p.Name();
				string module = Resolve(isEvent ? "event" : "target", objectName);
				objectId++;
				string predicate = null;
				if (p.Accept("("))
				{
					while (!p.Accept(")"))
					{
						if (p.Accept("SET"))
						{
							do
							{
								string field = p.Take();
								p.Expect("=");
								inserts.Add(new object[] { "INSERT INTO sys.server_event_session_fields VALUES (@id, @object, @name, @value)", "@object", objectId, "@name", field, "@value", p.Value() });
							}
							while (p.Accept(",") && !TSql.Is(p.T, p.I, "ACTION", "WHERE"));
						}
						else if (isEvent && p.Accept("ACTION"))
						{
							p.Expect("(");
							do
							{
								string[] action = p.Name();
								inserts.Add(new object[] { "INSERT INTO sys.server_event_session_actions VALUES (@id, @object, @name, @package, @module)", "@object", objectId, "@name", action[1], "@package", action[0], "@module", Resolve("action", action) });
							}
							while (p.Accept(","));
							p.Expect(")");
						}
						else if (isEvent && p.Accept("WHERE"))
						{
							int start = p.I, depth = 0;
							while (p.I < p.T.Count && (p.Peek != ")" || depth > 0))
							{
								string token = p.Take();
								depth += token == "(" ? 1 : token == ")" ? -1 : 0;
							}
							// The predicate is only stored, and events are recorded without
							// evaluating it, whereas SQL Server fires the event only when the
							// predicate is true.
							predicate = TSql.Join(p.T, start, p.I);
						}
						else
							throw new SqlException(string.Format("Incorrect syntax near '{0}'.", p.Peek));
					}
				}
				inserts.Add(isEvent
					? new object[] { "INSERT INTO sys.server_event_session_events VALUES (@id, @object, @name, @package, @module, @predicate)", "@object", objectId, "@name", objectName[1], "@package", objectName[0], "@module", module, "@predicate", predicate }
					: new object[] { "INSERT INTO sys.server_event_session_targets VALUES (@id, @object, @name, @package, @module)", "@object", objectId, "@name", objectName[1], "@package", objectName[0], "@module", module });
			}
			Query("INSERT INTO sys.server_event_sessions VALUES (@id, @name, @latency)", "@id", id, "@name", name, "@latency", latency);
			foreach (object[] insert in inserts)
				Query((string)insert[0], new object[] { "@id", id }.Concat(insert.Skip(1)).ToArray());
		}

		/// <summary>The module guid of a catalog object named package.name; an unknown name is an error.</summary>
		private string Resolve(string objectType, string[] name)
		{
			List<object[]> rows = Rows(@"SELECT p.module_guid FROM sys.dm_xe_objects o INNER JOIN sys.dm_xe_packages p ON p.guid = o.package_guid
WHERE o.object_type = @type AND o.name = @name AND p.name = @package",
				"@type", objectType, "@name", name[1], "@package", name[0]);
			if (rows.Count == 0)
				throw new SqlException(string.Format("The {0} name, \"{1}.{2}\", is invalid, or the object could not be found", objectType, name[0], name[1]));
			return (string)rows[0][0];
		}

		/// <summary>Reads the definition back from the sys tables; file targets get their file under the log folder by default.</summary>
		private void StartSession(long id, string name)
		{
			RunningSession session = new RunningSession();
			// The address is derived from the session id, whereas SQL Server shows a live memory
			// address.
			byte[] address = BitConverter.GetBytes(0x7FF6A0000000L + id * 0x1000L);
			Array.Reverse(address);
			session.Address = address;
			foreach (object[] row in Rows(@"SELECT e.event_id, e.name, e.package, p.guid FROM sys.server_event_session_events e
INNER JOIN sys.dm_xe_packages p ON p.name = e.package AND p.module_guid = e.module WHERE e.event_session_id = @id ORDER BY e.event_id", "@id", id))
			{
				SessionEvent sessionEvent = new SessionEvent { Name = (string)row[1], Package = (string)row[2], PackageGuid = (string)row[3] };
				foreach (object[] action in Rows("SELECT package, name FROM sys.server_event_session_actions WHERE event_session_id = @id AND event_id = @event", "@id", id, "@event", row[0]))
					sessionEvent.Actions.Add(new[] { (string)action[0], (string)action[1] });
				session.Events.Add(sessionEvent);
			}
			List<object[]> targets = Rows(@"SELECT t.target_id, t.name, p.guid, f.value FROM sys.server_event_session_targets t
INNER JOIN sys.dm_xe_packages p ON p.name = t.package AND p.module_guid = t.module
LEFT JOIN sys.server_event_session_fields f ON f.event_session_id = t.event_session_id AND f.object_id = t.target_id AND f.name = 'filename'
WHERE t.event_session_id = @id ORDER BY t.target_id", "@id", id);
			foreach (object[] target in targets)
			{
				string file = target[3] as string;
				// Every target is treated as a file target, so a target without a filename field,
				// such as ring_buffer, fails to start here, whereas SQL Server starts it.
				if (string.IsNullOrEmpty(file) || !Directory.Exists(Path.GetDirectoryName(ResolvePath(file))))
					throw new SqlException(string.Format("The target, \"{0}.package0.{1}\", encountered a configuration error during initialization.  Object cannot be added to the event session. The file name is missing or its folder does not exist.", target[2], target[1]));
				file = ResolvePath(file);
				if (string.Equals(Path.GetExtension(file), ".xel", StringComparison.OrdinalIgnoreCase))
					file = file.Substring(0, file.Length - 4);
				file = string.Format(CultureInfo.InvariantCulture, "{0}_0_{1}.xel", file, DateTime.UtcNow.ToFileTimeUtc());
				File.WriteAllText(file, string.Empty);
				session.FileTargets.Add(new[] { (string)target[1], file });
			}
			Query("INSERT INTO sys.dm_xe_sessions VALUES (@address, @name, @time)", "@address", address, "@name", name,
				"@time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
			for (int i = 0; i < targets.Count; i++)
			{
				Query("INSERT INTO sys.dm_xe_session_targets VALUES (@address, @name, @package, 0, 0, NULL)", "@address", address, "@name", targets[i][1], "@package", targets[i][2]);
				UpdateTarget(session, session.FileTargets[i]);
			}
			running.Add(name, session);
		}

		private void StopSession(string name)
		{
			Query("DELETE FROM sys.dm_xe_session_targets WHERE event_session_address = @address", "@address", running[name].Address);
			Query("DELETE FROM sys.dm_xe_sessions WHERE address = @address", "@address", running[name].Address);
			running.Remove(name);
		}

		/// <summary>target_data as the server shows it for a file target: the write count and the current file.</summary>
		internal void UpdateTarget(RunningSession session, string[] target)
		{
			XElement data = new XElement(target[0] == "event_file" ? "EventFileTarget" : "AsynchronousFileTarget", new XAttribute("truncated", 0),
				new XElement("Buffers", new XAttribute("logged", session.Logged), new XAttribute("dropped", 0)),
				new XElement("File", new XAttribute("name", target[1])));
			Query(@"UPDATE sys.dm_xe_session_targets SET target_data = @data, execution_count = @count
WHERE event_session_address = @address AND target_name = @name", "@data", data.ToString(SaveOptions.DisableFormatting),
				"@count", session.Logged, "@address", session.Address, "@name", target[0]);
		}
	}
}
