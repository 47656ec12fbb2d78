// Stand-in for the vendor IDE shell (Devart.Shell): option groups and the options service.
using System;
using System.Collections.Generic;

namespace Devart.Shell.Config
{
	/// <summary>A named group of options with default values; a value set explicitly overrides the default.</summary>
	public class OptionGroup
	{
		private readonly Dictionary<string, object> defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public string Name { get; set; }

		public void AddOption(string name, object defaultValue)
		{
			defaults[name] = defaultValue;
		}

		public void ChangeDefaultValue(string name, object defaultValue)
		{
			if (!defaults.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("The option '{0}' is not defined in the group '{1}'.", name, Name), "name");
			}
			defaults[name] = defaultValue;
		}

		public bool IsOptionSupported(string name)
		{
			return defaults.ContainsKey(name);
		}

		public object GetValue(string name)
		{
			object value;
			return values.TryGetValue(name, out value) ? value : defaults[name];
		}

		public void SetValue(string name, object value)
		{
			if (!defaults.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("The option '{0}' is not defined in the group '{1}'.", name, Name), "name");
			}
			values[name] = value;
		}

		/// <summary>Drops the values set, so every option has its default value.</summary>
		public virtual void SetDefaults()
		{
			values.Clear();
		}
	}

	public class OptionsService
	{
		private readonly Dictionary<string, OptionGroup> groups = new Dictionary<string, OptionGroup>(StringComparer.OrdinalIgnoreCase);

		public OptionsService()
		{
			RegisterOptionGroup(new Devart.Shell.Studio.StudioShellOptionGroup());
			RegisterOptionGroup(new Devart.Shell.RestoreDocumentsOptionGroup());
		}

		/// <summary>Registers a group under the name of its OptionGroupAttribute (replacing a group of that name) and sets its defaults.</summary>
		public void RegisterOptionGroup(OptionGroup group)
		{
			OptionGroupAttribute attribute = (OptionGroupAttribute)Attribute.GetCustomAttribute(group.GetType(), typeof(OptionGroupAttribute));
			if (attribute != null)
			{
				group.Name = attribute.Name;
			}
			group.SetDefaults();
			groups[group.Name] = group;
		}

		public OptionGroup GetOptionGroup(string name)
		{
			OptionGroup group;
			return groups.TryGetValue(name, out group) ? group : null;
		}
	}
}

namespace Devart.Shell
{
	/// <summary>Options of restoring documents on start.</summary>
	[OptionGroup(Name = "RestoreDocuments")]
	public class RestoreDocumentsOptionGroup : Devart.Shell.Config.OptionGroup
	{
		public RestoreDocumentsOptionGroup()
		{
			AddOption("RestoreOpenDocuments", false);
			AddOption("ActivateLastActiveWindow", true);
			AddOption("RestorableFileTypes", "sql");
		}
	}
}

namespace Devart.Shell.Studio
{
	/// <summary>General options of the studio shell.</summary>
	[OptionGroup(Name = "Shell")]
	public class StudioShellOptionGroup : Devart.Shell.Config.OptionGroup
	{
		public StudioShellOptionGroup()
		{
			AddOption("CheckUpdatesOnStartup", false);
			AddOption("EnableMainFormSkin", false);
			AddOption("UseEncodingFileDialog", false);
		}
	}
}
