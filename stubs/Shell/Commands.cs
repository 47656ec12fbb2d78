// Stand-in for the vendor IDE shell (Devart.Shell): commands, their handlers, command bars and UI contexts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devart.Shell
{
	public enum CommandBehaviour
	{
		Default,
		New
	}

	public enum CommandStatus
	{
		Unsupported,
		SupportedAndEnabled
	}

	public enum CommandBarType
	{
		MenuBar,
		Menu,
		SubMenu,
		Popup,
		ToolBar,
		StandardToolbar
	}

	public enum CommandBarControlType
	{
		Command,
		Button,
		Menu,
		DropDownButton,
		SplitDropDownButton,
		Combo,
		ComboBox,
		ComboEdit
	}

	[Flags]
	public enum CommandBarItemFlags
	{
		None = 0,
		BeginGroup = 1,
		BeginAGroup = BeginGroup
	}

	public interface ICommand
	{
		string Name { get; }
		string Text { get; }
		string ToolTip { get; }
		bool Enabled { get; set; }
		bool Visible { get; set; }
	}

	/// <summary>Invoke or update handler of a command; sets status to tell the caller the outcome.</summary>
	public delegate void CommandHandler(ICommand command, ref CommandStatus status, object instance);

	public interface ICommandService
	{
		void AddCommand(string name, string category, string group, string text, string toolTip, int imageId, CommandBehaviour behaviour);
		ICommand FindCommand(string name, string category);
		void InvokeCommand(ICommand command);
		CommandStatus InvokeCommand(ICommand command, object instance);
		void InvokeCommand(string name, string category, object instance);
	}

	public interface ICommandTarget
	{
		void RegisterCommandHandlers(string name, string category, CommandHandler invokeHandler, CommandHandler updateHandler = null);
		CommandStatus InvokeCommand(ICommand command, object instance);
	}

	public class ShellCommand : ICommand
	{
		public ShellCommand(string name, string category)
		{
			Name = name;
			Category = category;
			Enabled = true;
			Visible = true;
		}

		public string Name { get; private set; }
		public string Category { get; private set; }
		public string Text { get; set; }
		public string ToolTip { get; set; }
		public bool Enabled { get; set; }
		public bool Visible { get; set; }
		internal CommandHandler InvokeHandler;
		internal CommandHandler UpdateHandler;
		internal bool Added;
	}

	/// <summary>Keeps the commands and the handlers the product registers, and runs them.</summary>
	public class CommandService : ICommandService, ICommandTarget
	{
		private readonly List<ShellCommand> commands = new List<ShellCommand>();

		/// <summary>Starts with the shell's own commands.</summary>
		public CommandService()
		{
			StandardCommands.Register(this);
		}

		public IEnumerable<ICommand> Commands
		{
			get { return commands; }
		}

		public void AddCommand(string name, string category, string group, string text, string toolTip, int imageId, CommandBehaviour behaviour)
		{
			ShellCommand command = Find(name, category);
			if (command == null)
			{
				command = new ShellCommand(name, category);
				commands.Add(command);
			}
			command.Text = text;
			command.ToolTip = toolTip;
			command.Added = true;
		}

		public ICommand FindCommand(string name, string category)
		{
			return Find(name, category);
		}

		/// <summary>A handler may come before its command: the command is then added without text.</summary>
		public void RegisterCommandHandlers(string name, string category, CommandHandler invokeHandler, CommandHandler updateHandler = null)
		{
			ShellCommand command = Find(name, category);
			if (command == null)
			{
				command = new ShellCommand(name, category);
				commands.Add(command);
			}
			command.InvokeHandler = invokeHandler;
			command.UpdateHandler = updateHandler;
		}

		public void InvokeCommand(ICommand command)
		{
			InvokeCommand(command, null);
		}

		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			ShellCommand shellCommand = command as ShellCommand;
			if (shellCommand == null || shellCommand.InvokeHandler == null)
			{
				return CommandStatus.Unsupported;
			}
			CommandStatus status = CommandStatus.SupportedAndEnabled;
			shellCommand.InvokeHandler(command, ref status, instance);
			return status;
		}

		public void InvokeCommand(string name, string category, object instance)
		{
			ICommand command = FindCommand(name, category);
			if (command == null)
			{
				throw new InvalidOperationException(string.Format("The command '{0}' ({1}) is not registered.", name, category));
			}
			InvokeCommand(command, instance);
		}

		/// <summary>Runs the update handler, which sets Enabled/Visible of the command.</summary>
		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			ShellCommand shellCommand = command as ShellCommand;
			if (shellCommand == null || shellCommand.InvokeHandler == null)
			{
				return CommandStatus.Unsupported;
			}
			CommandStatus status = CommandStatus.SupportedAndEnabled;
			if (shellCommand.UpdateHandler != null)
			{
				shellCommand.UpdateHandler(command, ref status, instance);
			}
			return status;
		}

		private ShellCommand Find(string name, string category)
		{
			return commands.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.Category, category, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class CommandBar
	{
		public CommandBarType Type { get; set; }
		public string Name { get; set; }
		public string Text { get; set; }
		public string ParentName { get; set; }
		public int Index { get; set; }
		public bool Visible { get; set; }
	}

	public class CommandBarItem
	{
		public string CommandName { get; set; }
		public string Category { get; set; }
		public string BarName { get; set; }
		public int Index { get; set; }
		public CommandBarItemFlags Flags { get; set; }
	}

	public interface ICommandBarService
	{
		IList<CommandBar> Bars { get; }
		CommandBar FindBar(string name);
		IList<CommandBarItem> GetItems(string barName);
		void AddCommandBar(CommandBarType type, string name, string text, string parentName, int index, bool visible = true, string commandName = null, string category = null, Guid moduleId = default(Guid));
		void AddBarControl(CommandBarControlType type, string commandName, string category, string barName, int index, CommandBarItemFlags flags = CommandBarItemFlags.None);
		void AddBarControl(CommandBarControlType type, string commandName, string category, string barName, int index, string popupName);
		void AddBarComboBox(CommandBarControlType type, string commandName, string category, string barName, int index, int width, bool editable);
	}

	/// <summary>Keeps the bars and bar items the product adds, so a main window can build its menus and toolbars.</summary>
	public class CommandBarService : ICommandBarService
	{
		private readonly List<CommandBar> bars = new List<CommandBar>();
		private readonly List<CommandBarItem> items = new List<CommandBarItem>();

		/// <summary>Starts with the shell's own menus, which the product's bars and items refer to.</summary>
		public CommandBarService()
		{
			AddCommandBar(CommandBarType.MenuBar, "CRMainMenu", null, null, 0);
			AddCommandBar(CommandBarType.SubMenu, "CRFileMenu", "&File", "CRMainMenu", 100);
			AddCommandBar(CommandBarType.SubMenu, "CRFileNew", "&New", "CRFileMenu", 100);
			AddCommandBar(CommandBarType.SubMenu, "CREditMenu", "&Edit", "CRMainMenu", 200);
			AddCommandBar(CommandBarType.SubMenu, "CRViewMenu", "&View", "CRMainMenu", 300);
			AddCommandBar(CommandBarType.SubMenu, "CRToolsMenu", "&Tools", "CRMainMenu", 700);
			AddCommandBar(CommandBarType.SubMenu, "CRHelpMenu", "&Help", "CRMainMenu", 900);
		}

		public IList<CommandBar> Bars
		{
			get { return bars; }
		}

		public CommandBar FindBar(string name)
		{
			return bars.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Items of a bar ordered by index (items may be added before their bar).</summary>
		public IList<CommandBarItem> GetItems(string barName)
		{
			return items.Where(i => string.Equals(i.BarName, barName, StringComparison.OrdinalIgnoreCase)).OrderBy(i => i.Index).ToList();
		}

		public void AddCommandBar(CommandBarType type, string name, string text, string parentName, int index, bool visible = true, string commandName = null, string category = null, Guid moduleId = default(Guid))
		{
			CommandBar bar = FindBar(name);
			if (bar == null)
			{
				bar = new CommandBar { Name = name };
				bars.Add(bar);
			}
			bar.Type = type;
			bar.Text = text;
			bar.ParentName = parentName;
			bar.Index = index;
			bar.Visible = visible;
		}

		public void AddBarControl(CommandBarControlType type, string commandName, string category, string barName, int index, CommandBarItemFlags flags = CommandBarItemFlags.None)
		{
			items.Add(new CommandBarItem { CommandName = commandName, Category = category, BarName = barName, Index = index, Flags = flags });
		}

		public void AddBarControl(CommandBarControlType type, string commandName, string category, string barName, int index, string popupName)
		{
			items.Add(new CommandBarItem { CommandName = commandName, Category = category, BarName = barName, Index = index });
		}

		public void AddBarComboBox(CommandBarControlType type, string commandName, string category, string barName, int index, int width, bool editable)
		{
			items.Add(new CommandBarItem { CommandName = commandName, Category = category, BarName = barName, Index = index });
		}
	}

	public interface IUIContextsService
	{
		void SetCommandBarAutoVisibility(string barName, string context);
		void SetToolWindowAutoVisibility(object toolWindow, string context);
	}

	/// <summary>Keeps which bars show in which UI context; a context is active while the active document has a view of its name.</summary>
	public class UIContextsService : IUIContextsService
	{
		private readonly Dictionary<string, HashSet<string>> barContexts = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

		public void SetCommandBarAutoVisibility(string barName, string context)
		{
			HashSet<string> contexts;
			if (!barContexts.TryGetValue(barName, out contexts))
			{
				contexts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				barContexts.Add(barName, contexts);
			}
			contexts.Add(context);
		}

		/// <summary>The main window shows a tool window when it is activated, so its contexts are not kept.</summary>
		public void SetToolWindowAutoVisibility(object toolWindow, string context)
		{
		}

		/// <summary>A bar without auto-visibility is always shown; otherwise one of its contexts must be active.</summary>
		public bool IsCommandBarVisible(string barName)
		{
			HashSet<string> contexts;
			IDocument document = ServiceManager.Documents.ActiveDocument;
			return !barContexts.TryGetValue(barName, out contexts) || (document != null && contexts.Overlaps(document.Views));
		}
	}
}

namespace Devart.Shell.Common
{
	/// <summary>Base of WPF commands (start page): always executable.</summary>
	public class CommandBase : System.Windows.Input.ICommand
	{
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public virtual bool CanExecute(object parameter)
		{
			return true;
		}

		public virtual void Execute(object parameter)
		{
		}
	}

	public class RelayCommand : CommandBase
	{
		private readonly Action action;

		public RelayCommand(Action action)
		{
			Guard.ArgumentNotNull(action, "action");
			this.action = action;
		}

		public override void Execute(object parameter)
		{
			action();
		}
	}
}
