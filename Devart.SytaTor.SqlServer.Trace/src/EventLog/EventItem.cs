/*
 * Wraps an EventDefinition as a checkable list entry with a localized name and keyword, the raw
 * system name and the channel. Items sort by system name. A shared AnyEvent sentinel stands for
 * all events. It is built by the private constructor with placeholder names and has no wrapped
 * event, so the description and package accessors check for it before touching the event.
 */
#region Using Directives

using System;
using System.ComponentModel;

#endregion

namespace EventLog
{
	class EventItem : IComparable
	{
	
		private EventItem()
		{
			this.Name = "<All>";
			this.SystemName = "<All>";
		}


		public bool Checked
		{
			get
			{
				return this.isChecked;
			}
			set
			{
				this.isChecked = value;
			}
		}
		bool isChecked;

		public string Name
		{
			get
			{
				return this.name;
			}
			private set
			{
				this.name = value;
			}
		}
		string name;


		public string SystemName
		{
			get
			{
				return this.systemName;
			}
			private set
			{
				this.systemName = value;
			}
		}
		string systemName;


		public string Keyword
		{
			get
			{
				return this.keyword;
			}
			private set
			{
				this.keyword = value;
			}
		}
		string keyword;

		public string Channel
		{
			get
			{
				return this.channel;
			}
			private set
			{
				this.channel = value;
			}
		}
		string channel;



		EventDefinition wrappedEvent;
		public static explicit operator EventDefinition(EventItem item)
		{
			// A null item casts to null, and AnyEvent casts to null too, since its wrappedEvent is
			// never set.
			if (item == null)
			{
				return null;
			}
			return item.wrappedEvent;
		}


		public EventItem(EventDefinition traceEvent, ITextLocalizer formatter)
		{
			Devart.Guard.ArgumentNotNull(traceEvent, "e");
			Devart.Guard.ArgumentNotNull(formatter, "formatter");
			this.wrappedEvent = traceEvent;
			this.Name = formatter.FormatName(this.wrappedEvent.Name);
			this.SystemName = this.wrappedEvent.Name;
			// A null or empty keyword becomes the literal "General", which is not passed through
			// the formatter.
			if (String.IsNullOrEmpty(this.wrappedEvent.Keyword))
			{
				this.Keyword = "General";
			}
			else
			{
				this.Keyword = formatter.FormatName(this.wrappedEvent.Keyword);
			}
			this.Channel = this.wrappedEvent.Channel;
		}

		public int CompareTo(object obj)
		{
			EventItem other = obj as EventItem;
			if (other == null)
			{
				// Null or a non-EventItem throws instead of sorting first or last.
				throw new InvalidOperationException();
			}

			// Ordinal comparison is case-sensitive by code point, so "B" sorts before "a".
			return String.Compare(this.SystemName, other.SystemName, StringComparison.Ordinal);
		}


		internal string GetDescription()
		{
			// This is a reference check against the single sentinel instance.
			if (this == AnyEvent)
			{ return string.Empty; }
			return this.wrappedEvent.Description;
		}

		internal string GetModuleIdOfPackage()
		{
			if (this == AnyEvent)
			{ return null; }
			return this.wrappedEvent.GetPackage().ModuleId;
		}

		internal string GetPackageName()
		{
			if (this == AnyEvent)
			{ return string.Empty; }
			return this.wrappedEvent.GetPackage().Name;
		}

		public static EventItem AnyEvent = new EventItem();


		public override string ToString()
		{
			return this.Name;
		}
	}
}
