/*
 * Cancels system DPI scaling for its child by applying the inverse device transform as a layout
 * transform once loaded.
 */
using System.Windows.Controls;
using System.Windows;
using System.ServiceModel;
using System.Windows.Media;

namespace Devart.SytaTor.Splash
{
	public class DpiDecorator : Decorator
	{
		public DpiDecorator()
		{
			this.Loaded += (s, e) =>
			{
				var source = PresentationSource.FromVisual(this);
				var tr = source.CompositionTarget.TransformToDevice;
				// At 144 DPI M11 is 1.5, giving scale 0.667, so one layout unit spans one device
				// pixel.
				var dpiTransform = new ScaleTransform(1 / tr.M11, 1 / tr.M22);
				if (dpiTransform.CanFreeze)
				{
					dpiTransform.Freeze();
				}

				this.LayoutTransform = dpiTransform;
			};
		}
	}
}
