/*
 * Reads one Extended Events session target's `target_data` XML from `sys.dm_xe_session_targets`
 * and answers questions about it. The constructor builds the query text once, and `Read` runs it
 * and parses the first row into an XPath navigator. `GetWriteCount` and `GetFileName` then query
 * that navigator, so `Read` must succeed first; otherwise both throw `InvalidOperationException`.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Devart.Data.SqlServer;
using Devart.SytaTor.Data;
using Devart.SytaTor.SqlServer.Trace;
using Devart.SytaTor.Utils;

namespace Devart.SytaTor.SqlServer.Trace.ExtendedEvents
{
	internal class EventFileQuery
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private XPathNavigator _result;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Devart.Data.SqlServer.SqlConnection connection;

		private string queryText;

		public EventFileQuery(Devart.Data.SqlServer.SqlConnection connection, XTarget target, string eventSessionAddress)
		{
			if (string.IsNullOrEmpty(eventSessionAddress))
			{
				throw new ArgumentException("The address of event session can not be empty.");
			}
			this.connection = connection;
			// Single quotes are doubled so the name stays inside the SQL string literal, e.g.
			// `a'b` becomes `a''b`; a null name is formatted as an empty literal.
			string targetName = target.Name == null ? null : target.Name.Replace("'", "''");
			this.queryText = string.Format("SELECT\r\n  target_data\r\nFROM sys.dm_xe_session_targets WITH (NOLOCK)\r\nWHERE event_session_address = {0}\r\nAND target_name = '{1}'", eventSessionAddress, targetName);
		}

		public bool Read()
		{
			// Cleared first so that, when no row comes back, the getters throw instead of reading
			// XML from an earlier call.
			_result = null;
			bool recordExists = false;
			SqlQueryHelper.ExecuteReader(this.connection, this.queryText, delegate(IDataReader reader)
			{
				if (reader.Read())
				{
					// Only the first row's first column is parsed; it holds the target's XML as
					// text.
					this._result = new XPathDocument(XmlReader.Create(new StringReader(reader.GetString(0)))).CreateNavigator();
					recordExists = true;
				}
				else
					recordExists = false;
			});
			return recordExists;
		}

		public long GetWriteCount()
		{
			if (_result == null)
				throw new InvalidOperationException("Call the Read method before execute.");

			// Takes the `logged` attribute of the `Buffers` child of whatever the root element is;
			// `logged="42"` yields 42.
			XPathNodeIterator writeCountNodeIterator = _result.Select("/*/Buffers/@logged");
			if (!writeCountNodeIterator.MoveNext())
				throw new XEventException("Could not select the count of write to event file.");

			long writeCount;
			if (long.TryParse(writeCountNodeIterator.Current.Value, out writeCount))
				return writeCount;

			throw new XEventException(@"Can't convert a string represent the count of write to integer value.");
		}

		public bool GetFileName(out string filename)
		{
			if (_result == null)
				throw new InvalidOperationException("Call the Read method before execute.");

			// A missing `File` element is reported through the false return rather than an
			// exception.
			XPathNodeIterator fileNameNodeIterator = _result.Select("/*/File/@name");
			if (fileNameNodeIterator.MoveNext())
			{
				filename = fileNameNodeIterator.Current.Value;
				return true;
			}

			filename = null;
			return false;
		}
	}
}
