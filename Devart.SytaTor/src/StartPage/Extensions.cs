/*
 * Converts System.Drawing bitmaps and colors into their WPF counterparts for the start page.
 */
namespace Devart.SytaTor.StartPage
{
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media;
	using Devart.Common;

	internal static class Extensions
	{
		internal static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(this System.Drawing.Bitmap source)
		{
			System.IntPtr handle = source.GetHbitmap();
			System.Windows.Media.Imaging.BitmapSource result = Imaging.CreateBitmapSourceFromHBitmap(
				handle, System.IntPtr.Zero, Int32Rect.Empty,
				System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

			// GetHbitmap allocates a GDI bitmap that the caller owns, so the handle is released
			// once the BitmapSource has been created from it.
			UnsafeNativeMethods.DeleteObject(handle);

			return result;
		}

		internal static Color ToWpfColor(this System.Drawing.Color source)
		{
			return Color.FromArgb(source.A, source.R, source.G, source.B);
		}
	}
}
