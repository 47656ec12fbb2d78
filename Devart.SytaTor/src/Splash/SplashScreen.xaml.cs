/*
 * WPF splash view whose resources and data context come from an assigned view model. Setting
 * ViewModel rebuilds the merged dictionaries (a shared theme from this assembly plus the model's
 * skin), copies the logo image's size into the model, then binds.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
using System.IO;
using System.ServiceModel;
 
namespace Devart.SytaTor.Splash
{
	/// <summary>
	/// Interaction logic for SplashScreen.xaml
	/// </summary>
	public partial class SplashScreen : UserControl
	{
		public SplashScreen()
		{
			InitializeComponent();
		}

		SplashScreenViewModel viewModel;
		internal SplashScreenViewModel ViewModel
		{
			get { return viewModel; }
			set
			{
				viewModel = value;

				// Runs before DataContext is set so skin resources and the logo size are in place
				// when bindings evaluate.
				UpdateSkin();
				
				this.DataContext = viewModel;
			}
		}

		private void UpdateSkin()
		{
			// Clearing first keeps repeated assignments from stacking dictionaries.
			Resources.MergedDictionaries.Clear();

			ResourceDictionary resource = new ResourceDictionary();
			resource.Source = new Uri(string.Format("pack://application:,,,/{0};component/startpagewpf/Themes/Common.xaml", Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location)));

			Resources.MergedDictionaries.Add(resource);
			Resources.MergedDictionaries.Add(ViewModel.SkinResources);

			ViewModel.ProductLogo.Width = imProductLogo.Width;
			ViewModel.ProductLogo.Height = imProductLogo.Height;
		}
	}
}
