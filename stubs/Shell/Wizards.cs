// Stand-in for the vendor IDE shell (Devart.Shell.Wizards): a WinForms wizard showing one page at a time.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Devart.Shell.Licensing;

namespace Devart.Shell.Wizards
{
	[Flags]
	public enum WizardButtons
	{
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4
	}

	/// <summary>How a page is shown: which button is the default and whether Next and Execute are enabled.</summary>
	[Flags]
	public enum UISequenceSteps
	{
		None = 0,
		NavigationDisabled = 1,
		ExecuteStepEnabled = 2,
		DefaultNext = 4,
		DefaultFinish = 8
	}

	public interface IWizard
	{
		IWin32Window Window { get; }
		string CurrentPageId { get; }
		WizardPage GetPage(string pageId);
	}

	public class WizardExecutionDoneEventArgs : EventArgs
	{
		public WizardExecutionDoneEventArgs(Exception error, bool succeeded)
		{
			Succeeded = succeeded;
		}

		public bool Succeeded { get; private set; }
	}

	/// <summary>A wizard page: a user control created by the wizard with the wizard as its argument.</summary>
	public class WizardPage : UserControl
	{
		public WizardPage(IWizard wizard)
		{
			Wizard = wizard;
		}

		public IWizard Wizard { get; private set; }
		public string PageId { get; internal set; }
		public string Caption { get; internal set; }
		public string Description { get; internal set; }
		public Image Icon { get; internal set; }

		/// <summary>Called when the page is shown; isNext tells whether Next (not Back) led here.</summary>
		internal void LoadState(bool isNext)
		{
			LoadStateInternal(isNext);
		}

		protected virtual void LoadStateInternal(bool isNext)
		{
		}

		/// <summary>Called before the page is left.</summary>
		public virtual void SaveState()
		{
		}
	}

	/// <summary>
	/// Base of wizards: pages registered by RegisterPages are created on first use and shown one at a time
	/// with Back, Next, Execute and Cancel. The licence check refuses an unlicensed wizard: it is not shown
	/// and does not execute. Pages can be driven (ShowPage, MoveNext, MoveBack) without showing the form.
	/// </summary>
	public class WizardForm : Form, IWizard
	{
		private sealed class PageEntry
		{
			public Type Type;
			public string Id;
			public string Caption;
			public string Description;
			public Image Icon;
			public WizardPage Page;
			public bool Visited;
		}

		private readonly List<PageEntry> pages = new List<PageEntry>();
		private readonly Panel headerPanel = new Panel { Dock = DockStyle.Top, Height = 56, BackColor = SystemColors.Window };
		private readonly PictureBox headerIcon = new PictureBox { Dock = DockStyle.Right, Width = 56, SizeMode = PictureBoxSizeMode.CenterImage };
		private readonly Label headerCaption = new Label { Location = new Point(12, 8), AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
		private readonly Label headerDescription = new Label { Location = new Point(24, 30), AutoSize = true };
		private readonly Panel contentPanel = new Panel { Dock = DockStyle.Fill };
		private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
		private readonly Button backButton = new Button { Text = WizardSR.WizardBackBtnText };
		private readonly Button nextButton = new Button { Text = WizardSR.WizardNextBtnText };
		private readonly Button executeButton = new Button { Text = WizardSR.WizardExecuteBtnText };
		private readonly Button cancelButton = new Button { Text = WizardSR.WizardCancelBtnText };
		private WizardButtons disabledButtons;
		private bool pagesRegistered;
		private bool? licensed;
		private bool aborted;
		private bool finished;
		private bool closing;
		private bool navigationPanelEnabled = true;
		private Point minimalSizeCorrection;

		/// <summary>Text of the Execute button.</summary>
		protected string actionText;

		public WizardForm(IIocContainer container)
		{
			Size = new Size(640, 480);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			headerPanel.Controls.Add(headerCaption);
			headerPanel.Controls.Add(headerDescription);
			headerPanel.Controls.Add(headerIcon);
			buttonPanel.Controls.AddRange(new Control[] { cancelButton, executeButton, nextButton, backButton });
			Controls.Add(contentPanel);
			Controls.Add(buttonPanel);
			Controls.Add(headerPanel);
			backButton.Click += (sender, e) => MoveBack();
			nextButton.Click += (sender, e) => MoveNext();
			executeButton.Click += (sender, e) => Execute();
			cancelButton.Click += (sender, e) => Abort(false);
		}

		public string Caption
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>Provider id the licence is checked for.</summary>
		public string Provider { get; set; }

		public int? HeaderImageId { get; set; }

		/// <summary>Extra size added to the minimal size (large fonts).</summary>
		public Point MinimalSizeCorrection
		{
			get { return minimalSizeCorrection; }
			set
			{
				minimalSizeCorrection = value;
				MinimumSize = new Size(640 + value.X, 480 + value.Y);
			}
		}

		/// <summary>When set, the wizard executes without showing pages.</summary>
		public bool ImmediateExecution { get; set; }

		public bool NavigationPanelEnabled
		{
			get { return navigationPanelEnabled; }
			set
			{
				navigationPanelEnabled = value;
				UpdateButtons();
			}
		}

		public IWin32Window Window
		{
			get { return this; }
		}

		public virtual bool IsNavigationSupported
		{
			get { return false; }
		}

		public virtual bool Sizable
		{
			get { return false; }
		}

		protected virtual bool AllowNavigation
		{
			get { return true; }
		}

		protected virtual bool IsAsynchronous
		{
			get { return false; }
		}

		public string CurrentPageId { get; private set; }

		public WizardPage CurrentPage
		{
			get { return CurrentPageId == null ? null : GetPage(CurrentPageId); }
		}

		/// <summary>The answer of the last licence check; null while the licence was not checked.</summary>
		public bool? IsLicensed
		{
			get { return licensed; }
		}

		/// <summary>Asks the licence manager for the provider and remembers the answer.</summary>
		protected void ValidateLicense()
		{
			licensed = LicenseManager.IsLicensed(Provider);
		}

		/// <summary>Shows the wizard modally; an unlicensed wizard shows the restriction message instead.</summary>
		public DialogResult ShowWizard(IWin32Window owner = null)
		{
			if (!CheckLicense())
			{
				return DialogResult.Cancel;
			}
			return owner == null ? ShowDialog() : ShowDialog(owner);
		}

		public WizardPage GetPage(string pageId)
		{
			PageEntry entry = FindEntry(pageId);
			if (entry == null)
			{
				return null;
			}
			if (entry.Page == null)
			{
				entry.Page = (WizardPage)Activator.CreateInstance(entry.Type, (IWizard)this);
				entry.Page.PageId = entry.Id;
				entry.Page.Caption = entry.Caption;
				entry.Page.Description = entry.Description;
				entry.Page.Icon = entry.Icon;
				entry.Page.Dock = DockStyle.Fill;
			}
			return entry.Page;
		}

		public bool IsPageVisited(string pageId)
		{
			PageEntry entry = FindEntry(pageId);
			return entry != null && entry.Visited;
		}

		/// <summary>Shows the first page that may be shown.</summary>
		public bool Start()
		{
			EnsurePages();
			PageEntry first = pages.FirstOrDefault(p => CanShowPage(true, null, p.Id));
			return first != null && ShowPage(first.Id, true);
		}

		/// <summary>Leaves the current page (SaveState) and shows the given one (LoadStateInternal).</summary>
		public bool ShowPage(string pageId, bool isNext)
		{
			WizardPage page = GetPage(pageId);
			if (page == null)
			{
				return false;
			}
			WizardPage current = CurrentPage;
			if (current != null && current != page)
			{
				current.SaveState();
			}
			contentPanel.Controls.Clear();
			contentPanel.Controls.Add(page);
			CurrentPageId = pageId;
			FindEntry(pageId).Visited = true;
			headerCaption.Text = page.Caption;
			headerDescription.Text = page.Description;
			headerIcon.Image = page.Icon;
			page.LoadState(isNext);
			UpdateButtons();
			return true;
		}

		public bool MoveNext()
		{
			string nextId = FindNeighbour(1);
			if (nextId == null || !AllowNavigation || !IsPageValid(CurrentPageId))
			{
				return false;
			}
			return ShowPage(nextId, true);
		}

		public bool MoveBack()
		{
			string previousId = FindNeighbour(-1);
			return previousId != null && AllowNavigation && ShowPage(previousId, false);
		}

		/// <summary>The Execute button: checks the page and the wizard, then executes.</summary>
		public bool Execute()
		{
			if (!CheckLicense())
			{
				return false;
			}
			if (CurrentPage != null)
			{
				CurrentPage.SaveState();
			}
			if ((CurrentPageId != null && !IsPageValid(CurrentPageId)) || !PreExecute() || !IsWizardValid())
			{
				return false;
			}
			DoExecute();
			OnExecutionDone(new WizardExecutionDoneEventArgs(null, true));
			return true;
		}

		public void SetButtonsState(WizardButtons buttons, bool enabled)
		{
			disabledButtons = enabled ? disabledButtons & ~buttons : disabledButtons | buttons;
			UpdateButtons();
		}

		public void UpdatePages()
		{
			UpdateButtons();
		}

		/// <summary>Runs DoExecuteInternal and AfterWork; refused while the wizard is not licensed.</summary>
		protected void DoExecute()
		{
			if (!CheckLicense())
			{
				return;
			}
			bool ok = false;
			try
			{
				DoExecuteInternal();
				ok = true;
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				ServiceManager.Messages.ShowError(Window, ex);
			}
			AfterWork(ok);
		}

		protected void OnExecutionDone(WizardExecutionDoneEventArgs e)
		{
			if (e.Succeeded)
			{
				finished = true;
				DialogResult = DialogResult.OK;
				if (Visible && !closing)
				{
					Close();
				}
			}
		}

		protected void RegisterPage(Type pageType, string pageId, string caption, string description, Image icon)
		{
			pages.Add(new PageEntry { Type = pageType, Id = pageId, Caption = caption, Description = description, Icon = icon });
		}

		protected virtual void RegisterPages()
		{
		}

		protected virtual bool CanShowPage(bool isNext, string pageId, string nextPageId)
		{
			return true;
		}

		/// <summary>By default Next leads on, and the last page that may be shown makes Execute the default button.</summary>
		protected virtual UISequenceSteps GetUISequenceStep(string pageId)
		{
			return FindNeighbour(1) == null ? UISequenceSteps.DefaultFinish : UISequenceSteps.DefaultNext;
		}

		protected virtual bool IsPageValid(string pageId)
		{
			return true;
		}

		protected virtual bool CanExecuteNow()
		{
			return true;
		}

		protected virtual bool IsWizardValid()
		{
			return true;
		}

		protected virtual bool PreExecute()
		{
			return true;
		}

		protected virtual void DoExecuteInternal()
		{
		}

		protected virtual void AfterWork(bool result)
		{
		}

		/// <summary>Stops the wizard and closes it.</summary>
		protected virtual void Abort(bool force)
		{
			aborted = true;
			DialogResult = DialogResult.Cancel;
			if (Visible && !closing)
			{
				Close();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!CheckLicense())
			{
				aborted = true;
				DialogResult = DialogResult.Cancel;
				BeginInvoke(new Action(Close));
				return;
			}
			FormBorderStyle = Sizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
			base.OnLoad(e);
			if (ImmediateExecution)
			{
				Execute();
			}
			else if (CurrentPageId == null)
			{
				Start();
			}
		}

		/// <summary>Closing the window asks Abort, which may refuse.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!aborted && !finished)
			{
				closing = true;
				Abort(false);
				closing = false;
				e.Cancel = !aborted;
			}
			base.OnFormClosing(e);
		}

		private bool CheckLicense()
		{
			if (licensed == null)
			{
				ValidateLicense();
			}
			if (licensed == true)
			{
				return true;
			}
			IProductInfo productInfo = ServiceManager.Shell.ProductInfo;
			string message = productInfo == null ? null : productInfo.GetString(ProductInfoString.LockedFeaturesRestrictionMessage);
			ServiceManager.Messages.ShowWarning(this, string.IsNullOrEmpty(message) ? WizardSR.WizardNotLicensed : message);
			return false;
		}

		private void EnsurePages()
		{
			if (!pagesRegistered)
			{
				pagesRegistered = true;
				RegisterPages();
			}
		}

		private PageEntry FindEntry(string pageId)
		{
			EnsurePages();
			return pages.FirstOrDefault(p => p.Id == pageId);
		}

		/// <summary>Id of the next (direction 1) or previous (-1) page that may be shown from the current one.</summary>
		private string FindNeighbour(int direction)
		{
			EnsurePages();
			int index = pages.FindIndex(p => p.Id == CurrentPageId);
			for (int i = index + direction; index >= 0 && i >= 0 && i < pages.Count; i += direction)
			{
				if (CanShowPage(direction > 0, CurrentPageId, pages[i].Id))
				{
					return pages[i].Id;
				}
			}
			return null;
		}

		private void UpdateButtons()
		{
			if (CurrentPageId == null)
			{
				return;
			}
			UISequenceSteps steps = GetUISequenceStep(CurrentPageId);
			bool navigation = navigationPanelEnabled && AllowNavigation;
			backButton.Visible = nextButton.Visible = IsNavigationSupported;
			backButton.Enabled = navigation && FindNeighbour(-1) != null && (disabledButtons & WizardButtons.Back) == 0;
			nextButton.Enabled = navigation && FindNeighbour(1) != null && (steps & (UISequenceSteps.NavigationDisabled | UISequenceSteps.DefaultFinish)) == 0 &&
				(disabledButtons & WizardButtons.Next) == 0;
			executeButton.Enabled = navigationPanelEnabled && (disabledButtons & WizardButtons.Finish) == 0 &&
				((steps & (UISequenceSteps.ExecuteStepEnabled | UISequenceSteps.DefaultFinish)) != 0 || CanExecuteNow());
			if (actionText != null)
			{
				executeButton.Text = actionText;
			}
			AcceptButton = (steps & UISequenceSteps.DefaultFinish) != 0 ? executeButton : nextButton;
		}
	}
}
