/*
 * Wraps either an event's column definition or a global action as one selectable item. Each item
 * holds a raw name, a formatted event caption, a formatted column caption, a description and a
 * data kind. It keeps the wrapped object so it can tell which event or action it came from. An
 * explicit cast turns an item into a ColumnInfo built from the raw name, the current column
 * caption and the kind.
 */
using Devart;
using Devart.SytaTor.SqlServer.Trace;

namespace EventColumns
{
	internal class EventColumnItem
	{
		/// <summary>
		/// Holds an EventDefinition or an ActionDescriptor, depending on which constructor ran;
		/// IsActionSource, GetEventDescription and the IsSame methods all rely on its runtime type.
		/// </summary>
		private object source;
		private string description;
		private string name;
		private EventTypeInfo columnKind;
		private string eventName;
		private string column;

		public EventColumnItem(EventDefinition e, ColumnDefinition column, ITextLocalizer formatter)
		{
			Guard.ArgumentNotNull(e, "e");
			Guard.ArgumentNotNull(column, "column");
			Guard.ArgumentNotNull(formatter, "formatter");
			this.source = e;
			this.columnKind = column.GetDataType();
			this.name = column.Name;
			this.Event = formatter.FormatName(e.Name);
			this.Column = formatter.FormatName(column.Name);
			this.description = column.Description;
		}

		public EventColumnItem(ActionDescriptor act, ITextLocalizer formatter)
		{
			Guard.ArgumentNotNull(act, "act");
			Guard.ArgumentNotNull(formatter, "formatter");
			this.source = act;
			this.columnKind = act.GetDataType();
			this.name = act.Name;
			// Actions have no owning event, so their items are grouped under this fixed caption,
			// which is not passed through the formatter.
			this.Event = "Global Fields";
			this.Column = formatter.FormatName(act.Name);
			this.description = act.Description;
		}

		public static explicit operator ColumnInfo(EventColumnItem item)
		{
			Guard.ArgumentNotNull(item, "model");
			// The raw name goes in together with Column, which is the formatted caption or
			// whatever value was later assigned through its public setter.
			return new ColumnInfo(item.name, item.Column, item.columnKind);
		}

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

		public bool IsActionSource()
		{
			return this.source is ActionDescriptor;
		}

		public string GetName()
		{
			return name;
		}

		public string GetDescription()
		{
			return description;
		}

		public EventTypeInfo GetColumnKind()
		{
			return columnKind;
		}

		public string GetEventDescription()
		{
			var definition = this.source as EventDefinition;
			if (definition == null)
				return string.Empty;
			return definition.Description;
		}

		/// <summary>
		/// Only event sources are compared: if other wraps an action, the cast yields null and the
		/// result is false, even when both items wrap the same action.
		/// </summary>
		public bool IsSameSource(EventColumnItem other)
		{
			if (other == null)
				return false;
			return this.IsSameEvent(other.source as EventDefinition);
		}

		/// <summary>
		/// A reference match is checked first, then Equals; an item that wraps an action never
		/// matches an event.
		/// </summary>
		public bool IsSameEvent(EventDefinition other)
		{
			if (other == null)
				return false;
			if (this.source == other)
				return true;
			var definition = this.source as EventDefinition;
			if (definition == null)
				return false;
			return definition.Equals(other);
		}

		public bool IsSameAction(ActionDescriptor other)
		{
			if (other == null)
				return false;
			if (this.source == other)
				return true;
			var action = this.source as ActionDescriptor;
			if (action == null)
				return false;
			return action.Equals(other);
		}
	}
}
