using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Devart.Data.SqlServer;
using Devart.Shell;
using Devart.SytaTor.Data;

namespace Devart.SytaTor
{
	/// <summary>
	/// A server connection as documents, the start page and the trace wizard hold it.
	/// </summary>
	public interface IDataConnection
	{
		IDataConnectionSupport ConnectionSupport { get; }

		/// <summary>
		/// The connection string without its password.
		/// </summary>
		string DisplayConnectionString { get; }

		bool IsOpen { get; }
	}

	/// <summary>
	/// The working side of a connection: opening, server information and the shared ADO.NET connection.
	/// </summary>
	public interface IDataConnectionSupport
	{
		string ConnectionString { get; }

		string Database { get; }

		/// <summary>
		/// True while an asynchronous open runs.
		/// </summary>
		bool IsBusy { get; }

		bool IsOpen { get; }

		/// <summary>
		/// Null while the connection is closed.
		/// </summary>
		ServerInformation ServerInformation { get; }

		string ServerVersion { get; }

		event EventHandler<AsyncCompletedEventArgs> OpenAsyncCompleted;

		void Open();

		Task OpenAsync();

		void OpenAsyncCancel();

		/// <summary>
		/// Gives the ADO.NET connection to one caller at a time until UnlockIDbConnection.
		/// </summary>
		IDbConnectionExtension LockIDbConnection(object owner);

		void UnlockIDbConnection(IDbConnectionExtension connection);
	}

	/// <summary>
	/// Version and properties of the server an open connection talks to.
	/// </summary>
	public class ServerInformation : IPropertyProvider
	{
		private readonly SqlConnection connection;

		internal ServerInformation(SqlConnection connection)
		{
			this.connection = connection;
			ServerVersion = connection.ServerVersion;
			// "13.00.4001" gives 13004001: major * 1000000 + minor * 10000 + build.
			string[] parts = ServerVersion.Split('.');
			ServerVersionNumber = int.Parse(parts[0]) * 1000000 + (parts.Length > 1 ? int.Parse(parts[1]) * 10000 : 0) + (parts.Length > 2 ? Math.Min(int.Parse(parts[2]), 9999) : 0);
		}

		public string ServerVersion { get; private set; }

		public int ServerVersionNumber { get; private set; }

		/// <summary>
		/// Extended Events sessions exist from SQL Server 2008 (version 10) on.
		/// </summary>
		public bool IsPropertySupported(string name)
		{
			return name == "SupportExtendedEvents" && ServerVersionNumber >= 10000000;
		}

		/// <summary>
		/// IsSqlAzure asks the server for its engine edition (5 is SQL Database).
		/// </summary>
		public object GetProperty(string name, params object[] args)
		{
			if (name == "IsSqlAzure")
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT SERVERPROPERTY('EngineEdition')";
					return Convert.ToInt32(command.ExecuteScalar()) == 5;
				}
			}
			return IsPropertySupported(name);
		}
	}

	/// <summary>
	/// An IDataConnection on the SQL Server provider's SqlConnection.
	/// </summary>
	internal class SqlDataConnection : IDataConnection, IDataConnectionSupport
	{
		private readonly SqlConnection connection;
		private readonly object sync = new object();
		private ServerInformation serverInformation;
		private bool isBusy;
		private bool cancelRequested;

		public SqlDataConnection(string connectionString)
		{
			Guard.ArgumentNotNullOrEmpty(connectionString, "connectionString");
			connection = new SqlConnection(connectionString);
		}

		public event EventHandler<AsyncCompletedEventArgs> OpenAsyncCompleted;

		public IDataConnectionSupport ConnectionSupport
		{
			get
			{
				return this;
			}
		}

		public string ConnectionString
		{
			get
			{
				return connection.ConnectionString;
			}
		}

		public string DisplayConnectionString
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
				builder.Remove("Password");
				builder.Remove("PWD");
				return builder.ConnectionString;
			}
		}

		public string Database
		{
			get
			{
				return connection.Database;
			}
		}

		public string DataSource
		{
			get
			{
				return connection.DataSource;
			}
		}

		public bool IsBusy
		{
			get
			{
				return isBusy;
			}
		}

		public bool IsOpen
		{
			get
			{
				return connection.State == ConnectionState.Open;
			}
		}

		public ServerInformation ServerInformation
		{
			get
			{
				return IsOpen ? serverInformation : null;
			}
		}

		public string ServerVersion
		{
			get
			{
				return IsOpen ? connection.ServerVersion : null;
			}
		}

		public void Open()
		{
			lock (sync)
			{
				if (!IsOpen)
				{
					connection.Open();
					serverInformation = new ServerInformation(connection);
				}
			}
		}

		/// <summary>
		/// Opens on a worker thread; OpenAsyncCompleted is raised there, with Cancelled set when
		/// OpenAsyncCancel was called meanwhile.
		/// </summary>
		public Task OpenAsync()
		{
			cancelRequested = false;
			isBusy = true;
			Task task = Task.Run(Open);
			task.ContinueWith(t =>
			{
				isBusy = false;
				EventHandler<AsyncCompletedEventArgs> handler = OpenAsyncCompleted;
				if (handler != null)
				{
					handler(this, new AsyncCompletedEventArgs(t.Exception == null ? null : t.Exception.InnerException, cancelRequested, null));
				}
			});
			return task;
		}

		public void OpenAsyncCancel()
		{
			cancelRequested = true;
		}

		public IDbConnectionExtension LockIDbConnection(object owner)
		{
			Monitor.Enter(sync);
			return new LockedConnection(connection);
		}

		public void UnlockIDbConnection(IDbConnectionExtension connection)
		{
			Monitor.Exit(sync);
		}

		private class LockedConnection : IDbConnectionExtension
		{
			private readonly SqlConnection connection;

			public LockedConnection(SqlConnection connection)
			{
				this.connection = connection;
			}

			public IDbCommand CreateCommand()
			{
				return connection.CreateCommand();
			}
		}
	}
}

namespace Devart.SytaTor.Data
{
	/// <summary>
	/// A connection handed out by IDataConnectionSupport.LockIDbConnection.
	/// </summary>
	public interface IDbConnectionExtension
	{
		IDbCommand CreateCommand();
	}
}

namespace Devart.SytaTor.Utils
{
	public static class SqlQueryHelper
	{
		/// <summary>
		/// Runs the query and hands its reader to read; the reader is closed afterwards.
		/// </summary>
		public static void ExecuteReader(Devart.Data.SqlServer.SqlConnection connection, string commandText, Action<IDataReader> read)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = commandText;
				using (IDataReader reader = command.ExecuteReader())
				{
					read(reader);
				}
			}
		}
	}
}

namespace Devart.SytaTor.Common.SqlServer
{
	[Flags]
	public enum ConnectionCreationOptions
	{
		None = 0,

		/// <summary>
		/// The connection is not listed among the open connections (error reports).
		/// </summary>
		SuppressConnectionEvents = 1
	}
}
