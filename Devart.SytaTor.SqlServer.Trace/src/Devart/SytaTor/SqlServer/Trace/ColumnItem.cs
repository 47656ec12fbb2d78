/*
 * Models one selectable column row. The row comes either from an event's column definition or from
 * an action shown as a global field. It keeps the raw name for matching and localized names for
 * display. The stored source decides IsGlobalField, the event description and the event or action
 * membership tests. An explicit conversion turns a row into a ColumnInfo.
 */
namespace Devart.SytaTor.SqlServer.Trace
{
	using System;
	using Devart;

	internal class ColumnItem
	{
		private object source;

		private string description;

		private string columnName;

		private EventTypeInfo dataType;

		private string eventName;

		private string column;

		public string Event
		{
			get
			{
				return eventName;
			}
			private set
			{
				eventName = value;
			}
		}

		public string Column
		{
			get
			{
				return column;
			}
			set
			{
				column = value;
			}
		}

		public static explicit operator ColumnInfo(ColumnItem model)
		{
			Guard.ArgumentNotNull(model, "model");
			// Uses the current Column text as the display name, so a Column value changed through
			// its public setter carries over.
			return new ColumnInfo(model.columnName, model.Column, model.dataType);
		}

		public ColumnItem(EventDefinition e, ColumnDefinition column, ITextLocalizer formatter)
		{
			Guard.ArgumentNotNull(e, "e");
			Guard.ArgumentNotNull(column, "column");
			Guard.ArgumentNotNull(formatter, "formatter");
			source = e;
			dataType = column.GetDataType();
			columnName = column.Name;
			Event = formatter.FormatName(e.Name);
			Column = formatter.FormatName(column.Name);
			description = column.Description;
		}

		public ColumnItem(ActionDescriptor act, ITextLocalizer formatter)
		{
			Guard.ArgumentNotNull(act, "act");
			Guard.ArgumentNotNull(formatter, "formatter");
			source = act;
			dataType = act.GetDataType();
			columnName = act.Name;
			// Every action-based row is grouped under the same fixed event label.
			Event = "Global Fields";
			Column = formatter.FormatName(act.Name);
			description = act.Description;
		}

		public bool IsGlobalField()
		{
			return source is ActionDescriptor;
		}

		public string GetColumnName()
		{
			return columnName;
		}

		public string GetDescription()
		{
			return description;
		}

		public EventTypeInfo GetDataType()
		{
			return dataType;
		}

		public string GetEventDescription()
		{
			EventDefinition traceEvent = source as EventDefinition;
			if (traceEvent == null)
			{
				// Global fields have no event, so they give an empty description.
				return string.Empty;
			}
			return traceEvent.Description;
		}

		public bool HasSameEvent(ColumnItem other)
		{
			if (other == null)
			{
				return false;
			}
			// When other is a global field, the cast gives null and the result is false.
			return BelongsToEvent(other.source as EventDefinition);
		}

		public bool BelongsToEvent(EventDefinition e)
		{
			if (e == null)
			{
				return false;
			}
			// Same-instance sources match at once. Otherwise the source must be of the same kind
			// and pass its Equals.
			if (source == (object)e)
			{
				return true;
			}
			EventDefinition traceEvent = source as EventDefinition;
			if (traceEvent == null)
			{
				return false;
			}
			return traceEvent.Equals(e);
		}

		public bool BelongsToAction(ActionDescriptor a)
		{
			if (a == null)
			{
				return false;
			}
			if (source == (object)a)
			{
				return true;
			}
			ActionDescriptor action = source as ActionDescriptor;
			if (action == null)
			{
				return false;
			}
			return action.Equals(a);
		}
	}
}
