/*
 * A checkable list item that wraps an ActionDescriptor, with a localized display name and the
 * descriptor's description. ToString returns the display name, the lookup methods forward to the
 * descriptor, and an explicit cast returns the wrapped descriptor.
 */
using Devart;

namespace TraceTemplate
{
	internal class TraceActionItem
	{
		private ActionDescriptor action;
		private bool isChecked;
		private string name;
		private string description;

		public static explicit operator ActionDescriptor(TraceActionItem item)
		{
			// Casting a null item throws NullReferenceException here.
			return item.action;
		}

		public TraceActionItem(ActionDescriptor action, ITextLocalizer localizer)
		{
			Guard.ArgumentNotNull(action, "action");
			this.action = action;
			this.Name = localizer.FormatName(this.action.Name);
			this.Description = this.action.Description;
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


		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			private set
			{
				description = value;
			}
		}

		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Returns the raw descriptor name, not the localized Name; FindActionItem matches on these
		/// raw values.
		/// </summary>
		public string GetActionName()
		{
			return action.Name;
		}

		public string GetPackageName()
		{
			return action.GetPackageName();
		}

		public string GetModuleId()
		{
			return action.GetModuleId();
		}
	}
}
