/*
 * A Button that carries an image, its stretch mode and shadow settings as dependency properties
 * for a style or template to bind to. Defaults are a null image, Uniform stretch and a black
 * shadow color.
 */
namespace Devart.SytaTor.StartPage
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	internal class ImageButtonWithShadow : Button
	{
		public static readonly DependencyProperty ImageNormalProperty =
			DependencyProperty.Register("ImageNormal", typeof (ImageSource), typeof (ImageButtonWithShadow),
			                            new UIPropertyMetadata(null));

		public static readonly DependencyProperty ShadowColorProperty =
			DependencyProperty.Register("ShadowColor", typeof (Color), typeof (ImageButtonWithShadow),
			                            new UIPropertyMetadata(Colors.Black));

		public static readonly DependencyProperty ImageStretchProperty =
			DependencyProperty.Register("ImageStretch", typeof (Stretch), typeof (ImageButtonWithShadow),
			                            new UIPropertyMetadata(Stretch.Uniform));

		/// <summary>
		/// The metadata default is 0, but the constructor gives each instance 8.
		/// </summary>
		public static readonly DependencyProperty ShadowBlurRadiusProperty =
			DependencyProperty.Register("ShadowBlurRadius", typeof (int), typeof (ImageButtonWithShadow),
			                            new UIPropertyMetadata(0));

		public ImageButtonWithShadow()
		{
			// This is a local value, which in WPF outranks values supplied by styles, so a style
			// setter for ShadowBlurRadius does not change it; set the property on the element
			// itself.
			ShadowBlurRadius = 8;
		}

		public ImageSource ImageNormal
		{
			get { return (ImageSource) GetValue(ImageNormalProperty); }
			set { SetValue(ImageNormalProperty, value); }
		}

		public Stretch ImageStretch
		{
			get { return (Stretch) GetValue(ImageStretchProperty); }
			set { SetValue(ImageStretchProperty, value); }
		}

		public Color ShadowColor
		{
			get { return (Color) GetValue(ShadowColorProperty); }
			set { SetValue(ShadowColorProperty, value); }
		}

		public int ShadowBlurRadius
		{
			get { return (int) GetValue(ShadowBlurRadiusProperty); }
			set { SetValue(ShadowBlurRadiusProperty, value); }
		}
	}
}
