// Stand-in for the vendor IDE shell (Devart.Shell.Controls, Devart.Shell.Common): controls, view model base, XAML images.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Devart.Shell.Controls
{
	/// <summary>A user control that scales with the system font.</summary>
	public class ScalableControl : UserControl
	{
		public ScalableControl()
		{
			AutoScaleMode = AutoScaleMode.Font;
		}
	}

	/// <summary>The shell's grid view: fits the columns to their contents after a layout change unless told not to.</summary>
	public class CustomGridView : DevExpress.XtraGrid.Views.Grid.GridView
	{
		public CustomGridView()
		{
			GridControl.DataBindingComplete += (sender, e) => OnLayoutChanged();
		}

		protected virtual bool CanBestFitAfterLayoutChanged()
		{
			return true;
		}

		protected void OnLayoutChanged()
		{
			if (CanBestFitAfterLayoutChanged())
			{
				BestFitColumns();
			}
		}
	}
}

namespace Devart.Shell.Common
{
	/// <summary>Base of view models: raises PropertyChanged.</summary>
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>Loads XAML images (WPF; used by the start page only).</summary>
	public static class XamlImage
	{
		public static System.Windows.FrameworkElement LoadFrameworkElement(string xaml, int width, int height)
		{
			System.Windows.FrameworkElement element = (System.Windows.FrameworkElement)System.Windows.Markup.XamlReader.Parse(xaml);
			element.Width = width;
			element.Height = height;
			return element;
		}
	}
}
