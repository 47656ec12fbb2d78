using System;
using System.Text;
using Devart.SytaTor.SqlServer.Trace;
using EventLog;

namespace Devart.SytaTor.SqlServer.Trace.Filter
{
	/// <summary>
	/// An operator node of a predicate expression.
	/// </summary>
	internal class OperatorPredicate : IPredicateDeclaration
	{
		private readonly PredicateOperatorName name;

		public OperatorPredicate(PredicateOperatorName name)
		{
			this.name = name;
		}

		public static explicit operator PredicateOperatorName(OperatorPredicate predicate)
		{
			return predicate.name;
		}

		/// <summary>
		/// The keywords of an Extended Events predicate: AND, OR, NOT, AND NOT, OR NOT.
		/// </summary>
		internal static string GetText(PredicateOperatorName name)
		{
			switch (name)
			{
				case PredicateOperatorName.And:
					return "AND";
				case PredicateOperatorName.Or:
					return "OR";
				case PredicateOperatorName.Not:
					return "NOT";
				case PredicateOperatorName.AndNot:
					return "AND NOT";
				default:
					return "OR NOT";
			}
		}

		public override string ToString()
		{
			return GetText(name);
		}

		void IPredicateDeclaration.ToString(StringBuilder builder)
		{
			builder.Append(GetText(name));
		}
	}

	/// <summary>
	/// A comparison node: an event column or a predicate source, a comparator and a value.
	/// </summary>
	internal class ComparePredicate : IPredicateDeclaration
	{
		public ComparePredicate(IPredicateDeclaration source, Comparator comparator, PredicateValue value)
		{
			Guard.ArgumentNotNull(source, "source");
			Guard.ArgumentNotNull(comparator, "comparator");
			Guard.ArgumentNotNull(value, "value");
			Source = source;
			Comparator = comparator;
			Value = value;
		}

		/// <summary>
		/// A ColumnDefinition or a PredicateSource.
		/// </summary>
		public IPredicateDeclaration Source { get; private set; }

		public Comparator Comparator { get; private set; }

		public PredicateValue Value { get; private set; }

		void IPredicateDeclaration.ToString(StringBuilder builder)
		{
			Comparator.AppendExpression(builder, Source, Value);
		}
	}

	/// <summary>
	/// The operator cell of a filter row; Empty is the row without an operator.
	/// </summary>
	internal class FilterOperator
	{
		public static readonly FilterOperator Empty = new FilterOperator();

		private readonly PredicateOperatorName? name;

		private FilterOperator()
		{
		}

		public FilterOperator(PredicateOperatorName name)
		{
			this.name = name;
		}

		public static bool IsSet(FilterOperator filterOperator)
		{
			return filterOperator != null && filterOperator.name.HasValue;
		}

		/// <summary>
		/// Reads a PredicateOperatorName member name, as templates and documents store it.
		/// </summary>
		public static PredicateOperatorName ParseName(string name)
		{
			return (PredicateOperatorName)Enum.Parse(typeof(PredicateOperatorName), name, true);
		}

		public static explicit operator PredicateOperatorName(FilterOperator filterOperator)
		{
			if (!IsSet(filterOperator))
			{
				throw new InvalidCastException("The filter operator is empty.");
			}
			return filterOperator.name.Value;
		}

		public override bool Equals(object obj)
		{
			FilterOperator other = obj as FilterOperator;
			return other != null && other.name == name;
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public override string ToString()
		{
			return name.HasValue ? OperatorPredicate.GetText(name.Value) : string.Empty;
		}
	}

	/// <summary>
	/// The source cell of a filter row: a predicate source or a column of the row's event.
	/// </summary>
	internal class FilterSourceItem
	{
		private readonly PredicateSource source;
		private readonly ColumnDefinition column;

		public FilterSourceItem(PredicateSource source, ITextLocalizer localizer)
		{
			Guard.ArgumentNotNull(source, "source");
			Guard.ArgumentNotNull(localizer, "localizer");
			this.source = source;
			Name = source.ShowPackName ? source.PackageName + "." + localizer.FormatName(source.Name) : localizer.FormatName(source.Name);
		}

		public FilterSourceItem(ColumnDefinition column, ITextLocalizer localizer)
		{
			Guard.ArgumentNotNull(column, "column");
			Guard.ArgumentNotNull(localizer, "localizer");
			this.column = column;
			Name = localizer.FormatName(column.Name);
		}

		public string Name { get; private set; }

		/// <summary>
		/// Null for a column of a template that names no type.
		/// </summary>
		public EventTypeInfo GetDataType()
		{
			return source != null ? source.Type : column.GetDataType();
		}

		/// <summary>
		/// Null when the item is a column.
		/// </summary>
		public static explicit operator PredicateSource(FilterSourceItem item)
		{
			return item == null ? null : item.source;
		}

		/// <summary>
		/// Null when the item is a predicate source.
		/// </summary>
		public static explicit operator ColumnDefinition(FilterSourceItem item)
		{
			return item == null ? null : item.column;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The comparator cell of a filter row.
	/// </summary>
	internal class ComparatorItem
	{
		private readonly Comparator comparator;

		public ComparatorItem(Comparator comparator, ITextLocalizer localizer)
		{
			Guard.ArgumentNotNull(comparator, "comparator");
			Guard.ArgumentNotNull(localizer, "localizer");
			this.comparator = comparator;
			// Built-in operators ("=", "<>" ...) are shown as they are.
			Name = comparator.PackageName == null ? comparator.Name : (comparator.ShowPackName ? comparator.PackageName + "." : string.Empty) + localizer.FormatName(comparator.Name);
		}

		public string Name { get; private set; }

		public static explicit operator Comparator(ComparatorItem item)
		{
			return item == null ? null : item.comparator;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// A row of the Filters page: "[Operator] Source Comparator Pattern" for an event (or all events).
	/// </summary>
	internal class EventFilter
	{
		private bool valid;

		public EventItem Event { get; set; }

		public FilterOperator Operator { get; set; }

		public FilterSourceItem Source { get; set; }

		public ComparatorItem Comparator { get; set; }

		public string Pattern { get; set; }

		/// <summary>
		/// The result of the last Validate.
		/// </summary>
		public bool IsValid()
		{
			return valid;
		}

		/// <summary>
		/// Checks the row; isFirst tells whether it opens its event's predicate, which then may carry
		/// only NOT, while every later row needs AND, OR, AND NOT or OR NOT to join it to the one before.
		/// </summary>
		public bool Validate(bool isFirst, out string errorCaption, out string errorText)
		{
			errorCaption = null;
			errorText = null;
			if (Event == null)
			{
				errorCaption = "Event";
				errorText = "Select the event the filter is for.";
			}
			else if (isFirst && FilterOperator.IsSet(Operator) && (PredicateOperatorName)Operator != PredicateOperatorName.Not)
			{
				errorCaption = "Operator";
				errorText = string.Format("The '{0}' operator can not be first.", Operator);
			}
			else if (!isFirst && (!FilterOperator.IsSet(Operator) || (PredicateOperatorName)Operator == PredicateOperatorName.Not))
			{
				errorCaption = "Operator";
				errorText = "The condition must follow an AND, OR, AND NOT or OR NOT operator.";
			}
			else if (Source == null)
			{
				errorCaption = "Source";
				errorText = "Select the field the filter compares.";
			}
			else if (Comparator == null)
			{
				errorCaption = "Comparator";
				errorText = "Select the comparison operator.";
			}
			else if (string.IsNullOrEmpty(Pattern))
			{
				errorCaption = "Pattern";
				errorText = "Enter the value to compare with.";
			}
			else if (Source.GetDataType() != null && ((Trace.Comparator)Comparator).Type != null && !EventTypeInfo.AreCompatible(Source.GetDataType(), ((Trace.Comparator)Comparator).Type))
			{
				errorCaption = "Comparator";
				errorText = "The comparator and the source must have the same data type.";
			}
			valid = errorText == null;
			return valid;
		}
	}
}
