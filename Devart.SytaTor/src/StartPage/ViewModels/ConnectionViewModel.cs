/*
 * Wraps a data connection that is fixed at construction. It adds a display name and a bitmap icon,
 * and each raises PropertyChanged only when set to a different value.
 */
using System.Windows.Media.Imaging;
using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.ViewModels
{
  internal class ConnectionViewModel : ViewModelBase
  {
    private string name;
    private System.Windows.Media.Imaging.BitmapSource image;

    public ConnectionViewModel(IDataConnection connection)
    {
      this.Connection = connection;
    }

    public IDataConnection Connection { get; private set; }

    public string Name
    {
      get { return name; }
      set
      {
        // Compared by string value, so setting the same text raises no notification.
        if (name != value)
        {
          name = value;
          OnPropertyChanged("Name");
        }
      }
    }

    public BitmapSource Image
    {
      get { return image; }
      set
      {
        if (image != value)
        {
          image = value;
          OnPropertyChanged("Image");
        }
      }
    }
  }
}
