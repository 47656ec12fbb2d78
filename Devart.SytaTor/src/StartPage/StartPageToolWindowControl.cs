/*
 * Windows Forms tool window that embeds the WPF start page through an ElementHost and wires up its
 * view models. The constructor builds a StartPageViewModel and a ToolsStartPageViewModel and fills
 * in product names and link commands from the shell's product info. It then hands the view model
 * to the embedded control and adds two command items, New and Open. Disposing releases the
 * start-page view model and the designer components. The tool-window interface members mostly
 * return fixed values: an empty floating size, an empty UI context and no window, and closing is
 * always allowed.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Devart.Common;
using Devart.SytaTor.StartPage.Commands;
using Devart.SytaTor.StartPage.ViewModels;
using Devart.SytaTor.Studio;
using Devart.Shell;
using Devart.Shell.Commands;
using Devart.Shell.Config;
using Devart.Shell.Controls;
using Devart.Shell.TaskFeed;
using VsShell = Devart.Shell.Commands.VsShell;
using Devart.Shell.Utils;
using Devart.Common.RelatedContent;
using Devart.Shell.Common;
using Devart.SytaTor.SqlServer;
using System.Windows.Controls;

namespace Devart.SytaTor.StartPage
{
  /// <summary>
  /// Registers the class as a tool window whose caption comes from the StartPageCaption resource of
  /// StudioSR.
  /// </summary>
  [Devart.Shell.ToolWindow(Id = "22FAD0BA-CC6D-49EE-9C0C-0A12BA977E93", Name = "StartPageCaption", Resource = typeof(StudioSR), ImageId = 23)]

  internal class StartPageToolWindowControl : ScalableControl, IToolWindowControl
  {
    private StartPageViewModel startPageViewModel;
    private ToolsStartPageViewModel contentViewModel;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Integration.ElementHost elementHost;
    private StartPageControl startPageControl;

    public StartPageToolWindowControl()
    {
      // InitializeComponent creates elementHost and startPageControl, so setting the font and
      // assigning the ViewModel below must both follow it.
      InitializeComponent();

      this.elementHost.Font = new Font("Segoe UI", 8.8F, System.Drawing.FontStyle.Regular);

      startPageViewModel = new StartPageViewModel();
      contentViewModel = new ToolsStartPageViewModel();
      contentViewModel.FileMetadataProvider = new FileStructEventsProfilerProject();
      startPageViewModel.ContentViewModel = contentViewModel;
      contentViewModel.RecentFileExtension = ".ssp";

      var productInfo = ServiceManager.Shell.ProductInfo;
      startPageViewModel.ProductNameLine1 = productInfo.GetString(ProductInfoString.ProductName);
      startPageViewModel.ProductNameLine2 = "for SQL Server";
      startPageViewModel.BlogCommand = new OpenUrlCommand(productInfo.GetString(ProductInfoString.BlogUrl), "startpage");
      startPageViewModel.BuyCommand = new OpenUrlCommand(productInfo.GetString(ProductInfoString.BuyOnlineUrl), "startpage");
      startPageViewModel.SupportCommand = new OpenUrlCommand(productInfo.GetString(ProductInfoString.SupportUrl), "startpage");
      startPageViewModel.ForumCommand = new OpenUrlCommand(productInfo.GetString(ProductInfoString.ForumUrl), "startpage");
      startPageViewModel.HelpCommand = new SytaTorCommand("Standard", "ShowContents");
      startPageViewModel.DevartCommand = new OpenUrlCommand("www.softwarevendor.example", "startpage");
      startPageViewModel.FeedbackCommand = new OpenUrlCommand(productInfo.GetString(ProductInfoString.SupportEmail), "startpage");

      // Assigning ViewModel sets the WPF control's data context, subscribes to property changes
      // and applies the skin, so the names and commands set above are already in place when it
      // runs.
      this.startPageControl.ViewModel = startPageViewModel;

      // Each item pairs an icon, loaded as a 24 by 24 element from the shell's image store, with a
      // command group and a command name.
      var image = XamlImage.LoadFrameworkElement(ServiceManager.Images.GetXaml(10300), 24, 24);
      contentViewModel.CommandItems.Add(new RecentItemViewModel() { Image = image, ImageId = 10300, Name = SqlTraceSR.New, FilePath = SqlTraceSR.NewEventsProfiler, CommandGroup = "ServerEventProfiler", CommandName="ProfileServerEvents"});
      image = XamlImage.LoadFrameworkElement(ServiceManager.Images.GetXaml(0), 24, 24);
      contentViewModel.CommandItems.Add(new RecentItemViewModel() { Image = image, ImageId = 0, Name = SqlTraceSR.Open, FilePath = SqlTraceSR.OpenEventsProfilerProject, CommandGroup = "Standard", CommandName = EventsProfilerShell.EventsProfilerOpenFile });
    }

    /// <summary>
    /// After disposing startPageViewModel, the field is set to null, so a repeated Dispose(true)
    /// skips it; the base class is called in every case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (startPageViewModel != null)
        {
          startPageViewModel.Dispose();
          startPageViewModel = null;
        }

        if (components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    #region IToolWindowControl Members

    public event EventHandler Activated;

    public System.Drawing.Size FloatingSize
    {
      get { return System.Drawing.Size.Empty; }
    }

    public event EventHandler FloatingSizeChanged;

    /// <summary>
    /// Raises Activated with this control as sender, but only if there are subscribers.
    /// </summary>
    public void OnToolWindowActivated()
    {
      if (Activated != null)
        Activated(this, EventArgs.Empty);
    }

    public void OnToolWindowClosed()
    {
    }

    public bool OnToolWindowClosing()
    {
      // Always allows the window to close.
      return true;
    }

    public string UIContext
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// The window reference is not stored: the getter returns null and assignments are discarded.
    /// </summary>
    public IToolWindow Window
    {
      get { return null; }
      set { }
    }

    #endregion

    private void OnFloatingSizeChanged()
    {
      if (FloatingSizeChanged != null)
        FloatingSizeChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// The ElementHost fills the whole control and holds the start page as its child.
    /// AutoScrollMinSize is set to 800 by 600 while AutoScroll is off.
    /// </summary>
    private void InitializeComponent()
    {
      this.elementHost = new System.Windows.Forms.Integration.ElementHost();
      this.startPageControl = new StartPageControl();
      this.SuspendLayout();
      // 
      // elementHost
      // 
      this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHost.Location = new System.Drawing.Point(0, 0);
      this.elementHost.Name = "elementHost";
      this.elementHost.Size = new System.Drawing.Size(796, 530);
      this.elementHost.TabIndex = 0;
      this.elementHost.Child = this.startPageControl;
      // 
      // StartPageToolWindowControl
      // 
      this.AutoScroll = false;
      this.AutoScrollMinSize = new System.Drawing.Size(800, 600);
      this.Controls.Add(this.elementHost);
      this.Name = "StartPageToolWindowControl";
      this.Size = new System.Drawing.Size(796, 530);
      this.ResumeLayout(false);
    }
  }
}
