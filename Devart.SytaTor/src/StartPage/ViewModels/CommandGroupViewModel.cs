/*
 * Holds a named group of command view models, together with a normal image and a hover image.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Devart.SytaTor.StartPage.ViewModels
{
  internal class CommandGroupViewModel
  {
    private List<CommandViewModel> commands;

    public string Name { get; set; }

    public ImageSource Image { get; set; }

    public ImageSource ImageHot { get; set; }

    public List<CommandViewModel> Commands
    {
      get
      {
        // The list is created on first read, so Commands never returns null and callers can add to
        // it directly.
        if (commands == null)
          commands = new List<CommandViewModel>();
        return commands;
      }
    }
  }
}
