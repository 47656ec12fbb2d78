/*
 * Holds what the splash screen shows: the two product-name lines with their font sizes, the logo,
 * the edition text and colour, the version, the beta mark and the skin colours. A single shared
 * instance is reached through Instance. The constructor sets only fixed defaults; Initialize must
 * then be called once to fill everything else from the product information, the executing
 * assembly's ProductInfoAttribute and the visual style service. The properties are plain
 * auto-properties, so a view sees whatever values exist when it reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Devart.SytaTor.StartPage;

namespace Devart.SytaTor.Splash
{
    internal class SplashScreenViewModel : Devart.Shell.Common.ViewModelBase
    {
        /// <summary>
        /// Created on the first read of Instance and shared from then on.
        /// </summary>
        private static SplashScreenViewModel instance;
        private System.Windows.ResourceDictionary skinResources = new System.Windows.ResourceDictionary();
        
        protected SplashScreenViewModel()
        {
            ProductName1FontSize = 32;
            ProductName2FontSize = 21;
            // Initialize never changes this, so the edition stays hidden unless another caller
            // sets it.
            EditionVisible = System.Windows.Visibility.Collapsed;
        }
        
        public static SplashScreenViewModel Instance { get
            {
                if (instance == null) {
                    instance = new SplashScreenViewModel();
                }
                return instance;
            } }
        
        public void Initialize(Devart.Shell.IProductInfo productInfo)
        {
            // The attribute is read from the assembly holding this class, and ProductPrefix below
            // is used unchecked, so that assembly must carry ProductInfoAttribute.
            Devart.Shell.ProductInfoAttribute productInfoAttribute = System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(Devart.Shell.ProductInfoAttribute)) as Devart.Shell.ProductInfoAttribute;
            ProductName1 = productInfo.GetString(Devart.Shell.ProductInfoString.ProductTitle);
            // With the constructor defaults, this second name is shown at size 21, against 32 for
            // the product title.
            ProductName2 = productInfoAttribute.ProductPrefix;
            // The Logo XAML root must be a FrameworkElement, or ProductLogo ends up null.
            ProductLogo = System.Windows.Markup.XamlReader.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(global::Resource.Logo))) as FrameworkElement;
            // Edition is upper-cased before the colour lookup, so the lookup always receives the
            // upper-case name.
            Edition = productInfo.GetString(Devart.Shell.ProductInfoString.Edition).ToUpperInvariant();
            System.Drawing.Color color = Devart.SytaTor.Studio.ProductPresentation.GetEditionColor(Edition);
            // Alpha is dropped, so the edition brush is always opaque.
            System.Windows.Media.Brush wpfBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
            Version = string.Format("{0}: {1}.{2}.{3}", Devart.Shell.GlossaryRes.Version, productInfo.Version.Major, productInfo.Version.Minor, productInfo.Version.Build);
            // Only a beta build shows the beta mark; every other build type collapses it.
            BetaVisibility = (productInfo.BuildType ==  Devart.Shell.BuildType.Beta) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The result is used without a null check, so the visual style service must be
            // registered before Initialize runs.
            Devart.Shell.IVisualStyleService visualStyleService = Devart.Shell.ServiceManager.GetService<Devart.Shell.IVisualStyleService>();
            // ResourceDictionary.Add throws on an existing key, so Initialize may run only once
            // per instance.
            skinResources.Add("WindowColor", visualStyleService.GetColor(Devart.Shell.SkinColors.WindowColor).ToWpfColor());
            // WindowText is stored twice, as a colour under ForeColor and as a brush under
            // ForeColorBrush, so the view can use whichever form a property needs.
            skinResources.Add("ForeColor", visualStyleService.GetColor(Devart.Shell.SkinColors.WindowText).ToWpfColor());
            skinResources.Add("BorderColorBrush", new System.Windows.Media.SolidColorBrush(visualStyleService.GetColor(Devart.Shell.SkinColors.BorderColor).ToWpfColor()));
            skinResources.Add("ForeColorBrush", new System.Windows.Media.SolidColorBrush(visualStyleService.GetColor(Devart.Shell.SkinColors.WindowText).ToWpfColor()));
            // EditionColor holds the opaque brush built from the edition lookup, not a Color
            // value.
            skinResources.Add("EditionColor", wpfBrush);
        }
        
        public System.Windows.Visibility EditionVisible { get; set; }
        
        public string ProductName1 { get; set; }

        public string ProductName2 { get; set; }

        public int ProductName1FontSize { get; set; }

        public int ProductName2FontSize { get; set; }

        public string Edition { get; set; }

        public string Version { get; set; }

        public System.Windows.Visibility BetaVisibility { get; set; }

        /// <summary>
        /// Remains null until Initialize loads the logo.
        /// </summary>
        public FrameworkElement ProductLogo { get; private set; }

        /// <summary>
        /// Always returns the same dictionary, which stays empty until Initialize adds its five
        /// skin entries.
        /// </summary>
        public ResourceDictionary SkinResources
        {
            get { return skinResources; }
        }
    }
}
