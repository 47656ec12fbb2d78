/*
 * Backs the start-page content that lists shell commands and recent comparison files. Recent files
 * come from IRecentFilesService. A file is kept only if it exists and has RecentFileExtension;
 * FileMetadataProvider then turns it into a CompareItemViewModel, which gets category names and
 * images cached per GUID. The list reloads whenever the service reports a change, and once more
 * one second after subscribing. If the service is not loaded yet, subscription waits for a
 * service-created event. On a skin change the category cache is dropped and all images are
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Mvvm;
using Devart.SytaTor.StartPage.Commands;
using Devart.Shell;
using Devart.Shell.Common;
using Bitmap = System.Drawing.Bitmap;
using ICommand = System.Windows.Input.ICommand;

namespace Devart.SytaTor.StartPage.ViewModels
{
    internal class ToolsStartPageViewModel : DevExpress.Xpf.Mvvm.ViewModelBase, IContentViewModel
    {
        private CompareStartPageContent view;
        private ObservableCollection<RecentItemViewModel> commandItems;
        private ObservableCollection<CompareItemViewModel> filesItems;
        private Timer updateTimer;
        private ICategoryService categoryService;
        /// <summary>
        /// Keyed by category GUID. Only categories that were found are cached, so an unknown GUID
        /// is queried again on each lookup.
        /// </summary>
        private Dictionary<Guid, CategoryCache> categoriesCache;

        internal ToolsStartPageViewModel()
        {
            categoriesCache = new Dictionary<Guid, CategoryCache>();
            SytaTorCommand = new OpenRecentFileCommand();
            // The open command gets this instance so it can remove entries from FilesItems.
            OpenProjectCommand = new OpenCompareDocumentCommand(this);
            AdviseRecentEvents();
        }

        public IFileMetadataProvider FileMetadataProvider { get; set; }

        public IContentView View
        {
            get
            {
                // The view is created once, on first access, with this view model as its
                // DataContext.
                if (view == null)
                {
                    view = new CompareStartPageContent();
                    view.DataContext = this;
                }

                return view;
            }
        }

        public ICommand SytaTorCommand { get; }

        public ICommand OpenProjectCommand { get; }

        public ObservableCollection<RecentItemViewModel> CommandItems
        {
            get
            {
                if (commandItems == null)
                {
                    commandItems = new ObservableCollection<RecentItemViewModel>();
                }

                return commandItems;
            }
        }

        public ObservableCollection<CompareItemViewModel> FilesItems
        {
            get
            {
                if (filesItems == null)
                {
                    filesItems = new ObservableCollection<CompareItemViewModel>();
                }

                return filesItems;
            }
        }

        public string RecentFileExtension { get; set; }

        public void SkinChanged()
        {
            // Category images depend on the skin, so cached ones are discarded before rebuilding.
            categoriesCache.Clear();
            UpdateCommandsImages();
            UpdateRecentFilesImages();
        }

        private void UpdateCommandsImages()
        {
            foreach (RecentItemViewModel item in CommandItems)
            {
                string xaml = ServiceManager.Images.GetXaml(item.ImageId, SkinColors.Window);
                item.Image = XamlImage.LoadFrameworkElement(xaml, 24, 24);
            }
        }

        private void UpdateRecentFilesImages()
        {
            foreach (CompareItemViewModel item in FilesItems)
            {
                if (item.SourceType != StorageType.Empty)
                {
                    CategoryCache sourceCategoryCache = GetCategory(item.SourceCategoryId);

                    item.ArrowImage = XamlImage.LoadFrameworkElement(ServiceManager.Images.GetXaml(837, SkinColors.Window), 32, 32);
                    item.SourceImage = FileMetadataProvider.GetImage(item.SourceType, true);
                    item.SourceCategoryImage = sourceCategoryCache != null ? sourceCategoryCache.CategoryImage : null;
                }

                if (item.TargetType != StorageType.Empty)
                {
                    CategoryCache targetCategoryCache = GetCategory(item.TargetCategoryId);
                    item.TargetCategoryImage = targetCategoryCache != null ? targetCategoryCache.CategoryImage : null;
                    item.TargetImage = FileMetadataProvider.GetImage(item.TargetType, false);
                }
            }
        }

        private void AdviseRecentEvents()
        {
            if (ServiceManager.IsServiceLoaded<IRecentFilesService>())
            {
                ServiceManager.GetService<IRecentFilesService>().Changed += documents_ListChanged;
                updateTimer = new Timer();
                // Used as a one-shot timer: the first tick stops it and reloads, filling the list
                // about a second after subscribing.
                updateTimer.Interval = 1000;
                updateTimer.Tick += updateTimer_Tick;
                updateTimer.Start();
            }
            else
            {
                ServiceManager.ServiceCreated += ServiceManager_ServiceCreated;
            }
        }

        private void documents_ListChanged(object sender, EventArgs e)
        {
            ReloadItems();
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            updateTimer.Stop();
            ReloadItems();
        }

        public void ReloadItems()
        {
            // Every change rebuilds the whole list rather than updating entries in place.
            FilesItems.Clear();
            LoadFilesTopics();
        }

        private void LoadFilesTopics()
        {
            foreach (string item in ServiceManager.GetService<IRecentFilesService>().RecentFiles)
            {
                // Missing files and files with other extensions are skipped here but stay in the
                // service's list.
                if (!File.Exists(item) || !IsRecentDocument(item))
                {
                    continue;
                }

                // FileMetadataProvider must be set by now; a null result skips the file.
                var vm = (CompareItemViewModel)FileMetadataProvider.LoadFileViewModel(item);
                if (vm != null)
                {
                    CategoryCache sourceCategory = GetCategory(vm.SourceCategoryId);
                    CategoryCache targetCategory = GetCategory(vm.TargetCategoryId);

                    vm.SourceCategory = sourceCategory != null ? sourceCategory.CategoryString : null;
                    vm.TargetCategory = targetCategory != null ? targetCategory.CategoryString : null;

                    vm.SourceCategoryImage = sourceCategory != null ? sourceCategory.CategoryImage : null;
                    vm.TargetCategoryImage = targetCategory != null ? targetCategory.CategoryImage : null;                    

                    FilesItems.Add(vm);
                }
            }

            // A disabled placeholder entry keeps the list from showing empty.
            if (FilesItems.Count == 0)
            {
                FilesItems.Add(new CompareItemViewModel
                {
                    Title = StudioSR.RecentFilesControl_NoRecentProjects,
                    Path = StudioSR.RecentFilesControl_NoRecentProjectsDescription,
                    TitleEnabled = false
                });
            }

            // The list always has at least one item here, thanks to the placeholder, so the last
            // entry's border can be hidden safely.
            FilesItems[FilesItems.Count - 1].BorderVisible = Visibility.Collapsed;
        }

        private void ServiceManager_ServiceCreated(Guid serviceId, object service)
        {
            // Reacts to IDocumentService creation, then re-runs the subscription check and
            // detaches this handler.
            if (serviceId == typeof(IDocumentService).GUID)
            {
                AdviseRecentEvents();
                ServiceManager.ServiceCreated -= ServiceManager_ServiceCreated;
            }
        }

        /// <summary>
        /// Cache hits return at once. An empty GUID, an ArgumentException from the lookup, or an
        /// unavailable category service all give null, and nothing is cached for them.
        /// </summary>
        private CategoryCache GetCategory(Guid categoryId)
        {
            if (categoriesCache.ContainsKey(categoryId))
            {
                return categoriesCache[categoryId];
            }

            if (categoryService == null)
            {
                categoryService = ServiceManager.GetService<ICategoryService>();
                if (categoryService == null)
                {
                    return null;
                }
            }

            ICategory category = null;
            try
            {
                category = categoryId == Guid.Empty ? null : categoryService.GetCategory(categoryId);
            }
            catch (ArgumentException)
            {
            }

            CategoryCache cache = null;
            if (category != null)
            {
                ICategoryImageProvider imageProvider = categoryService.GetCategoryImageProviderByCategory(categoryId);
                // The provider's image is cast to Bitmap, and the name is wrapped in parentheses:
                // a category named "X" is shown as "(X)".
                cache = new CategoryCache(categoryId, ((Bitmap)imageProvider.GetImage(categoryId)).ToBitmapSource(), "(" + category.Name + ")");
                categoriesCache.Add(categoryId, cache);
            }

            return cache;
        }

        private bool IsRecentDocument(string moniker)
        {
            // Path.GetExtension includes the leading dot and the match ignores case, so
            // RecentFileExtension needs the dot; with ".abc", "a.ABC" matches, while a null
            // extension matches nothing.
            return Path.GetExtension(moniker).Equals(RecentFileExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An immutable record of one category's image and its parenthesised display name.
        /// </summary>
        private class CategoryCache
        {
            public CategoryCache(Guid categoryId, ImageSource categoryImage, string categoryString)
            {
                CategoryId = categoryId;
                CategoryImage = categoryImage;
                CategoryString = categoryString;
            }

            public Guid CategoryId { get; private set; }

            public ImageSource CategoryImage { get; private set; }

            public string CategoryString { get; private set; }
        }
    }
}
