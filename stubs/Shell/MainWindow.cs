// Stand-in for the vendor IDE shell (Devart.Shell): the main window, built from the command bars the product registered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>
	/// The host's main window. Its menu and toolbars come from the registered command bars; an item runs the
	/// handler of its command, and the command's update handler decides whether the item is enabled and visible.
	/// Documents show as tabs (the document's view control, else a text box), the last activated tool window
	/// below them. The Commands menu lists the added commands that have a handler but no place on a bar.
	/// </summary>
	public class MainWindow : Form
	{
		private readonly List<KeyValuePair<ToolStrip, CommandBar>> toolbars = new List<KeyValuePair<ToolStrip, CommandBar>>();
		private readonly TabControl documentTabs = new TabControl { Dock = DockStyle.Fill };
		private readonly SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Panel2Collapsed = true };
		private readonly Label toolCaption = new Label { Dock = DockStyle.Top, Height = 18, BackColor = SystemColors.ActiveCaption };
		private IToolWindow shownToolWindow;

		public MainWindow()
		{
			IProductInfo productInfo = ServiceManager.Shell.ProductInfo;
			Text = productInfo == null ? "sytaTor Studio" : productInfo.GetString(ProductInfoString.ProductName);
			Size = new Size(1000, 700);
			split.Panel1.Controls.Add(documentTabs);
			split.Panel2.Controls.Add(toolCaption);
			split.Panel2.Enter += (sender, e) => ActivateWindow(shownToolWindow);
			documentTabs.SelectedIndexChanged += (sender, e) => ActivateWindow(documentTabs.SelectedTab == null ? null : (IWindow)documentTabs.SelectedTab.Tag);
			Controls.Add(split);

			ICommandBarService bars = ServiceManager.CommandBars;
			foreach (CommandBar bar in bars.Bars.Where(b => (b.Type == CommandBarType.ToolBar || b.Type == CommandBarType.StandardToolbar) && string.IsNullOrEmpty(b.ParentName)).OrderByDescending(b => b.Index))
			{
				ToolStrip toolStrip = new ToolStrip();
				AddChildren(toolStrip.Items, bar.Name, false);
				toolbars.Add(new KeyValuePair<ToolStrip, CommandBar>(toolStrip, bar));
				Controls.Add(toolStrip);
			}
			MenuStrip menu = new MenuStrip();
			AddChildren(menu.Items, "CRMainMenu", true);
			HashSet<ICommand> placed = new HashSet<ICommand>(bars.Bars.SelectMany(b => bars.GetItems(b.Name)).Select(i => ServiceManager.Commands.FindCommand(i.CommandName, i.Category)).Where(c => c != null));
			ToolStripMenuItem commandsMenu = new ToolStripMenuItem("&Commands");
			foreach (ShellCommand command in ((CommandService)ServiceManager.Commands).Commands.Cast<ShellCommand>().Where(c => c.Added && c.InvokeHandler != null && !placed.Contains(c)))
			{
				commandsMenu.DropDownItems.Add(CreateItem(new ToolStripMenuItem(), command.Name, command.Category));
			}
			commandsMenu.DropDownOpening += (sender, e) => UpdateItems(commandsMenu.DropDownItems);
			menu.Items.Add(commandsMenu);
			MainMenuStrip = menu;
			Controls.Add(menu);

			ServiceManager.Windows.WindowCreated += OnWindowCreated;
			ServiceManager.Windows.WindowActivated += OnWindowActivated;
			ServiceManager.Windows.WindowClosed += OnWindowClosed;
			Application.Idle += OnIdle;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Application.Idle -= OnIdle;
				ServiceManager.Windows.WindowCreated -= OnWindowCreated;
				ServiceManager.Windows.WindowActivated -= OnWindowActivated;
				ServiceManager.Windows.WindowClosed -= OnWindowClosed;
			}
			base.Dispose(disposing);
		}

		/// <summary>Adds the items and the sub-bars of a bar, ordered by their indexes.</summary>
		private void AddChildren(ToolStripItemCollection target, string barName, bool menu)
		{
			ICommandBarService bars = ServiceManager.CommandBars;
			IEnumerable<KeyValuePair<int, object>> children = bars.GetItems(barName).Select(i => new KeyValuePair<int, object>(i.Index, i));
			if (menu)
			{
				children = children.Concat(bars.Bars.Where(b => string.Equals(b.ParentName, barName, StringComparison.OrdinalIgnoreCase) && b.Visible)
					.Select(b => new KeyValuePair<int, object>(b.Index, b)));
			}
			foreach (object child in children.OrderBy(c => c.Key).Select(c => c.Value))
			{
				CommandBar bar = child as CommandBar;
				CommandBarItem item = child as CommandBarItem;
				if (bar != null)
				{
					ToolStripMenuItem subMenu = new ToolStripMenuItem(bar.Text ?? bar.Name);
					AddChildren(subMenu.DropDownItems, bar.Name, true);
					subMenu.DropDownOpening += (sender, e) => UpdateItems(subMenu.DropDownItems);
					if (subMenu.DropDownItems.Count > 0)
					{
						target.Add(subMenu);
					}
					continue;
				}
				if ((item.Flags & CommandBarItemFlags.BeginGroup) != 0 && target.Count > 0)
				{
					target.Add(new ToolStripSeparator());
				}
				target.Add(CreateItem(menu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton(), item.CommandName, item.Category));
			}
		}

		private ToolStripItem CreateItem(ToolStripItem control, string name, string category)
		{
			ICommand command = ServiceManager.Commands.FindCommand(name, category);
			control.Text = command == null || string.IsNullOrEmpty(command.Text) ? name : command.Text;
			control.ToolTipText = command == null ? null : command.ToolTip;
			control.Tag = command;
			control.Enabled = false;
			control.Click += (sender, e) => RunCommand(command);
			return control;
		}

		/// <summary>Runs a command; an exception is shown with the error report the handlers make.</summary>
		private void RunCommand(ICommand command)
		{
			try
			{
				ServiceManager.Commands.InvokeCommand(command, null);
			}
			catch (Exception ex)
			{
				ServiceManager.Messages.ShowError(this, ServiceManager.ErrorReports.CreateReport(this, ex));
			}
		}

		private static void UpdateItems(ToolStripItemCollection items)
		{
			foreach (ToolStripItem control in items)
			{
				ICommand command = control.Tag as ICommand;
				if (control is ToolStripSeparator || (control is ToolStripMenuItem && ((ToolStripMenuItem)control).HasDropDownItems))
				{
					continue;
				}
				bool supported = command != null && ((CommandService)ServiceManager.Commands).UpdateCommand(command, null) == CommandStatus.SupportedAndEnabled;
				control.Enabled = supported && command.Enabled;
				control.Available = command == null || command.Visible;
			}
		}

		private void OnIdle(object sender, EventArgs e)
		{
			UIContextsService contexts = ServiceManager.UIContexts as UIContextsService;
			foreach (KeyValuePair<ToolStrip, CommandBar> toolbar in toolbars)
			{
				toolbar.Key.Visible = toolbar.Value.Visible && (contexts == null || contexts.IsCommandBarVisible(toolbar.Value.Name));
				UpdateItems(toolbar.Key.Items);
			}
			foreach (TabPage page in documentTabs.TabPages)
			{
				IDocumentWindow window = (IDocumentWindow)page.Tag;
				DocumentBase document = window.Document as DocumentBase;
				Control view = document == null ? null : document.ViewControl;
				if (view != null && view.Parent != page)
				{
					page.Controls.Clear();
					view.Dock = DockStyle.Fill;
					page.Controls.Add(view);
				}
				string text = document == null || document.CurrentView == null ? window.Document.Moniker : string.Format("{0} [{1}]", document.Moniker, document.CurrentView);
				if (page.Text != text)
				{
					page.Text = text;
				}
			}
		}

		private static void ActivateWindow(IWindow window)
		{
			if (window != null && ServiceManager.Windows.ActiveWindow != window)
			{
				window.Activate();
			}
		}

		private void OnWindowCreated(IWindow window)
		{
			if (window is IDocumentWindow)
			{
				TabPage page = new TabPage(window.Caption) { Tag = window };
				page.Controls.Add(new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 10) });
				documentTabs.TabPages.Add(page);
			}
		}

		/// <summary>A document window brings its tab forward; a tool window shows its control below the documents.</summary>
		private void OnWindowActivated(IWindow window)
		{
			TabPage page = documentTabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == window);
			if (page != null)
			{
				documentTabs.SelectedTab = page;
			}
			IToolWindow toolWindow = window as IToolWindow;
			if (toolWindow != null && toolWindow != shownToolWindow)
			{
				if (shownToolWindow != null)
				{
					split.Panel2.Controls.Remove(shownToolWindow.HostedControl);
				}
				shownToolWindow = toolWindow;
				toolWindow.HostedControl.Dock = DockStyle.Fill;
				split.Panel2.Controls.Add(toolWindow.HostedControl);
				toolWindow.HostedControl.BringToFront();
				toolCaption.Text = toolWindow.Caption;
				split.Panel2Collapsed = false;
			}
		}

		private void OnWindowClosed(IWindow window)
		{
			TabPage page = documentTabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == window);
			if (page != null)
			{
				documentTabs.TabPages.Remove(page);
			}
		}
	}
}
