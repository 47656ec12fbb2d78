/*
 * Reads SQL Server Extended Events metadata from the sys.dm_xe_* views and turns the rows into
 * event, action, event column, predicate comparator and predicate source objects. Each instance
 * method locks a connection from the supplied connection support, runs its queries on it and
 * unlocks it in a finally block, so one call's queries all run on the same locked connection.
 * GetEvents reads the package list first and then hangs each event row on one of those packages.
 * After a list is loaded, any item that shares both its package name and its own name with another
 * item gets ShowPackName set. The two static methods skip the lock and run their queries through
 * SqlQueryHelper on a connection the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Devart;
using Devart.SytaTor;
using Devart.Common;
using Devart.SytaTor.Data;
using Devart.SytaTor.Utils;
using Devart.Data.SqlServer;
using Devart.SytaTor.SqlServer.Trace;

namespace SqlServerXEvents
{
    class XEventsMetadataReader
    {
        #region Fields

        /// <summary>
        /// Source of the locked connections; set once in the constructor, and every instance method
        /// locks and unlocks through it.
        /// </summary>
        IDataConnectionSupport connectionSupport;

        #endregion

        #region Ctor

        public XEventsMetadataReader(IDataConnectionSupport connectionSupport)
        {
            // A null argument fails here, at construction, rather than at the first query.
            Guard.ArgumentNotNull(connectionSupport, "connectionSupport");

            this.connectionSupport = connectionSupport;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns one EventDefinition per row of the query below, so an event with several
        /// keywords appears once per keyword. For example, an event in package P with keywords k1
        /// and k2 gives two definitions with the same package and name; the scan at the end finds
        /// each one's twin, so both get ShowPackName.
        /// </summary>
        public IEnumerable<EventDefinition> GetEvents()
        {
            // The lock taken here is released in the finally block whether the queries succeed or
            // throw.
            IDbConnectionExtension connection = connectionSupport.LockIDbConnection(null);
            try
            {
                // Packages are read with their own command, whose reader is disposed before the
                // events command opens its reader on the same connection.
                IEnumerable<PackageInfo> packages = GetPackages(connection);

                List<EventDefinition> result = new List<EventDefinition>();

                using (IDbCommand command = connection.CreateCommand())
                {
                    // Events flagged with capability bit 1, or in a package so flagged, are excluded;
                    // the keyword join is LEFT so events with no keyword still appear, possibly once
                    // per keyword.
                    command.CommandText = @"SELECT
  p.guid,
  c.event,
  k.keyword,
  c.channel,
  c.description
FROM (SELECT
  event_package = o.package_guid,
  o.description,
  event = c.object_name,
  channel = v.map_value
FROM sys.dm_xe_objects o
LEFT JOIN sys.dm_xe_object_columns c
  ON o.name = c.object_name
  AND o.package_guid = c.object_package_guid
INNER JOIN sys.dm_xe_map_values v
  ON c.type_name = v.name
  AND c.type_package_guid = v.object_package_guid
  AND c.column_value = CAST(v.map_key AS NVARCHAR)
WHERE object_type = 'event'
AND c.name = 'CHANNEL'
AND (o.capabilities & 1 = 0
OR o.capabilities IS NULL)) c
LEFT JOIN (SELECT
  event_package = c.object_package_guid,
  event = c.object_name,
  keyword = v.map_value
FROM sys.dm_xe_object_columns c
INNER JOIN sys.dm_xe_map_values v
  ON c.type_name = v.name
  AND c.column_value = CAST(v.map_key AS NVARCHAR)
  AND c.type_package_guid = v.object_package_guid
INNER JOIN sys.dm_xe_objects o
  ON o.name = c.object_name
  AND o.package_guid = c.object_package_guid
WHERE object_type = 'event'
AND c.name = 'keyword') k
  ON k.event_package = c.event_package
  AND k.event = c.event
INNER JOIN sys.dm_xe_packages p
  ON p.guid = c.event_package
WHERE (p.capabilities IS NULL
OR p.capabilities & 1 = 0)";

                    // The cast requires the connection's commands to return SqlDataReader; any
                    // other reader type throws InvalidCastException here.
                    using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The package GUID of the row, used to pick the matching PackageInfo.
                            Guid packageId = reader.GetGuid("guid");

                            // The query leaves out the packages that the list leaves out, so
                            // First finds the row's package.
                            result.Add(new EventDefinition(packages.First(p => p.Id == packageId), reader));
                        }
                    }
                }

                // Pairwise scan over the whole list, so its cost grows with the square of the
                // event count.
                foreach (EventDefinition eventObject in result)
                {
                    // Packages are compared by name, ordinal and case-sensitive, not by GUID, and
                    // the reference check stops an item from matching itself.
                    if (result.Exists(e => string.Equals(e.GetPackage().Name, eventObject.GetPackage().Name, StringComparison.Ordinal) &&
                        string.Equals(e.Name, eventObject.Name, StringComparison.Ordinal) && e != eventObject))
                    {
                        eventObject.ShowPackName = true;
                    }
                }
                return result;
            }
            finally
            {
                // If the lock returned null, CreateCommand would already have thrown; this check
                // then skips the unlock.
                if (connection != null)
                    connectionSupport.UnlockIDbConnection(connection);
            }
        }

        /// <summary>
        /// Returns the actions whose object and package both pass the capability bit 1 filter, each
        /// joined to its type or map object. The join is INNER, so an action whose type row is not
        /// found is left out. Duplicates are flagged by package name and action name; C# string ==
        /// is ordinal as well.
        /// </summary>
        public IEnumerable<ActionDescriptor> GetActions()
        {
            IDbConnectionExtension connection = connectionSupport.LockIDbConnection(null);
            try
            {
                List<ActionDescriptor> result = new List<ActionDescriptor>();

                using (IDbCommand command = connection.CreateCommand())
                {
                    // The type side of the join takes both 'type' and 'map' objects, so an action
                    // whose value is a map still gets its type name and description.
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
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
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
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
  ON o.package_guid = p.guid
WHERE o.object_type = 'type'
OR o.object_type = 'map') xtypes
  ON actions.type_package_guid = xtypes.package_guid
  AND actions.type_name = xtypes.name";

                    using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new ActionDescriptor(reader));
                        }
                    }
                }

                foreach (ActionDescriptor action in result)
                {
                    if (result.Exists(a => string.Equals(a.GetPackageName(), action.GetPackageName(), StringComparison.Ordinal) &&
                        a.Name == action.Name && a != action))
                    {
                        action.ShowPackName = true;
                    }
                }
                return result;
            }
            finally
            {
                if (connection != null)
                    connectionSupport.UnlockIDbConnection(connection);
            }
        }

        /// <summary>
        /// Loads the columns of one event, matched by the event's package GUID and name, and stores
        /// them on the target. With no matching rows the target gets an empty array, and any
        /// earlier Columns value is replaced.
        /// </summary>
        public void LoadColumns(EventDefinition target)
        {
            IDbConnectionExtension connection = connectionSupport.LockIDbConnection(null);
            try
            {
                List<ColumnDefinition> result = new List<ColumnDefinition>();

                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT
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
FROM sys.dm_xe_object_columns
WHERE object_package_guid = @packageId
AND object_name = @objectName) columns
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
  ON o.package_guid = p.guid
WHERE o.object_type = 'type' OR o.object_type = 'map') types
  ON columns.type_package_guid = types.package_guid
  AND columns.type_name = types.name";

                    // Values go in as parameters, not spliced into the SQL text.
                    IDbDataParameter packageIdParameter = command.CreateParameter();
                    packageIdParameter.ParameterName = "@packageId";
                    packageIdParameter.Value = target.GetPackage().Id;
                    command.Parameters.Add(packageIdParameter);

                    IDbDataParameter objectNameParameter = command.CreateParameter();
                    objectNameParameter.ParameterName = "@objectName";
                    // A null name is sent as DBNull; under standard SQL null comparison,
                    // object_name = NULL matches no row, so Columns becomes empty.
                    objectNameParameter.Value = (object)target.Name ?? DBNull.Value;
                    command.Parameters.Add(objectNameParameter);

                    using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new ColumnDefinition(reader));
                        }
                    }
                }

                // Assigned only after the reader has finished, so a failed query leaves the
                // target's Columns unchanged.
                target.Columns = result.ToArray();
            }
            finally
            {
                if (connection != null)
                    connectionSupport.UnlockIDbConnection(connection);
            }
        }

        /// <summary>
        /// Starts with seven fixed operator entries and appends one Comparator per server
        /// pred_compare object. The duplicate scan at the end runs over both groups together.
        /// Unlike GetActions, the query filters packages on capability bit 1 but not the objects
        /// themselves.
        /// </summary>
        public IEnumerable<Comparator> GetPredicateComparers()
        {
            // Both "<>" and "!=" are listed with the same description, so either spelling can be
            // offered.
            List<Comparator> result = new List<Comparator> { 
                new Comparator("=", "Equal to"),
                new Comparator("<>", "Not equal to"),
                new Comparator("!=", "Not equal to"),
                new Comparator(">", "Greater than"), 
                new Comparator(">=", "Greater than or equal to"),
                new Comparator("<", "Less than"),
                new Comparator("<=", "Less than or equal to") };

            IDbConnectionExtension connection = connectionSupport.LockIDbConnection(null);
            try
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    // The object type is filled in by string.Format from a constant; this text
                    // differs from the one in GetPredicateSources only in that value.
                    command.CommandText = string.Format(@"SELECT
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
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
  ON o.package_guid = p.guid
WHERE o.object_type = '{0}'
AND (p.capabilities IS NULL
OR p.capabilities & 1 = 0)) objects
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
  ON o.package_guid = p.guid
WHERE o.object_type = 'type') types
  ON objects.type_package_guid = types.package_guid
  AND objects.type_name = types.name", "pred_compare");

                    using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new Comparator(reader));
                        }
                    }
                }
                // Same pairwise duplicate scan as in GetActions, by package name and comparator
                // name.
                foreach (Comparator comparator in result)
                {
                    if (result.Exists(c => string.Equals(c.GetPackageName(), comparator.GetPackageName(), StringComparison.Ordinal) &&
                        c.Name == comparator.Name && c != comparator))
                    {
                        comparator.ShowPackName = true;
                    }
                }
                return result;
            }
            finally
            {
                if (connection != null)
                    connectionSupport.UnlockIDbConnection(connection);
            }
        }

        /// <summary>
        /// Returns one PredicateSource per pred_source object in a package that passes the
        /// capability bit 1 filter, joined to its type. Rows with no matching 'type' object are
        /// dropped by the INNER join, and same-named sources in same-named packages get
        /// ShowPackName.
        /// </summary>
        public IEnumerable<PredicateSource> GetPredicateSources()
        {
            IDbConnectionExtension connection = connectionSupport.LockIDbConnection(null);
            try
            {
                List<PredicateSource> result = new List<PredicateSource>();

                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(@"SELECT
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
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
  ON o.package_guid = p.guid
WHERE o.object_type = '{0}'
AND (p.capabilities IS NULL
OR p.capabilities & 1 = 0)) objects
INNER JOIN (SELECT
  o.name,
  p.name AS package,
  o.package_guid,
  o.description
FROM sys.dm_xe_objects o
INNER JOIN sys.dm_xe_packages p
  ON o.package_guid = p.guid
WHERE o.object_type = 'type') types
  ON objects.type_package_guid = types.package_guid
  AND objects.type_name = types.name", "pred_source");

                    using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new PredicateSource(reader));
                        }
                    }
                }

                foreach (PredicateSource source in result)
                {
                    if (result.Exists(s => string.Equals(s.GetPackageName(), source.GetPackageName(), StringComparison.Ordinal) &&
                        s.Name == source.Name && s != source))
                    {
                        source.ShowPackName = true;
                    }
                }

                return result;
            }
            finally
            {
                if (connection != null)
                    connectionSupport.UnlockIDbConnection(connection);
            }
        }

        /// <summary>
        /// Looks up the file targets, named asynchronous_file_target or event_file, on the given
        /// connection without going through the connection lock.
        /// </summary>
        internal static IEnumerable<XTarget> GetTargets(Devart.Data.SqlServer.SqlConnection connection)
        {
            List<XTarget> result = new List<XTarget>();
            SqlQueryHelper.ExecuteReader(connection,
@"SELECT
  packages.module_guid,
  packages.name AS package,
  objects.name
FROM sys.dm_xe_objects objects
INNER JOIN sys.dm_xe_packages packages
  ON objects.package_guid = packages.guid
WHERE objects.object_type = 'target'
AND (objects.name = 'asynchronous_file_target'
OR objects.name = 'event_file')", delegate(IDataReader reader)
            {
                // The callback advances the reader once, so each call of it adds at most one
                // target, from the row it reads.
                if (reader.Read())
                {
                    result.Add(new XTarget((SqlDataReader)reader));
                }
            });
            return result;
        }

        /// <summary>
        /// Returns the folder of the server's error log, or an empty string when the query yields
        /// no row.
        /// </summary>
        internal static string GetErrorLogPath(Devart.Data.SqlServer.SqlConnection connection)
        {
            string path = string.Empty;

            SqlQueryHelper.ExecuteReader(connection,
                "SELECT SERVERPROPERTY('ErrorLogFileName')",
                delegate(IDataReader reader)
                {
                    if (reader.Read())
                    {
                        // Only the directory part is kept; for a log at C:\Logs\ERRORLOG this
                        // gives C:\Logs.
                        path = System.IO.Path.GetDirectoryName(reader.GetString(0));
                    }
                });

            return path;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reads the packages that pass the capability bit 1 filter; it runs on the connection
        /// GetEvents already holds and takes no lock of its own.
        /// </summary>
        IEnumerable<PackageInfo> GetPackages(IDbConnectionExtension connection)
        {
            List<PackageInfo> result = new List<PackageInfo>();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"SELECT
  name,
  guid,
  module_guid,
  description
FROM sys.dm_xe_packages
WHERE (capabilities IS NULL
OR capabilities & 1 = 0)";

                using (SqlDataReader reader = (SqlDataReader)command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new PackageInfo(reader));
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
