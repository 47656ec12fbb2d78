// Stand-in for the maker's SQL Server ADO.NET provider: the connection, talking to the in-process server stand-in.
using System;
using System.Data;
using System.Data.Common;

namespace Devart.Data.SqlServer
{
	public class SqlConnection : DbConnection
	{
		private string connectionString = string.Empty;
		private ConnectionState state = ConnectionState.Closed;

		public SqlConnection()
		{
		}

		public SqlConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		internal XEventsServer Server { get; private set; }

		/// <summary>The server-side session id (spid) of the open connection.</summary>
		internal int SessionId { get; private set; }

		internal string ApplicationName { get { return Setting("Application Name"); } }

		internal string UserName
		{
			get
			{
				string user = Setting("User ID");
				return string.IsNullOrEmpty(user) ? Environment.UserDomainName + "\\" + Environment.UserName : user;
			}
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value ?? string.Empty; }
		}

		public override string Database
		{
			get { return Setting("Initial Catalog", "Database") ?? "master"; }
		}

		public override string DataSource
		{
			get { return Setting("Data Source", "Server") ?? string.Empty; }
		}

		public override string ServerVersion
		{
			get
			{
				if (state != ConnectionState.Open)
					throw new InvalidOperationException("Connection is not opened.");
				return XEventsServer.Version;
			}
		}

		public override ConnectionState State
		{
			get { return state; }
		}

		public override void Open()
		{
			if (state == ConnectionState.Open)
				throw new InvalidOperationException("Connection is already opened.");
			if (string.IsNullOrEmpty(DataSource))
				throw new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found.");
			// Opening does no network login here: the data source only selects an in-process
			// server object, which hands out the session number.
			Server = XEventsServer.Get(DataSource);
			SessionId = Server.NextSessionId();
			state = ConnectionState.Open;
			OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
		}

		public override void Close()
		{
			if (state == ConnectionState.Closed)
				return;
			state = ConnectionState.Closed;
			OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
		}

		/// <summary>
		/// The real connection switches its current database here, but the stub refuses. Database
		/// is only read from the connection string and defaults to master.
		/// </summary>
		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public new SqlCommand CreateCommand()
		{
			return new SqlCommand(null, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			throw new NotSupportedException("The SQL Server stand-in runs without transactions.");
		}

		private string Setting(params string[] keys)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			object value;
			foreach (string key in keys)
			{
				if (builder.TryGetValue(key, out value))
					return Convert.ToString(value);
			}
			return null;
		}
	}

	/// <summary>An error the server reports.</summary>
	public class SqlException : DbException
	{
		public SqlException(string message)
			: base(message)
		{
		}

		public SqlException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
