// Stand-in for the maker's SQL Server ADO.NET provider: commands and their @name parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Devart.Data.SqlServer
{
	public class SqlCommand : DbCommand
	{
		private SqlConnection connection;
		private readonly SqlParameterCollection parameters = new SqlParameterCollection();

		public SqlCommand()
		{
		}

		public SqlCommand(string commandText, SqlConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		public override string CommandText { get; set; }

		public override int CommandTimeout { get; set; } = 30;

		public override CommandType CommandType { get; set; } = CommandType.Text;

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new SqlConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		public new SqlParameterCollection Parameters
		{
			get { return parameters; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = (SqlConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		protected override DbTransaction DbTransaction { get; set; }

		/// <summary>
		/// Does nothing here. The real command asks the server to stop a running command, but in
		/// this stub a command has already run to completion before the call returns.
		/// </summary>
		public override void Cancel()
		{
		}

		public override void Prepare()
		{
		}

		public new SqlParameter CreateParameter()
		{
			return new SqlParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		public new SqlDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new SqlDataReader ExecuteReader(CommandBehavior behavior)
		{
			XEventsServer.BatchResult result = Run();
			return new SqlDataReader(result, (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		public override int ExecuteNonQuery()
		{
			return Run().RecordsAffected;
		}

		public override object ExecuteScalar()
		{
			XEventsServer.BatchResult result = Run();
			return result.Sets.Count > 0 && result.Sets[0].Rows.Count > 0 ? result.Sets[0].Rows[0][0] : null;
		}

		private XEventsServer.BatchResult Run()
		{
			if (connection == null || connection.State != ConnectionState.Open)
				throw new InvalidOperationException("Connection must be opened.");
			// Unlike the real provider, the batch goes to an in-process server object, and
			// CommandType, CommandTimeout and the transaction are never consulted.
			return connection.Server.Execute(connection, CommandText ?? string.Empty, parameters.Items);
		}
	}

	public class SqlParameter : DbParameter
	{
		public SqlParameter()
		{
		}

		public SqlParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		/// <summary>
		/// DbType is only a stored value here and is never inferred from Value, as it is in the
		/// real parameter; ResetDbType sets it to String rather than returning to inference.
		/// </summary>
		public override DbType DbType { get; set; }

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public override bool IsNullable { get; set; }

		public override string ParameterName { get; set; }

		public override int Size { get; set; }

		public override string SourceColumn { get; set; }

		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		public override object Value { get; set; }

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}

	public class SqlParameterCollection : DbParameterCollection
	{
		internal readonly List<SqlParameter> Items = new List<SqlParameter>();

		public override int Count { get { return Items.Count; } }

		public override object SyncRoot { get { return ((ICollection)Items).SyncRoot; } }

		public SqlParameter Add(string parameterName, object value)
		{
			SqlParameter parameter = new SqlParameter(parameterName, value);
			Items.Add(parameter);
			return parameter;
		}

		public override int Add(object value)
		{
			Items.Add((SqlParameter)value);
			return Items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear()
		{
			Items.Clear();
		}

		public override bool Contains(object value)
		{
			return Items.Contains(value as SqlParameter);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)Items).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return Items.IndexOf(value as SqlParameter);
		}

		public override int IndexOf(string parameterName)
		{
			return Items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			Items.Insert(index, (SqlParameter)value);
		}

		public override void Remove(object value)
		{
			Items.Remove(value as SqlParameter);
		}

		public override void RemoveAt(int index)
		{
			Items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			Items.RemoveAt(IndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index)
		{
			return Items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return Items[IndexOf(parameterName)];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			Items[index] = (SqlParameter)value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			Items[IndexOf(parameterName)] = (SqlParameter)value;
		}
	}
}
