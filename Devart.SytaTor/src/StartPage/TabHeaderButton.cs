/*
 * WPF button with dependency properties for a normal image, a hover image, a caption and a checked
 * flag, plus a plain reference to a command group view model. Because the four values are
 * dependency properties, XAML templates and styles can bind to them. All four default to null,
 * except Checked, which defaults to false.
 */
using Devart.SytaTor.StartPage.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Devart.SytaTor.StartPage
{
  internal class TabHeaderButton : Button
  {
    public TabHeaderButton()
    {
    }

    public ImageSource ImageNormal
    {
      get { return (ImageSource)GetValue(ImageNormalProperty); }
      set { SetValue(ImageNormalProperty, value); }
    }
    public static readonly DependencyProperty ImageNormalProperty =
        DependencyProperty.Register("ImageNormal", typeof(ImageSource), typeof(TabHeaderButton), new UIPropertyMetadata(null));

    public ImageSource ImageHot
    {
      get { return (ImageSource)GetValue(ImageHotProperty); }
      set { SetValue(ImageHotProperty, value); }
    }
    public static readonly DependencyProperty ImageHotProperty =
        DependencyProperty.Register("ImageHot", typeof(ImageSource), typeof(TabHeaderButton), new UIPropertyMetadata(null));

    public string Caption
    {
      get { return (string)GetValue(CaptionProperty); }
      set { SetValue(CaptionProperty, value); }
    }
    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register("Caption", typeof(string), typeof(TabHeaderButton), new UIPropertyMetadata(null));

    /// <summary>
    /// Clicking the button never changes Checked; it changes only when it is set in code or through
    /// a binding.
    /// </summary>
    public bool Checked
    {
      get { return (bool)GetValue(CheckedProperty); }
      set { SetValue(CheckedProperty, value); }
    }
    public static readonly DependencyProperty CheckedProperty =
        DependencyProperty.Register("Checked", typeof(bool), typeof(TabHeaderButton), new UIPropertyMetadata(false));

    /// <summary>
    /// This is an ordinary CLR property, so it cannot be a binding target and raises no change
    /// notification.
    /// </summary>
    internal CommandGroupViewModel ViewModel { get; set; }
  }
}
