/*
 * Code-behind for a start-page content view that turns clicks and keys in two list boxes into
 * view-model command calls. Every handler casts the DataContext to ToolsStartPageViewModel without
 * a check, so it must be that type. A left click in the command-items list runs the item command
 * with the selected item. In the other list, a left click on the title text block, or Space or
 * Return on a focused text block, runs the open-project command.
 */
using System.Linq;
using System.Windows.Controls;
using Devart.SytaTor.StartPage.ViewModels;
using System.Windows.Input;

namespace Devart.SytaTor.StartPage
{
  /// <summary>
  /// Interaction logic for CompareStartPageContent.xaml
  /// </summary>
  public partial class CompareStartPageContent : UserControl, IContentView
  {
    public CompareStartPageContent()
    {
      InitializeComponent();

      // Each handler is attached with handledEventsToo set to false, so it fires only when no
      // inner element has already marked the mouse-up or key-up as handled.
      this.lbxCommandItems.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(lbxCommandItems_MouseLeftButtonUpEvent), false);
      this.lbxCommands.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(lbxCommands_MouseLeftButtonUpEvent), false);
      this.lbxCommands.AddHandler(KeyUpEvent, new KeyEventHandler(lbxCommands_KeyUpEvent), false);
    }

    private void lbxCommandItems_MouseLeftButtonUpEvent(object sender, MouseButtonEventArgs e)
    {
      var viewModel = (ToolsStartPageViewModel)DataContext;
      if (viewModel.SytaTorCommand.CanExecute(null) && lbxCommandItems.SelectedItem != null)
      {
        viewModel.SytaTorCommand.Execute(lbxCommandItems.SelectedItem);
      }
    }

    private void lbxCommands_KeyUpEvent(object sender, KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.Space || e.Key == System.Windows.Input.Key.Return)
      {
        var title = e.OriginalSource as TextBlock;
        if (title != null)
        {
          var viewModel = (ToolsStartPageViewModel)DataContext;
          // The item is found by matching the text block's text against each file item's Title. If
          // two items share a title, the first one is used; if none match, nothing runs.
          var item = viewModel.FilesItems.Where(f => f.Title == title.Text).FirstOrDefault();
          if (item != null &&  viewModel.OpenProjectCommand.CanExecute(null))
          {
            viewModel.OpenProjectCommand.Execute(item);
          }
        }
      }
    }

    private void lbxCommands_MouseLeftButtonUpEvent(object sender, MouseButtonEventArgs e)
    {
      // Hit-testing at the click point ignores clicks on icons or blank space, because only a text
      // block named lbTitle opens the selected item.
      var title = lbxCommands.InputHitTest(e.GetPosition(lbxCommands)) as TextBlock;
      if (title != null && title.Name == "lbTitle")
      {
        var viewModel = (ToolsStartPageViewModel)DataContext;
        if (viewModel.OpenProjectCommand.CanExecute(null) && lbxCommands.SelectedItem != null)
        {
          viewModel.OpenProjectCommand.Execute(lbxCommands.SelectedItem);
        }
      }
    }
  }
}
