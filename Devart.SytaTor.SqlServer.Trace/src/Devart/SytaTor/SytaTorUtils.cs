using System;
using System.Collections.Generic;
using System.Text;
using Devart.Shell;
using Devart.SytaTor.Common.SqlServer;

namespace Devart.SytaTor
{
	public static class Constants
	{
		/// <summary>
		/// The id of the SQL Server provider: its service container and its licence.
		/// </summary>
		public const string SqlProviderId = "SqlServer";
	}

	/// <summary>
	/// A document bound to a connection and a database.
	/// </summary>
	public interface IConnectable
	{
		IDataConnectionSupport ConnectionSupport { get; set; }

		string DatabaseName { get; set; }
	}

	public static class SytaTorUtils
	{
		private static readonly List<SqlDataConnection> connections = new List<SqlDataConnection>();

		/// <summary>
		/// Creates a connection for the provider; it is listed for error reports unless
		/// SuppressConnectionEvents is given.
		/// </summary>
		public static IDataConnection CreateConnection(string providerId, Guid connectionId, string name, object owner, string connectionString, object properties, ConnectionCreationOptions options, bool open)
		{
			if (!string.Equals(providerId, Constants.SqlProviderId, StringComparison.Ordinal))
			{
				throw new NotSupportedException(string.Format("The provider '{0}' is not supported.", providerId));
			}
			SqlDataConnection connection = new SqlDataConnection(connectionString);
			if ((options & ConnectionCreationOptions.SuppressConnectionEvents) == 0)
			{
				lock (connections)
				{
					connections.Add(connection);
				}
			}
			if (open)
			{
				connection.Open();
			}
			return connection;
		}

		/// <summary>
		/// The connection of the active document when it implements IConnectable, otherwise null;
		/// open asks to open it when it is closed.
		/// </summary>
		public static IDataConnection GetCurrentConnection(bool open)
		{
			IConnectable document = ServiceManager.Documents.ActiveDocument as IConnectable;
			IDataConnection connection = document == null ? null : document.ConnectionSupport as IDataConnection;
			if (open && connection != null && !connection.IsOpen)
			{
				connection.ConnectionSupport.Open();
			}
			return connection;
		}

		/// <summary>
		/// Writes the server, database and version of each open connection for an error report.
		/// </summary>
		public static void GenerateConnectionsInfo(StringBuilder text)
		{
			text.AppendLine("Connections:");
			lock (connections)
			{
				foreach (SqlDataConnection connection in connections)
				{
					if (connection.IsOpen)
					{
						text.AppendFormat("  Server: {0}; Database: {1}; Version: {2}", connection.DataSource, connection.Database, connection.ServerVersion).AppendLine();
					}
				}
			}
		}

		public static void ShowNotSupportedMessage(string message)
		{
			ServiceManager.Messages.ShowWarning(null, message);
		}
	}
}
