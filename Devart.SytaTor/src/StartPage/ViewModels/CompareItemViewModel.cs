/*
 * View model for one comparison entry on the start page, with a title and a source side and a
 * target side. Each side carries server, database, category and snapshot details, plus images for
 * both sides and for the arrow between them. Image setters raise PropertyChanged only when the
 * value changes, and the plain auto-properties raise nothing. The visibility and column-width
 * properties are computed on each read from the string properties and raise no notification, so
 * bindings do not refresh them when those strings change later.
 */
using Devart.SytaTor.Snapshot;
using Devart.Shell.Common;
using System;
using System.Windows;
using System.Windows.Media;

namespace Devart.SytaTor.StartPage.ViewModels
{
  internal class CompareItemViewModel : ViewModelBase
  {
    private object sourceImage;
    private object targetImage;
    private object arrowImage;
    private ImageSource sourceCategoryImage;
    private ImageSource targetCategoryImage;

    internal CompareItemViewModel()
    {
      // Only TitleEnabled is set here. BorderVisible keeps its default, Visible, the zero value of
      // the Visibility enum.
      TitleEnabled = true;
    }

    public string Moniker { get; set; }

    public string Title { get; set; }

    public string Path { get; set; }

    public StorageType SourceType { get; set; }

    public string SourceServer { get; set; }

    public object ArrowImage
    {
      get { return arrowImage; }
      set
      {
        // The comparison is by reference, so assigning the same object again raises no
        // notification.
        if (arrowImage != value)
        {
          arrowImage = value;
          OnPropertyChanged("ArrowImage");
        }
      }
    }

    public object SourceImage
    {
      get { return sourceImage; }

      set
      {
        if (sourceImage != value)
        {
          sourceImage = value;
          OnPropertyChanged("SourceImage");
        }
      }
    }

    public string SourceServerTitle { get; set; }

    public string SourceDatabaseTitle { get; set; }

    public Guid SourceCategoryId { get; set; }

    public string SourceCategory {get; set;}

    public ImageSource SourceCategoryImage
    {
      get { return sourceCategoryImage; }
      set
      {
        if (sourceCategoryImage != value)
        {
          sourceCategoryImage = value;
          OnPropertyChanged("SourceCategoryImage");
        }
      }
    }

    public string SourceDatabase { get; set; }

    public ISnapshotInfo SourceSnapshotInfo { get; set; }

    public StorageType TargetType { get; set; }

    public string TargetServer { get; set; }

    public string TargetDatabase { get; set; }

    public Guid TargetCategoryId { get; set; }

    public string TargetCategory { get; set; }

    public object TargetImage
    {
      get { return targetImage; }
      set
      {
        if (targetImage != value)
        {
          targetImage = value;
          OnPropertyChanged("TargetImage");
        }
      }
    }

    public string TargetServerTitle { get; set; }

    public string TargetDatabaseTitle { get; set; }

    public ImageSource TargetCategoryImage
    {
      get { return targetCategoryImage; }
      set
      {
        if (targetCategoryImage != value)
        {
          targetCategoryImage = value;
          OnPropertyChanged("TargetCategoryImage");
        }
      }
    }

    public ISnapshotInfo TargetSnapshotInfo { get; set; }

    public bool TitleEnabled { get; set; }

    public Visibility SourceCategoryVisible
    {
      get
      {
        // A null or empty category collapses the category row.
        if (string.IsNullOrEmpty(SourceCategory))
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    public Visibility TargetCategoryVisible
    {
      get
      {
        if (string.IsNullOrEmpty(TargetCategory))
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    public Visibility BorderVisible { get; set; }

    public Visibility SourceVisible
    {
      get
      {
        // A side is shown when either its server or its database is set, so a source with only a
        // database name still appears.
        if (!string.IsNullOrEmpty(SourceServer) ||
          !string.IsNullOrEmpty(SourceDatabase))
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    public Visibility TargetVisible
    {
      get
      {
        if (!string.IsNullOrEmpty(TargetServer) ||
          !string.IsNullOrEmpty(TargetDatabase))
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    public Visibility TargetDatabaseVisible
    {
      get
      {
        // Depends only on the database, so a target with just a server shows its side but hides
        // the database row.
        if (!string.IsNullOrEmpty(TargetDatabase))
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }

    public Visibility DetailsVisible
    {
      get
      {
        // Collapses only when neither side is visible.
        if (SourceVisible != Visibility.Visible &&
          TargetVisible != Visibility.Visible)
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    public GridLength SourceColumnWidth
    {
      get
      {
        // A hidden source column shrinks to its content with Auto. Otherwise it takes one star
        // share of the free width, which is half of it if the other column is also 1*.
        if (SourceVisible != Visibility.Visible)
          return GridLength.Auto;
        return new GridLength(1, GridUnitType.Star);
      }
    }
  }
}
