using System.Windows;
using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.ViewModels
{
	/// <summary>
	/// The view model of the start page's content part.
	/// </summary>
	internal interface IContentViewModel
	{
		IContentView View { get; }

		/// <summary>
		/// Reloads the images drawn for the previous skin.
		/// </summary>
		void SkinChanged();
	}

	/// <summary>
	/// Reads what the start page shows of a recent file.
	/// </summary>
	internal interface IFileMetadataProvider
	{
		FrameworkElement GetImage(StorageType storageType, bool source);

		/// <summary>
		/// The row of the recent file, or null when the file is gone.
		/// </summary>
		ViewModelBase LoadFileViewModel(string filePath);
	}
}
