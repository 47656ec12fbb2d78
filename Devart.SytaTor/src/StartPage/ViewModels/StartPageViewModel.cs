/*
 * Top-level view model of the start page. It holds product branding, the news-feed view model,
 * link commands set by its owner, and the content view model for the page body. A
 * ResourceDictionary of colours and brushes is kept in step with the shell's visual style. The
 * constructor subscribes to StyleChanged and runs the handler once, so the dictionary is filled
 * before first use. Each style change rewrites the entries, clears the cached edition brush and
 * notifies the content view model. Dispose detaches the handler and disposes the feed view model.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Devart.SytaTor.Studio;
using Devart.Shell;
using Devart.Shell.Common;
using ICommand = System.Windows.Input.ICommand;

namespace Devart.SytaTor.StartPage.ViewModels
{
    internal class StartPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The property name used when Skin raises change notifications.
        /// </summary>
        public static readonly string SkinProperty = "Skin";

        /// <summary>
        /// A single instance is kept for the view model's lifetime and its entries are overwritten
        /// in place, so anything holding this dictionary sees each style update.
        /// </summary>
        private readonly ResourceDictionary skinResources = new ResourceDictionary();
        private string skin;

        private Brush editionColor;

        public StartPageViewModel()
        {
            ProductLogo = XamlImage.LoadFrameworkElement(Resource.Logo, 65, 75);
            RssViewModel = new RssViewModel();
            // The feed's navigation command is supplied here because RssViewModel does not create
            // one.
            RssViewModel.RequestNavigate = new OpenUrlCommand(string.Empty, "startpage");
            ServiceManager.VisualStyle.StyleChanged += VisualStyle_StyleChanged;
            // Passes the style service as sender because the handler casts sender to
            // IVisualStyleService.
            VisualStyle_StyleChanged(ServiceManager.VisualStyle, System.EventArgs.Empty);
        }

        public ResourceDictionary SkinResources
        {
            get
            {
                return skinResources;
            }
        }

        /// <summary>
        /// Set on every style change without raising a change notification.
        /// </summary>
        public bool IsDark { get; private set; }

        public string Skin
        {
            get
            {
                return skin;
            }

            set
            {
                if (skin != value)
                {
                    skin = value;
                    OnPropertyChanged(SkinProperty);
                }
            }
        }

        public Visibility EditionVisible
        {
            get
            {
                // Edition raises no notification, so this visibility is only correct for bindings
                // read after Edition is set.
                if (!string.IsNullOrEmpty(Edition))
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        public string Edition { get; set; }

        public string ProductNameLine1 { get; set; }

        public string ProductNameLine2 { get; set; }

        public object ProductLogo { get; private set; }

        public Brush EditionColor
        {
            get
            {
                // The brush is built on first read from the edition's colour, and rebuilt after
                // the setter stores null.
                if (editionColor == null)
                {
                    System.Drawing.Color colorProduct = ProductPresentation.GetEditionColor(Edition);
                    editionColor = new SolidColorBrush(Color.FromRgb(colorProduct.R, colorProduct.G, colorProduct.B));
                }

                return editionColor;
            }

            set
            {
                editionColor = value;
                OnPropertyChanged("EditionColor");
            }
        }

        public IContentViewModel ContentViewModel { get; set; }

        /// <summary>
        /// ContentViewModel must be set before this is read.
        /// </summary>
        public IContentView ContentView
        {
            get
            {
                return ContentViewModel.View;
            }
        }

        public Visibility TourVisible
        {
            get
            {
                if (this.TourCommand == null)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public Visibility ShopingCartVisible
        {
            get
            {
                // Always Collapsed, whatever the other properties hold.
                return Visibility.Collapsed;
            }
        }

        public RssViewModel RssViewModel { get; private set; }

        public ICommand SupportCommand { get; set; }

        public ICommand HelpCommand { get; set; }

        public ICommand BlogCommand { get; set; }

        public ICommand ForumCommand { get; set; }

        public ICommand DevartCommand { get; set; }

        public ICommand FeedbackCommand { get; set; }

        public ICommand BuyCommand { get; set; }

        public ICommand TourCommand { get; set; }

        public void Dispose()
        {
            var vsService = ServiceManager.TryGetService<IVisualStyleService>();

            if (vsService != null)
            {
                vsService.StyleChanged -= VisualStyle_StyleChanged;
            }

            if (RssViewModel != null)
            {
                RssViewModel.Dispose();
                // Clearing the property makes a second Dispose call skip the feed view model.
                RssViewModel = null;
            }
        }

        private void VisualStyle_StyleChanged(object sender, System.EventArgs e)
        {
            // The sender must be an IVisualStyleService, or the cast throws InvalidCastException.
            IVisualStyleService visualStyle = (IVisualStyleService)sender;
            // Plain colour entries come first; the brush entries below are built from the same
            // skin colours.
            skinResources["WindowColor"] = visualStyle.GetColor(SkinColors.Window).ToWpfColor();
            skinResources["ForeColor"] = visualStyle.GetColor(SkinColors.WindowText).ToWpfColor();
            skinResources["TextHighLight"] = visualStyle.GetColor(SkinColors.ControlText).ToWpfColor();
            skinResources["BorderColor"] = visualStyle.GetColor(SkinColors.ControlDark).ToWpfColor();
            skinResources["RssForeColor"] = visualStyle.GetColor(SkinColors.ControlText).ToWpfColor();
            skinResources["RssBackground"] = visualStyle.GetColor(SkinColors.Window).ToWpfColor();
            skinResources["HeaderColor"] = visualStyle.GetColor(SkinColors.Header).ToWpfColor();
            // Alpha 100 of 255 makes the selection a translucent tint of ControlText.
            skinResources["SelectionColor"] = System.Drawing.Color.FromArgb(100, visualStyle.GetColor(SkinColors.ControlText)).ToWpfColor();                        
            skinResources["TabHeaderDecorationColor"] = visualStyle.GetColor(SkinColors.ControlText).ToWpfColor();

            skinResources["WindowColorBrush"] = new SolidColorBrush(visualStyle.GetColor(SkinColors.Window).ToWpfColor());
            skinResources["ForeColorBrush"] = new SolidColorBrush(visualStyle.GetColor(SkinColors.WindowText).ToWpfColor());
            skinResources["TextHighLightBrush"] = new SolidColorBrush(visualStyle.GetColor(SkinColors.ControlText).ToWpfColor());
            skinResources["BorderColorBrush"] = new SolidColorBrush(visualStyle.GetColor(SkinColors.ControlDark).ToWpfColor());
            // Alpha 180 of 255 gives grayed text a partly transparent WindowText colour.
            skinResources["GrayedTextBrush"] = new SolidColorBrush(System.Drawing.Color.FromArgb(180, visualStyle.GetColor(SkinColors.WindowText)).ToWpfColor());

            IsDark = visualStyle.IsDark;
            this.Skin = visualStyle.Style.ToString();
            // Storing null both drops the cached brush and raises EditionColor, so bindings
            // re-read it and get a brush for the new style.
            this.EditionColor = null;

            // ContentViewModel is still null during the call from the constructor.
            if (ContentViewModel != null)
            {
                ContentViewModel.SkinChanged();
            }
        }
    }
}
