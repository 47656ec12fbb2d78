/*
 * Returns Visible when a framework element needs more width than it currently has; a null value
 * gives Collapsed.
 */
using System.Windows;
using System.Windows.Data;

namespace Devart.SytaTor.StartPage
{
  internal class TrimmedTextBlockVisibilityConverter : IValueConverter
  {
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        return Visibility.Collapsed;
      }

      ((FrameworkElement)value).Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      // Measuring with unlimited space makes DesiredSize the element's unconstrained size. For
      // example, an ActualWidth of 120 against a desired width of 180 gives Visible. A value that
      // is not a FrameworkElement throws on the cast.
      return ((FrameworkElement)value).ActualWidth < ((FrameworkElement)value).DesiredSize.Width ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new System.NotSupportedException();
    }
  }
}
