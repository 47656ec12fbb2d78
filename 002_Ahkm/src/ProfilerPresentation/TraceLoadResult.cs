using System.Collections.Generic;
using System.Linq;
using Devart;
using Devart.SytaTor.SqlServer.Trace.Template;
using FileLogging;

/// <summary>
/// The session the wizard built: the checked events with their filters and the checked actions.
/// </summary>
internal class TraceLoadResult
{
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

	public ConnectionModel GetConnection()
	{
		return connection;
	}

	/// <summary>
	/// Runs on the wizard's worker thread before the trace document opens.
	/// </summary>
	public void LoadEventFilters(string connectionString, FileTargetOptions options)
	{
		Guard.ArgumentNotNullOrEmpty(connectionString, "connectionString");
		connection = new ConnectionModel { ConnectionString = connectionString };
		fileOptions = options;
		// TODO: Trace execution: the session is created, the trace document listens and shows events
	}
}
