/*
 * Describes one trace column by its raw name, its display name and an optional type. Equality, the
 * hash and the comparison with a ColumnItem all use the raw name, compared ordinally, and never
 * the display name.
 */
namespace Devart.SytaTor.SqlServer.Trace
{
	using System;
	using Devart;

	internal class ColumnInfo
	{
		private string name;

		private EventTypeInfo dataType;

		private string displayName;

		public string Name
		{
			get
			{
				return displayName;
			}
			private set
			{
				displayName = value;
			}
		}

		public ColumnInfo(string name, ITextLocalizer formatter)
		{
			Guard.ArgumentNotNullOrEmpty(name, "name");
			Guard.ArgumentNotNull(formatter, "formatter");
			this.name = name;
			Name = formatter.FormatName(this.name);
		}

		public ColumnInfo(string name, string displayName, EventTypeInfo datatype)
		{
			Guard.ArgumentNotNullOrEmpty(name, "name");
			Guard.ArgumentNotNull(displayName, "displayName");
			this.name = name;
			Name = displayName;
			dataType = datatype;
		}

		public string GetName()
		{
			return name;
		}

		public EventTypeInfo GetDataType()
		{
			return dataType;
		}

		/// <summary>
		/// Falls back to string when there is no type info or GetClrType returns null, so the
		/// result is never null.
		/// </summary>
		public Type GetValueType()
		{
			if (dataType == null)
			{
				return typeof(string);
			}
			Type netType = dataType.GetClrType();
			if (netType == null)
			{
				return typeof(string);
			}
			return netType;
		}

		/// <summary>
		/// Two nulls are equal and one null is unequal. Otherwise the ColumnItem's raw column name
		/// is compared ordinally, so "Duration" and "duration" differ.
		/// </summary>
		public static bool operator ==(ColumnItem left, ColumnInfo right)
		{
			if ((object)left == null || (object)right == null)
			{
				return (object)left == (object)right;
			}
			return string.Equals(left.GetColumnName(), right.name, StringComparison.Ordinal);
		}

		public static bool operator !=(ColumnItem left, ColumnInfo right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Accepts either a ColumnItem, through the operator above, or another ColumnInfo. Any
		/// other object is unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			ColumnItem columnItem = obj as ColumnItem;
			if ((object)columnItem == null)
			{
				ColumnInfo columnInfo = obj as ColumnInfo;
				if ((object)columnInfo == null)
				{
					return false;
				}
				return string.Equals(columnInfo.name, name, StringComparison.Ordinal);
			}
			return columnItem == this;
		}

		public override int GetHashCode()
		{
			// Hashing the raw name keeps equal ColumnInfo instances in the same bucket. The
			// constructors reject a null or empty name, so name is never null here.
			return name.GetHashCode();
		}
	}
}
