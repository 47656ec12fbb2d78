/*
 * View model for a start-page command, holding a name, a description, an icon and the command to
 * run.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Devart.Shell;
using Devart.Shell.Common;
using ICommand = System.Windows.Input.ICommand;

namespace Devart.SytaTor.StartPage.ViewModels
{
  internal class CommandViewModel : ViewModelBase
  {
    private string name;
    private object imageHot;
    private object image;

    public CommandViewModel()
    {
      ImageSize = 48;
      ImageId = -1;
    }

    public string Name
    {
      get { return name; }
      // Removes every ampersand, so "&Open" is stored as "Open"; assigning null throws.
      set { name = value.Replace("&", string.Empty); }
    }

    public string Description { get; set; }

    public int ImageId { get; set; }

    public int ImageSize { get; set; }

    public object Image
    {
      // Loads the icon on first read from the shell image store at ImageSize by ImageSize pixels,
      // 48 by default, and caches it. With ImageId left at -1 and no image set, it returns null.
      // ImageId and ImageSize must be set before the first read, because later changes do not
      // affect an icon that is already cached.
      get
      {
        if (this.image != null)
          return this.image;
        if (ImageId != -1 && this.image == null)
          this.image = XamlImage.LoadFrameworkElement(ServiceManager.Images.GetXaml(ImageId), ImageSize, ImageSize);
        return image;
      }
      set
      {
        if (this.image != value)
        {
          this.image = value;

          OnPropertyChanged("Image");
        }
      }
    }

    public object ImageHot
    {
      get
      {
        // Falls back to Image when no hover image is set, so templates can always bind to
        // ImageHot.
        if (imageHot == null)
          return Image;
        return imageHot;
      }
      set
      {
        imageHot = value;
      }
    }

    public ICommand Command { get; set; }
  }
}
