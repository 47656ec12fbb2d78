// Stand-in for the maker's SQL Server ADO.NET provider: readers over the result sets the server stand-in computed.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Devart.Data.SqlServer
{
	/// <summary>Reader base with the by-name getters; null values read as null strings.</summary>
	public abstract class DbDataReaderBase : DbDataReader
	{
		private readonly XEventsServer.BatchResult result;
		private readonly SqlConnection closeWith;
		private int set;
		private int row = -1;
		private bool closed;

		internal DbDataReaderBase(XEventsServer.BatchResult result, SqlConnection closeWith)
		{
			this.result = result;
			this.closeWith = closeWith;
		}

		private XEventsServer.ResultSet Current
		{
			get { return set < result.Sets.Count ? result.Sets[set] : XEventsServer.ResultSet.Empty; }
		}

		public string GetString(string name)
		{
			return GetString(GetOrdinal(name));
		}

		public Guid GetGuid(string name)
		{
			return GetGuid(GetOrdinal(name));
		}

		public override object this[int ordinal] { get { return GetValue(ordinal); } }

		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

		public override int Depth { get { return 0; } }

		public override int FieldCount { get { return Current.Names.Length; } }

		public override bool HasRows { get { return Current.Rows.Count > 0; } }

		public override bool IsClosed { get { return closed; } }

		public override int RecordsAffected { get { return result.RecordsAffected; } }

		public override bool Read()
		{
			if (closed || row + 1 >= Current.Rows.Count)
			{
				row = Current.Rows.Count;
				return false;
			}
			row++;
			return true;
		}

		public override bool NextResult()
		{
			row = -1;
			return ++set < result.Sets.Count;
		}

		public override void Close()
		{
			closed = true;
			if (closeWith != null)
				closeWith.Close();
		}

		public override object GetValue(int ordinal)
		{
			if (row < 0 || row >= Current.Rows.Count)
				throw new InvalidOperationException("Invalid attempt to read when no data is present.");
			return Current.Rows[row][ordinal];
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override bool IsDBNull(int ordinal)
		{
			return GetValue(ordinal) is DBNull;
		}

		public override string GetName(int ordinal)
		{
			return Current.Names[ordinal];
		}

		public override int GetOrdinal(string name)
		{
			int index = Array.IndexOf(Current.Names, name);
			if (index < 0)
				index = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
				throw new IndexOutOfRangeException(name);
			return index;
		}

		public override Type GetFieldType(int ordinal)
		{
			return Current.Types[ordinal];
		}

		public override string GetDataTypeName(int ordinal)
		{
			// Gives the .NET type name, such as Int32, where the real reader gives the server's
			// type name, such as int.
			return GetFieldType(ordinal).Name;
		}

		public override string GetString(int ordinal)
		{
			object value = GetValue(ordinal);
			return value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public override Guid GetGuid(int ordinal)
		{
			object value = GetValue(ordinal);
			if (value is Guid)
				return (Guid)value;
			// Byte arrays and strings are turned into a Guid here, where the real reader throws
			// InvalidCastException for a column that holds no Guid.
			byte[] bytes = value as byte[];
			return bytes != null ? new Guid(bytes) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// These getters pass any value through Convert, so the string 5 read by GetInt32 gives 5.
		/// The real reader throws InvalidCastException on a type mismatch.
		/// </summary>
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture); }

		/// <summary>
		/// Streaming reads and the schema table are refused here, unlike the real reader.
		/// </summary>
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			throw new NotSupportedException();
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			throw new NotSupportedException();
		}

		public override IEnumerator GetEnumerator()
		{
			return new DbEnumerator(this);
		}

		public override DataTable GetSchemaTable()
		{
			throw new NotSupportedException();
		}
	}

	public class SqlDataReader : DbDataReaderBase
	{
		internal SqlDataReader(XEventsServer.BatchResult result, SqlConnection closeWith)
			: base(result, closeWith)
		{
		}
	}
}
