/*
 * A Button that carries two image sources and a stretch mode as dependency properties so a style
 * or template can bind to them, with no behaviour of its own. The images default to null and the
 * stretch to Uniform.
 */
namespace Devart.SytaTor.StartPage
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	internal class ImageButton : Button
	{
		public static readonly DependencyProperty ImageNormalProperty =
			DependencyProperty.Register("ImageNormal", typeof (ImageSource), typeof (ImageButton),
			                            new UIPropertyMetadata(null));

		public static readonly DependencyProperty ImageHotProperty =
			DependencyProperty.Register("ImageHot", typeof (ImageSource), typeof (ImageButton),

			                            new UIPropertyMetadata(null));

		public static readonly DependencyProperty ImageStretchProperty =
			DependencyProperty.Register("ImageStretch", typeof (Stretch), typeof (ImageButton),
			                            new UIPropertyMetadata(Stretch.Uniform));

		/// <summary>
		/// These CLR properties only wrap GetValue and SetValue on the registered fields.
		/// </summary>
		public ImageSource ImageNormal
		{
			get { return (ImageSource) GetValue(ImageNormalProperty); }
			set { SetValue(ImageNormalProperty, value); }
		}

		public ImageSource ImageHot
		{
			get { return (ImageSource) GetValue(ImageHotProperty); }
			set { SetValue(ImageHotProperty, value); }
		}

		public Stretch ImageStretch
		{
			get { return (Stretch) GetValue(ImageStretchProperty); }
			set { SetValue(ImageStretchProperty, value); }
		}
	}
}
