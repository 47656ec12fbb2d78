/*
 * Wraps an ActionMetadata.ActionInfo as a checkable list entry whose display name comes from a
 * NameFormatter. The raw action name, wrapped text and module id are read straight from the
 * wrapped action, and the explicit cast hands back the wrapped action itself.
 */
#region Using Directives

using System.ComponentModel;

using System.Xml;
#endregion

namespace ActionMenu
{	
	internal class ActionItem
	{
		private ActionMetadata.ActionInfo wrappedAction = null;

		public static explicit operator ActionMetadata.ActionInfo(ActionItem item)
		{
			return item.wrappedAction;
		}

		public ActionItem(ActionMetadata.ActionInfo action, Formatting.NameFormatter formatter)
		{
			Devart.Guard.ArgumentNotNull(action, "action");
			wrappedAction = action;
			// Name is formatted once, here. GetActionName returns the unformatted name from the
			// wrapped action, so the two can differ.
			this.Name = formatter.FormatName(this.wrappedAction.Name);
			this.Description = this.wrappedAction.Description;
		}

		bool isChecked;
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

		string name;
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

		string description;
		public string Description
		{
			get
			{
				return this.description;
			}
			private set
			{
				this.description = value;
			}
		}

		/// <summary>
		/// Default string rendering shows the formatted name, not the raw action name.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		public string GetActionName()
		{
			return this.wrappedAction.Name;
		}

		public string GetWrappedActionText()
		{
			return this.wrappedAction.GetWrappedText();
		}

		public string GetModuleId()
		{
			return this.wrappedAction.ModuleId;
		}
	}
}
