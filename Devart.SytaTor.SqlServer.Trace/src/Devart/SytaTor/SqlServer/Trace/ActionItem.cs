/*
 * Wraps an ActionDescriptor as a checkable list entry. The constructor keeps the descriptor, shows
 * its name through the localizer and copies its description. Matching against template XmlActions
 * or other descriptors is handed to the wrapped descriptor.
 */
namespace Devart.SytaTor.SqlServer.Trace
{
	using System;
	using Devart;
	using Devart.SytaTor.SqlServer.Trace.Template;

	internal class ActionItem
	{
		private ActionDescriptor action;

		private bool isChecked;

		private string name;

		private string description;

		public bool Checked
		{
			get
			{
				return isChecked;
			}
			set
			{
				isChecked = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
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

		/// <summary>
		/// Gives back the wrapped descriptor itself, so callers can reach the descriptor behind an
		/// item. A null item throws NullReferenceException rather than returning null.
		/// </summary>
		public static explicit operator ActionDescriptor(ActionItem au)
		{
			return au.action;
		}

		public ActionItem(ActionDescriptor action, ITextLocalizer formatter)
		{
			Guard.ArgumentNotNull(action, "action");
			this.action = action;
			Name = formatter.FormatName(this.action.Name);
			Description = this.action.Description;
		}

		public override string ToString()
		{
			return Name;
		}

		public bool MatchesXmlAction(XmlAction a)
		{
			return action.iRgK(a);
		}

		public bool IsAction(ActionDescriptor a)
		{
			return action.Equals(a);
		}
	}
}
