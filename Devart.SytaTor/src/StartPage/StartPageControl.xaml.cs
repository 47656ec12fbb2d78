/*
 * Hosts the start page's WPF content, applies its skin from the view model, fades in the RSS panel
 * and forwards file drags to the main window's Windows Forms drop target. Setting ViewModel binds
 * the data contexts, subscribes to property changes on both view models and builds the first skin.
 * Later changes of the skin property rebuild the merged resource dictionaries. Each drag override
 * converts the WPF event into a Windows Forms one that carries only the dropped file list, passes
 * it on, and copies back the resulting effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.SytaTor.StartPage.ViewModels;
using System.Windows.Media.Animation;
using System.Windows;

namespace Devart.SytaTor.StartPage
{
  /// <summary>
  /// Interaction logic for StartPageControl.xaml
  /// </summary>
  public partial class StartPageControl : UserControl
  {
    private StartPageViewModel viewModel;
    /// <summary>
    /// Fades opacity from 0 to 1 over one second and plays once; the same instance is reused each
    /// time the RSS panel is revealed.
    /// </summary>
    private DoubleAnimation showAnimation;
    /// <summary>
    /// Base address of the first merged dictionary declared in XAML. It is kept so that theme files
    /// can still be resolved after UpdateSkin has cleared the merged dictionaries.
    /// </summary>
    private Uri baseUri;
    private List<TabItem> tabItems = new List<TabItem>();

    public StartPageControl()
    {
      InitializeComponent();

      // This must run before any UpdateSkin call, because UpdateSkin clears the list read here.
      // The XAML must also declare at least one merged dictionary whose type implements
      // IUriContext.
      baseUri = ((System.Windows.Markup.IUriContext)Resources.MergedDictionaries[0]).BaseUri;

      this.showAnimation = new DoubleAnimation();
      this.showAnimation.From = 0;
      this.showAnimation.To = 1;
      this.showAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
      this.showAnimation.AutoReverse = false;
      this.showAnimation.RepeatBehavior = new RepeatBehavior(1);
    }

    internal StartPageViewModel ViewModel
    {
      get { return viewModel; }
      set
      {
        // Expects a non-null view model with a non-null RssViewModel. The skin is built only after
        // both PropertyChanged handlers are attached.
        viewModel = value;
        DataContext = viewModel;
        rssPanel.DataContext = viewModel.RssViewModel;

        viewModel.RssViewModel.PropertyChanged += RssViewModel_PropertyChanged;
        viewModel.PropertyChanged += viewModel_PropertyChanged;
        Initialize();
      }
    }

    private void Initialize()
    {
      UpdateSkin(ViewModel.IsDark);
    }

    /// <summary>
    /// Rebuilds the dictionary list in a fixed order: Common, then Controls, then the view model's
    /// SkinResources. Later merged dictionaries take precedence, so skin entries with the same keys
    /// override the shared themes.
    /// </summary>
    private void UpdateSkin(bool isDark)
    {
      Resources.MergedDictionaries.Clear();
      Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(baseUri, "Themes\\Common.xaml") });
      Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(baseUri, "Themes\\Controls.xaml") });
      Resources.MergedDictionaries.Add(ViewModel.SkinResources);
    }

    private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      viewModel.DevartCommand.Execute(null);
    }

    private void btnDevart_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.Space || e.Key == System.Windows.Input.Key.Return)
      {
        viewModel.DevartCommand.Execute(null);
      }
    }

    private void RssViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "RssString")
      {
        // The panel is revealed only while its opacity is still 0. After the first fade, the
        // animation holds opacity at 1, so later RssString changes do nothing here.
        if (rssPanel.Opacity == 0)
        {
          rssPanel.Visibility = System.Windows.Visibility.Visible;
          rssPanel.BeginAnimation(OpacityProperty, showAnimation);
        }
      }
    }

    private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == StartPageViewModel.SkinProperty)
      {
        UpdateSkin(ViewModel.IsDark);
      }
    }

    protected override void OnDragEnter(System.Windows.DragEventArgs e)
    {
      base.OnDragEnter(e);
      // Nothing happens if a child element has already handled the drag. For data without a file
      // list, TranslateArgs returns null and the event stays unhandled.
      if (!e.Handled)
      {
        var args = TranslateArgs(e);
        if (args == null)
          return;

        ((System.Windows.Forms.IDropTarget)ServiceManager.MainWindow).OnDragEnter(args);
        // Copies back the effect chosen by the main window's drop target, cast between the two
        // effect enums by numeric value.
        e.Effects = (System.Windows.DragDropEffects)args.Effect;
        e.Handled = true;
      }
    }

    protected override void OnDragOver(System.Windows.DragEventArgs e)
    {
      base.OnDragOver(e);
      if (!e.Handled)
      {
        var args = TranslateArgs(e);
        if (args == null)
          return;

        ((System.Windows.Forms.IDropTarget)ServiceManager.MainWindow).OnDragOver(args);
        e.Effects = (System.Windows.DragDropEffects)args.Effect;
        e.Handled = true;
      }
    }

    protected override void OnDragLeave(System.Windows.DragEventArgs e)
    {
      base.OnDragLeave(e);
      if (!e.Handled)
      {
        var args = TranslateArgs(e);
        if (args == null)
          return;

        ((System.Windows.Forms.IDropTarget)ServiceManager.MainWindow).OnDragLeave(args);
        e.Effects = (System.Windows.DragDropEffects)args.Effect;
        e.Handled = true;
      }
    }

    protected override void OnDrop(System.Windows.DragEventArgs e)
    {
      base.OnDrop(e);
      if (!e.Handled)
      {
        var args = TranslateArgs(e);
        if (args == null)
          return;

        ((System.Windows.Forms.IDropTarget)ServiceManager.MainWindow).OnDragDrop(args);
        e.Effects = (System.Windows.DragDropEffects)args.Effect;
        e.Handled = true;
      }
    }

    /// <summary>
    /// Returns null when the data has no file list. Otherwise only the FileDrop entry is copied
    /// into a new DataObject, and the key state is passed as 0. The position is in this control's
    /// coordinates, truncated to integers, so (12.7, 40.2) becomes (12, 40).
    /// </summary>
    private System.Windows.Forms.DragEventArgs TranslateArgs(System.Windows.DragEventArgs e)
    {
      if (!e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
        return null;

      var data = new System.Windows.Forms.DataObject();
      data.SetData(System.Windows.DataFormats.FileDrop, e.Data.GetData(System.Windows.DataFormats.FileDrop));
      return new System.Windows.Forms.DragEventArgs(data, 0, (int)e.GetPosition(this).X, (int)e.GetPosition(this).Y,
        (System.Windows.Forms.DragDropEffects)e.AllowedEffects, (System.Windows.Forms.DragDropEffects)e.Effects);
    }
  }
}
