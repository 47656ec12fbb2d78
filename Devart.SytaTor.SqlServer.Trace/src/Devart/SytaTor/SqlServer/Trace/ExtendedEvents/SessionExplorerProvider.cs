/*
 * Reads Extended Events metadata from SQL Server's `sys.dm_xe_*` views and turns each row into a
 * model object: events, actions, event columns, comparators, predicate sources, targets and
 * packages. It also reads the error log directory. Instance methods borrow the shared connection
 * with `LockConnection` and give it back in a `finally` block. The static methods take a
 * `SqlConnection` directly. The list methods mark an entry `IsDuplicate` when another entry has
 * the same package name and object name. `GetEvents` loads packages first so that each event row's
 * package guid can be resolved to its package.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Devart;
using Devart.Data.SqlServer;
using Devart.SytaTor;
using Devart.SytaTor.Data;
using Devart.SytaTor.SqlServer.Trace;
using Devart.SytaTor.Utils;

namespace Devart.SytaTor.SqlServer.Trace.ExtendedEvents
{
	internal class SessionExplorerProvider
	{
		/// <summary>
		/// Source of the shared connection; every `LockConnection` here is paired with
		/// `UnlockConnection`.
		/// </summary>
		private IDataConnectionSupport connectionSupport;
		public SessionExplorerProvider(IDataConnectionSupport connectionSupport)
		{
			Guard.ArgumentNotNull(connectionSupport, "connectionSupport");

			this.connectionSupport = connectionSupport;
		}
		
		/// <summary>
		/// The query keeps events whose `CHANNEL` column maps to a channel name and left-joins
		/// their keyword, so an event matching several keyword rows comes back once per keyword.
		/// Packages are loaded on the same locked connection before this query runs.
		/// </summary>
		public IEnumerable<XObject> GetEvents()
		{
			IDbConnectionExtension connection = connectionSupport.LockConnection();
			try
			{
				IEnumerable<XPackage> packages = this.GetPackages(connection);
				List<XObject> objects = new List<XObject>();
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = @"SELECT
  guid = c.event_package
 ,c.event
 ,k.keyword
 ,c.channel
 ,c.description
FROM (SELECT
    event_package = o.package_guid
   ,o.description
   ,event = c.object_name
   ,channel = v.map_value
  FROM sys.dm_xe_objects o
  LEFT JOIN sys.dm_xe_object_columns c
    ON c.object_package_guid = o.package_guid
    AND o.name = c.object_name
    AND o.object_type = 'event'
    AND c.name = 'CHANNEL'
    AND (o.capabilities & 1 = 0
    OR o.capabilities IS NULL)
  INNER JOIN sys.dm_xe_map_values v
    ON c.type_name = v.name
    AND c.type_package_guid = v.object_package_guid
    AND CONVERT(INT, c.column_value) = v.map_key) c
LEFT JOIN (SELECT
    event_package = c.object_package_guid
   ,event = c.object_name
   ,keyword = v.map_value
  FROM sys.dm_xe_object_columns c
  INNER JOIN sys.dm_xe_map_values v
    ON c.type_package_guid = v.object_package_guid
    AND c.type_name = v.name
    AND c.name = 'keyword'
    AND CONVERT(INT, c.column_value) = v.map_key) k
  ON k.event_package = c.event_package
    AND k.event = c.event";
					using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
					{
						while (reader.Read())
						{
							Guid packageGuid = reader.GetGuid("guid");
							// `First` throws `InvalidOperationException` when the row's guid
							// matches none of the loaded packages, for instance one left out by
							// the `capabilities` filter in `GetPackages`.
							objects.Add(new XObject(packages.First(p => p.GetId() == packageGuid), reader));
						}
					}
				}

				foreach (XObject xevent in objects)
				{
					// Each event is compared with every other entry, so when two entries share
					// package name and event name, both are flagged. Equal names under different
					// package guids also count, because the check uses package names.
					if (objects.Exists(r => string.Equals(r.GetPackage().Name, xevent.GetPackage().Name, StringComparison.Ordinal) && string.Equals(r.Name, xevent.Name, StringComparison.Ordinal) && r != xevent))
					{
						xevent.IsDuplicate = true;
					}
				}

				return objects;
			}
			finally
			{
				if(connection != null)
					connectionSupport.UnlockConnection(connection);
			}
		}

		/// <summary>
		/// Keeps actions whose object and package both have bit 1 of `capabilities` clear or null.
		/// It joins each action to its `type` or `map` object for type details; an action whose
		/// type has no match is dropped by the inner join.
		/// </summary>
		public IEnumerable<TraceData> GetActions()
		{
			IDbConnectionExtension connection = connectionSupport.LockConnection();
			try
			{
				List<TraceData> actions = new List<TraceData>();
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = @"SELECT
  actions.module_guid,
  actions.package,
  actions.name,
  actions.description,
  xtypes.package AS type_package,
  xtypes.name AS type_name,
  xtypes.description AS type_description
FROM (SELECT
  p.module_guid,
  p.name AS package,
  o.name,
  o.description,
  o.type_package_guid,
  o.type_name
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = 'action'
AND (o.capabilities IS NULL
OR o.capabilities & 1 = 0)
AND (p.capabilities IS NULL
OR p.capabilities & 1 = 0)) actions
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = 'type'
OR o.object_type = 'map') xtypes
  ON actions.type_package_guid = xtypes.package_guid
  AND actions.type_name = xtypes.name";
					using(SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
					{
						while(reader.Read())
							actions.Add(new TraceData(reader));
					}
				}
				
				foreach(TraceData action in actions)
				{
					// Same duplicate rule as for events: package name plus action name, compared
					// ordinally against every other action.
					if(actions.Exists(r => string.Equals(r.GetPackageName(), action.GetPackageName(), StringComparison.Ordinal) && string.Equals(r.Name, action.Name, StringComparison.Ordinal) && r != action))
					{
						action.IsDuplicate = true;
					}
				}

				return actions;
			}
			finally
			{
				if(connection != null)
					connectionSupport.UnlockConnection(connection);
			}
		}

		/// <summary>
		/// The query is filtered by the event's package guid and its escaped name. The event's
		/// `Columns` property is replaced with the rows read, which is an empty array when nothing
		/// matches.
		/// </summary>
		public void FillEventColumns(XObject xEvent)
		{
			const string sql = @"SELECT
  columns.name,
  columns.object_name,
  columns.object_package_guid,
  columns.column_type,
  columns.description,
  types.package AS type_package,
  types.name AS type_name,
  types.description AS type_description
FROM (SELECT
  name,
  object_name,
  object_package_guid,
  column_type,
  description,
  type_name,
  type_package_guid
FROM sys.dm_xe_object_columns WITH (NOLOCK)
WHERE object_package_guid = '{0}'
AND object_name = '{1}') columns
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = 'type' OR o.object_type = 'map') types
  ON columns.type_package_guid = types.package_guid
  AND columns.type_name = types.name";
			IDbConnectionExtension connection = connectionSupport.LockConnection();
			string commandText = string.Format(sql, xEvent.GetPackage().GetId(), EscapeLiteral(xEvent.Name));
			try
			{
				List<XColumn> columns = new List<XColumn>();
				// The command is created through the connection support and then pointed at the
				// locked connection before `QueryHelper` runs it with the server information.
				using (IDbCommandExtension command = connectionSupport.CreateCommand(commandText))
				{
					command.Connection = connection;
					using (SqlDataReader reader = (SqlDataReader)QueryHelper.ExecuteReader(command, commandText, connectionSupport.ServerInformation))
					{
						while (reader.Read())
							columns.Add(new XColumn(reader));
					}
				}

				xEvent.Columns = columns.ToArray();
			}
			finally
			{
				if(connection != null)
					connectionSupport.UnlockConnection(connection);
			}
		}

		/// <summary>
		/// The list starts with seven fixed operators, which are then followed by every
		/// `pred_compare` object whose package passes the `capabilities` filter and whose type is
		/// found. The `finally` block still releases the connection after the `return` inside the
		/// `using`.
		/// </summary>
		public IEnumerable<XComparator> GetComparators()
		{
			List<XComparator> comparators = new List<XComparator>
			{
				new XComparator("=", "Equal to"),
				new XComparator("<>", "Not equal to"),
				new XComparator("!=", "Not equal to"),
				new XComparator(">", "Greater than"),
				new XComparator(">=", "Greater than or equal to"),
				new XComparator("<", "Less than"),
				new XComparator("<=", "Less than or equal to"),
			};
			IDbConnectionExtension connection = connectionSupport.LockConnection();
			try
			{
				using (IDbCommand dbCommand = connection.CreateCommand())
				{
					dbCommand.CommandText = string.Format(@"SELECT
  objects.module_guid,
  objects.package,
  objects.name,
  objects.description,
  types.package AS type_package,
  types.name AS type_name,
  types.description AS type_description
FROM (SELECT
  p.name AS package,
  p.module_guid,
  o.name,
  o.type_name,
  o.type_package_guid,
  o.description
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = '{0}'
AND (p.capabilities IS NULL
OR p.capabilities & 1 = 0)) objects
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = 'type') types
  ON objects.type_package_guid = types.package_guid
  AND objects.type_name = types.name", "pred_compare");
					using (SqlDataReader reader = (SqlDataReader)dbCommand.ExecuteReader())
					{
						while (reader.Read())
							comparators.Add(new XComparator(reader));
					}
					// Duplicate flags cover the fixed operators as well as the server rows, using
					// package name plus name.
					foreach (XComparator theComparator in comparators)
					{
						if (comparators.Exists(c => string.Equals(c.GetPackageName(), theComparator.GetPackageName(), StringComparison.Ordinal) && string.Equals(c.Name, theComparator.Name, StringComparison.Ordinal) && c != theComparator))
							theComparator.IsDuplicate = true;
					}
					return comparators;
				}
			}
			finally
			{
				if(connection != null)
					connectionSupport.UnlockConnection(connection);
			}
		}

		/// <summary>
		/// Uses the same query as `GetComparators` with `pred_source` as the object type, so each
		/// source carries its package and its type's package, name and description.
		/// </summary>
		public IEnumerable<XPredicateSource> GetPredicateSources()
		{
			IDbConnectionExtension connection = connectionSupport.LockConnection();
			try
			{
				List<XPredicateSource> sources = new List<XPredicateSource>();
				using (IDbCommand dbCommand = connection.CreateCommand())
				{
					dbCommand.CommandText = string.Format(@"SELECT
  objects.module_guid,
  objects.package,
  objects.name,
  objects.description,
  types.package AS type_package,
  types.name AS type_name,
  types.description AS type_description
FROM (SELECT
  p.name AS package,
  p.module_guid,
  o.name,
  o.type_name,
  o.type_package_guid,
  o.description
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = '{0}'
AND (p.capabilities IS NULL
OR p.capabilities & 1 = 0)) objects
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages p WITH (NOLOCK)
  ON o.package_guid = p.guid
WHERE o.object_type = 'type') types
  ON objects.type_package_guid = types.package_guid
  AND objects.type_name = types.name", "pred_source");
					using (SqlDataReader reader = (SqlDataReader)dbCommand.ExecuteReader())
					{
						while (reader.Read())
							sources.Add(new XPredicateSource(reader));
					}
					foreach (XPredicateSource source in sources)
					{
						if (sources.Exists(h => string.Equals(h.GetPackageName(), source.GetPackageName(), StringComparison.Ordinal) && string.Equals(h.Name, source.Name, StringComparison.Ordinal) && h != source))
							source.IsDuplicate = true;
					}
					return sources;
				}
			}
			finally
			{
				if(connection != null)
					connectionSupport.UnlockConnection(connection);
			}
		}
		/// <summary>
		/// Only target objects named `asynchronous_file_target` or `event_file` are selected.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		internal static IEnumerable<XTarget> GetTargets(Devart.Data.SqlServer.SqlConnection connection)
		{
			List<XTarget> targets = new List<XTarget>();
			SqlQueryHelper.ExecuteReader(connection, @"SELECT
  packages.module_guid,
  packages.name AS package,
  objects.name
FROM sys.dm_xe_objects objects WITH (NOLOCK)
INNER JOIN sys.dm_xe_packages packages WITH (NOLOCK)
  ON objects.package_guid = packages.guid
WHERE objects.object_type = 'target'
AND (objects.name = 'asynchronous_file_target'
OR objects.name = 'event_file')", delegate(IDataReader readers)
			{
				if (readers.Read())
					targets.Add(new XTarget((SqlDataReader)readers));
			});
			return targets;
		}

		/// <summary>
		/// Does not lock on its own; it runs on the connection that the caller already holds
		/// locked. Packages with bit 1 of `capabilities` set are left out.
		/// </summary>
		private IEnumerable<XPackage> GetPackages(IDbConnectionExtension connection)
		{
			List<XPackage> packages = new List<XPackage>();
			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = @"SELECT
  name,
  guid,
  module_guid,
  description
FROM sys.dm_xe_packages WITH (NOLOCK)
WHERE (capabilities IS NULL
OR capabilities & 1 = 0)";
				using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
				{
					while (reader.Read())
						packages.Add(new XPackage(reader));
				}
			}

			return packages;
		}

		/// <summary>
		/// Returns an empty string when the query yields no row. For example,
		/// `C:\Data\Log\ERRORLOG` becomes `C:\Data\Log`.
		/// </summary>
		internal static string GetPath(Devart.Data.SqlServer.SqlConnection connection)
		{
			string path = string.Empty;
			SqlQueryHelper.ExecuteReader(connection, "SELECT SERVERPROPERTY('ErrorLogFileName')", delegate(IDataReader reader)
			{
				if (reader.Read())
				{
					// This query returns a full path to error log that has name of file "errorlog".
					// We need to return the path to directory containing log file,
					// because all event log files contain this path as prefix.
					path = Path.GetDirectoryName(reader.GetString(0));
				}
			});
			return path;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a SQL literal, e.g. `it's` becomes
		/// `it''s`; null stays null and formats as an empty literal.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
