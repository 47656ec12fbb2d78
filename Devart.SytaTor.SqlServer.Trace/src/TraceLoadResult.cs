using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Devart;
using Devart.Data.SqlServer;
using Devart.SytaTor.SqlServer.Trace;
using Devart.SytaTor.SqlServer.Trace.Template;
using FileLogging;

/// <summary>
/// The session the wizard built: the checked events with their filters and the checked actions.
/// </summary>
internal class TraceLoadResult
{
	/// <summary>
	/// The Application Name of the profiler's own connections; the session leaves their batches out.
	/// </summary>
	internal const string ClientAppName = "Devart sytaTor SQL Server Profiler";

	private ConnectionModel connection;
	private FileTargetOptions fileOptions;

	public TraceLoadResult(EventDefinition[] events, IEnumerable<ActionDescriptor> actions)
	{
		Guard.ArgumentNotNull(events, "events");
		Guard.ArgumentNotNull(actions, "actions");
		Events = events;
		Actions = actions.ToArray();
	}

	public IEnumerable<EventDefinition> Events { get; private set; }

	public IEnumerable<ActionDescriptor> Actions { get; private set; }

	/// <summary>
	/// The name of the event session on the server; its event_file target has the same name unless the trace file is on.
	/// </summary>
	public string SessionName { get; private set; }

	public ConnectionModel GetConnection()
	{
		return connection;
	}

	/// <summary>
	/// The connection of a session read from a profiler project.
	/// </summary>
	public void SetConnection(ConnectionModel value)
	{
		connection = value;
	}

	/// <summary>
	/// Runs on the wizard's worker thread before the trace document opens.
	/// </summary>
	public void LoadEventFilters(string connectionString, FileTargetOptions options)
	{
		Guard.ArgumentNotNullOrEmpty(connectionString, "connectionString");
		// The profiler's own connections (this one and the trace document's) carry its Application Name.
		DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
		builder["Application Name"] = ClientAppName;
		connection = new ConnectionModel { ConnectionString = builder.ConnectionString };
		fileOptions = options;
		SessionName = "sytaTor_" + Guid.NewGuid().ToString("N");
		using (SqlConnection sqlConnection = new SqlConnection(connection.ConnectionString))
		{
			sqlConnection.Open();
			using (SqlCommand command = new SqlCommand(BuildSessionText(), sqlConnection))
			{
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// CREATE EVENT SESSION: the events with their actions and filters, and the event_file target (the trace file when it is on).
	/// </summary>
	private string BuildSessionText()
	{
		StringBuilder text = new StringBuilder();
		text.AppendFormat("CREATE EVENT SESSION [{0}] ON SERVER", SessionName);
		string actions = string.Join(", ", Actions.Select(a => a.GetPackageName() + "." + a.Name));
		string separator = " ";
		foreach (EventDefinition eventDefinition in Events)
		{
			PredicateExpression filter = eventDefinition.GetPredicates();
			// The session adds the exclusion of the profiler's own connections to each filter.
			if (filter != null && filter.ExceedsMaxLength())
			{
				throw new XEventException(string.Format("The filter of the event '{0}' is too long.", eventDefinition.Name));
			}
			text.AppendFormat("{0}\r\nADD EVENT {1}.{2} (", separator, eventDefinition.GetPackage().Name, eventDefinition.Name);
			if (actions.Length > 0)
			{
				text.AppendFormat("ACTION ({0}) ", actions);
			}
			text.Append("WHERE ");
			if (filter != null && filter.Count() > 0)
			{
				text.Append(filter).Append(" AND ");
			}
			text.AppendFormat("[CE79811F-1A80-40E1-8F5D-7445A3F375E7].sqlserver.client_app_name <> N'{0}')", ClientAppName);
			separator = ",";
		}
		text.AppendFormat("\r\nADD TARGET package0.event_file (SET filename = N'{0}', max_file_size = {1}", (fileOptions.FileName ?? SessionName).Replace("'", "''"), fileOptions.MaxFileSize);
		if (fileOptions.RolloverFileEnabled)
		{
			text.AppendFormat(", max_rollover_files = {0}", fileOptions.MaxRolloverFiles);
		}
		text.Append(")\r\nWITH (MAX_DISPATCH_LATENCY = 1 SECONDS)");
		return text.ToString();
	}
}
