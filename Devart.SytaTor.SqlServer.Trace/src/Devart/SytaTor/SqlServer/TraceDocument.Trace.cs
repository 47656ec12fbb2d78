using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Devart.Data.SqlServer;
using Devart.SytaTor.SqlServer.Trace;
using Devart.SytaTor.SqlServer.Trace.ExtendedEvents;
using SqlServerXEvents;

namespace Devart.SytaTor.SqlServer
{
	/// <summary>
	/// The running trace of the document: starts and stops the event session and shows its new events in the grid.
	/// </summary>
	internal partial class TraceDocument
	{
		private SqlConnection connection;
		private XTarget target;
		private string sessionAddress;
		private long writeCount;
		private string lastFile;
		private long lastOffset;
		private Timer timer;

		/// <summary>
		/// The trace grid; its columns are the columns chosen in the wizard.
		/// </summary>
		public TraceGridView Grid { get; private set; }

		public bool IsRunning { get; private set; }

		/// <summary>
		/// When set, the grid scrolls to the last row after new events are read.
		/// </summary>
		public bool AutoScroll { get; set; }

		internal TraceLaunchArgs GetSettings()
		{
			return settings;
		}

		private void OpenTrace()
		{
			if (Grid == null)
			{
				Grid = new TraceGridView();
				Grid.GridControl.Dock = DockStyle.Fill;
			}
			Grid.GridControl.Columns.Clear();
			foreach (string name in settings.GetColumns().Keys)
			{
				Grid.GridControl.Columns.Add(name, name);
			}
			if (connection != null)
			{
				connection.Dispose();
			}
			connection = new SqlConnection(session.GetConnection().ConnectionString);
			connection.Open();
			target = XEventsMetadataReader.GetTargets(connection).First();
		}

		/// <summary>
		/// Starts the event session and reads its new events every second.
		/// </summary>
		public void StartTrace()
		{
			if (IsRunning || connection == null)
			{
				return;
			}
			Execute(string.Format("ALTER EVENT SESSION [{0}] ON SERVER STATE = START", session.SessionName));
			using (SqlCommand command = new SqlCommand("SELECT address FROM sys.dm_xe_sessions WHERE name = @name", connection))
			{
				command.Parameters.Add("@name", session.SessionName);
				sessionAddress = "0x" + BitConverter.ToString((byte[])command.ExecuteScalar()).Replace("-", string.Empty);
			}
			writeCount = 0;
			lastFile = null;
			IsRunning = true;
			if (timer == null)
			{
				timer = new Timer { Interval = 1000 };
				timer.Tick += (sender, e) => ReadNewEvents();
			}
			timer.Start();
			ReadNewEvents();
		}

		/// <summary>
		/// Reads the events written last, then stops the event session.
		/// </summary>
		public void StopTrace()
		{
			if (!IsRunning)
			{
				return;
			}
			timer.Stop();
			ReadEvents();
			IsRunning = false;
			Execute(string.Format("ALTER EVENT SESSION [{0}] ON SERVER STATE = STOP", session.SessionName));
		}

		public void ClearTrace()
		{
			Grid.GridControl.Rows.Clear();
		}

		/// <summary>
		/// Reads the new events and stops the trace once the stop time (when enabled) has come.
		/// </summary>
		internal void ReadNewEvents()
		{
			if (!IsRunning)
			{
				return;
			}
			ReadEvents();
			if (settings.StopTraceEnabled && DateTime.Now >= settings.StopTraceAt)
			{
				StopTrace();
			}
		}

		/// <summary>
		/// The target's write count tells whether there are new events; they are read from the event file after the
		/// last one read.
		/// </summary>
		private void ReadEvents()
		{
			EventFileQuery query = new EventFileQuery(connection, target, sessionAddress);
			string fileName;
			if (!query.Read() || query.GetWriteCount() == writeCount || !query.GetFileName(out fileName))
			{
				return;
			}
			writeCount = query.GetWriteCount();
			using (SqlCommand command = new SqlCommand("SELECT event_data, file_name, file_offset FROM sys.fn_xe_file_target_read_file(@path, NULL, @file, @offset)", connection))
			{
				command.Parameters.Add("@path", fileName);
				command.Parameters.Add("@file", (object)lastFile ?? DBNull.Value);
				command.Parameters.Add("@offset", lastFile == null ? (object)DBNull.Value : lastOffset);
				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						AddRow(XElement.Parse(reader.GetString(0)));
						lastFile = reader.GetString(1);
						lastOffset = Convert.ToInt64(reader.GetValue(2));
					}
				}
			}
			if (AutoScroll)
			{
				Grid.ScrollToBottom();
			}
		}

		/// <summary>
		/// A row of the event: "name" and "timestamp" are the event's own, other columns are its data or actions.
		/// </summary>
		private void AddRow(XElement data)
		{
			if (Grid.GridControl.Columns.Count == 0)
			{
				return;
			}
			Grid.GridControl.Rows.Add(Grid.GridControl.Columns.Cast<DataGridViewColumn>().Select(column =>
			{
				if (column.Name == "name" || column.Name == "timestamp")
				{
					return (object)(string)data.Attribute(column.Name);
				}
				XElement item = data.Elements().FirstOrDefault(e => (string)e.Attribute("name") == column.Name);
				return item == null ? null : (string)item.Element("value");
			}).ToArray());
		}

		private void Execute(string text)
		{
			using (SqlCommand command = new SqlCommand(text, connection))
			{
				command.ExecuteNonQuery();
			}
		}
	}
}
