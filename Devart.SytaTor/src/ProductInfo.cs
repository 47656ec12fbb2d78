/*
 * Supplies the product identity the shell reads through IProductInfo: names, version, icon, images
 * and a set of links and strings. The constructor reads a ProductInfoAttribute from the executing
 * assembly and composes the short, display, build and full names from it. The protected setters
 * let derived classes fill the remaining links. GetString routes every request through one switch
 * on ProductInfoString and turns null into an empty string, so links that were never set read as
 * empty. The icon is loaded from a manifest resource on first access and then cached.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.SytaTor
{
	/// <summary>
	/// Product information.
	/// </summary>
	internal class ProductInfo : IProductInfo
	{
		protected const string Studio = "sytaTor Studio";
		protected const string WwwDevart = "www.devart.com/";
		protected const string HttpDevart = "http://www.devart.com/";
		protected const string HttpDocsDevart = "http://docs.devart.com/";
		protected const string HttpDevartUserVoice = "http://devart.uservoice.com/";

		/// <summary>
		/// Defaults to "Standard" in the constructor. It also drives LicenseEdition, where any
		/// value outside the four known editions maps to "Russian".
		/// </summary>
		protected string productEdition;
		protected string productEditionSite;
		private string productUsageRestriction;
		private string homePageLink;
		private string emailName;
		private string email;
		private string supportLink;
		private string orderLink;
		private string forumLink;
		private string blogLink;
		private string documentationLink;
		private string feedbackLink;
		private string productTourLink;
		private string moreToolsLink;
		private string suggestFeatureLink;
		private string editionComparisonLink;
		private string visualStudioGalleryLink;
		private string helpNamespace;
		private string configFolderName;
		private Version version;
		private Icon icon;
		private string siteCode;
		private string siteTargetIde;
		private string topProductLink;
		private string lockedFeaturesRestrictionMessage;
		/// <summary>
		/// Built as CompanyName, a space, then ConfigFolderName, and returned for ProductMutex.
		/// </summary>
		private string productMutex;

		/// <summary>
		/// The attribute is dereferenced without a check, so an assembly lacking
		/// ProductInfoAttribute fails here with a NullReferenceException.
		/// </summary>
		public ProductInfo()
		{
			ImageResourceName = "App.png";
			IconResourceName = "App.ico";
			AboutImageName = "About.jpg";

			Assembly assembly = Assembly.GetExecutingAssembly();
			ProductInfoAttribute attribute = Attribute.GetCustomAttribute(assembly, typeof(ProductInfoAttribute)) as ProductInfoAttribute;

			// The year is appended only when present. For example, name N with year Y gives "N Y",
			// and name N with no year gives just "N".
			ProductShortName = string.IsNullOrEmpty(attribute.ProductYear)
				? attribute.ProductName
				: string.Format("{0} {1}", attribute.ProductName, attribute.ProductYear);

			// ProductName is the short name followed by the edition and then the prefix, each with
			// a leading space and only when non-empty.
			StringBuilder builder = new StringBuilder(ProductShortName);
			if (!string.IsNullOrEmpty(attribute.ProductEdition))
				builder.Append(" ").Append(attribute.ProductEdition);
			if (!string.IsNullOrEmpty(attribute.ProductPrefix))
				builder.Append(" ").Append(attribute.ProductPrefix);
			ProductName = builder.ToString();

			// Setting Length to 0 reuses the builder. The build name keeps the short name and
			// prefix but uses the build type in place of the edition.
			builder.Length = 0;
			builder.Append(ProductShortName);
			if (!string.IsNullOrEmpty(attribute.BuildType))
				builder.Append(" ").Append(attribute.BuildType);
			if (!string.IsNullOrEmpty(attribute.ProductPrefix))
				builder.Append(" ").Append(attribute.ProductPrefix);
			ProductBuildName = builder.ToString();

			// The full name is the build-name pattern with the company name and a space in front.
			builder.Length = 0;
			builder.Append(attribute.CompanyName).Append(" ").Append(ProductShortName);
			if (!string.IsNullOrEmpty(attribute.BuildType))
				builder.Append(" ").Append(attribute.BuildType);
			if (!string.IsNullOrEmpty(attribute.ProductPrefix))
				builder.Append(" ").Append(attribute.ProductPrefix);
			ProductFullName = builder.ToString();

			builder.Length = 0;
			builder.Append(attribute.CompanyName).Append(" ").Append(attribute.ConfigFolderName);
			productMutex = builder.ToString();

			configFolderName = attribute.ConfigFolderName;
			version = assembly.GetName().Version;
			// Edition fields are protected so derived classes can assign them directly. Version
			// and email can be replaced through SetVersion and SetEmail.
			productUsageRestriction = string.Empty;
			productEdition = "Standard";
			productEditionSite = "Std";
			SetEmail("support@fenravia.com");
		}

		/// <summary>
		/// Returns the first manifest resource whose name ends with IconResourceName, ignoring
		/// case, so a namespace-prefixed name such as "X.App.ico" matches. Returns null when no
		/// name matches or the stream comes back null.
		/// </summary>
		protected virtual Icon LoadIcon()
		{
			foreach (string resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				if (resourceName.EndsWith(IconResourceName, StringComparison.InvariantCultureIgnoreCase))
				{
					Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
					if (stream != null)
						return new Icon(stream);
				}
			}
			return null;
		}

		protected string ProductName { get; private set; }

		protected string ProductShortName { get; private set; }

		protected string ProductBuildName { get; private set; }

		protected string ProductFullName { get; private set; }

		/// <summary>
		/// The constructor sets these image names. GetImage returns null for any of them left null
		/// or empty.
		/// </summary>
		protected string ImageResourceName { get; set; }

		protected string IconResourceName { get; set; }

		protected string AboutImageName { get; set; }

		protected void SetVersion(Version productVersion)
		{
			version = productVersion;
		}

		protected void SetHomePage(string address)
		{
			if (address.StartsWith("http://"))
			{
				homePageLink = address;
				return;
			}
			homePageLink = "http://" + address;
		}

		/// <summary>
		/// Keeps the bare address for EmailName and a "mailto:" form for Email.
		/// </summary>
		protected void SetEmail(string address)
		{
			emailName = address;
			email = "mailto:" + address;
		}

		/// <summary>
		/// Follows the same prefix rule as SetHomePage.
		/// </summary>
		protected void SetSupport(string address)
		{
			if (address.StartsWith("http://"))
			{
				supportLink = address;
				return;
			}
			supportLink = "http://" + address;
		}

		/// <summary>
		/// Follows the same prefix rule as SetHomePage.
		/// </summary>
		protected void SetOrderLink(string address)
		{
			if (address.StartsWith("http://"))
			{
				orderLink = address;
				return;
			}
			orderLink = "http://" + address;
		}

		/// <summary>
		/// Unlike the home, support and order setters, this setter and the ones after it store the
		/// value exactly as given.
		/// </summary>
		protected void SetForumLink(string address)
		{
			forumLink = address;
		}

		protected void SetBlogLink(string address)
		{
			blogLink = address;
		}

		protected void SetDocumentationLink(string address)
		{
			documentationLink = address;
		}

		protected void SetFeedbackLink(string address)
		{
			feedbackLink = address;
		}

		protected void SetProductTourLink(string address)
		{
			productTourLink = address;
		}

		protected void SetMoreToolsLink(string address)
		{
			moreToolsLink = address;
		}

		protected void SetSuggestFeatureLink(string address)
		{
			suggestFeatureLink = address;
		}

		protected void SetEditionComparisonLink(string address)
		{
			editionComparisonLink = address;
		}

		protected void SetHelpNamespace(string helpNS)
		{
			helpNamespace = helpNS;
		}

		protected void SetSiteCode(string siteCode)
		{
			this.siteCode = siteCode;
		}

		protected void SetSiteTargetIde(string siteTargetIde)
		{
			this.siteTargetIde = siteTargetIde;
		}

		protected void SetTopProductLink(string topProductLink)
		{
			this.topProductLink = topProductLink;
		}

		/// <summary>
		/// Kept only as a forwarder to SetLockedFeaturesRestrictionMessage.
		/// </summary>
		[Obsolete("Use SetLockedFeaturesRestrictionMessage")]
		protected void SetRestrictionMessage(string message)
		{
			SetLockedFeaturesRestrictionMessage(message);
		}

		protected void SetLockedFeaturesRestrictionMessage(string message)
		{
			lockedFeaturesRestrictionMessage = message;
		}

		protected void SetVisualStudioGalleryLink(string url)
		{
			visualStudioGalleryLink = url;
		}

		/// <summary>
		/// May return null for any field no setter has filled. GetString turns that null into an
		/// empty string.
		/// </summary>
		private string InternalGetString(ProductInfoString infoType)
		{
			switch (infoType)
			{
				case ProductInfoString.CompanyName:
					return "Devart";
				case ProductInfoString.CompanySite:
					return "www.devart.com";
				case ProductInfoString.ProductName:
					return ProductName;
				case ProductInfoString.Copyright:
					// Formatted with the shell's locale and the year at the moment of the call.
					return string.Format(ServiceManager.Shell.LocaleInfo, StringsRes.DevartCopyrightFormat, DateTime.Now.Year.ToString());
				case ProductInfoString.ProductShortName:
					return ProductShortName;
				case ProductInfoString.ProductBuildName:
					return ProductBuildName;
				case ProductInfoString.ProductFullName:
					return ProductFullName;
				case ProductInfoString.ProductEdition:
					return productEdition;
				case ProductInfoString.ProductEditionSite:
					return productEditionSite;
				case ProductInfoString.HomePage:
					return homePageLink;
				case ProductInfoString.EmailName:
					return emailName;
				case ProductInfoString.Email:
					return email;
				case ProductInfoString.SupportLink:
					return supportLink;
				case ProductInfoString.OrderLink:
					return orderLink;
				case ProductInfoString.ForumLink:
					return forumLink;
				case ProductInfoString.BlogLink:
					return blogLink;
				case ProductInfoString.DocumentationLink:
					return documentationLink;
				case ProductInfoString.FeedbackLink:
					return feedbackLink;
				case ProductInfoString.MoreToolsLink:
					return moreToolsLink;
				case ProductInfoString.SuggestFeatureLink:
					return suggestFeatureLink;
				case ProductInfoString.EditionComparisonLink:
					return editionComparisonLink;
				case ProductInfoString.ProductTourLink:
					return productTourLink;
				case ProductInfoString.HelpNamespace:
					return helpNamespace;
				case ProductInfoString.ConfigFolderName:
					return configFolderName;
				case ProductInfoString.SiteCode:
					return siteCode;
				case ProductInfoString.ProductMutex:
					return productMutex;
				case ProductInfoString.RevisionHistoryLink:
					return (homePageLink + "/revision_history.html").Replace("/ru", string.Empty);
				case ProductInfoString.LicenseEdition:
					// Any edition other than the four listed, including null, falls to the default
					// and yields "Russian".
					switch (productEdition)
					{
						case "Express":
							return "Express";
						case "Professional":
							return "Professional";
						case "Standard":
							return "Standard";
						case "Enterprise":
							return "Enterprise";
						default:
							return "Russian";
					}
				case ProductInfoString.SiteTargetIde:
					return siteTargetIde;
				case ProductInfoString.TopProductLink:
					return topProductLink;
				case ProductInfoString.LockedFeaturesRestrictionMessage:
					return lockedFeaturesRestrictionMessage;
				case ProductInfoString.ProductUsageRestriction:
					return productUsageRestriction;
				case ProductInfoString.VisualStudioGalleryLink:
					return visualStudioGalleryLink;
				case ProductInfoString.EulaLink:
					return "http://www.devart.com/using-website/eula.html";
				case ProductInfoString.CommandLineLauncher:
					return GetCommandLineLauncher();
				// Enum values not listed above give an empty string.
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Always reports Release. The attribute's BuildType only affects the composed names.
		/// </summary>
		public BuildType BuildType
		{
			get { return BuildType.Release; }
		}

		public Icon Icon
		{
			get
			{
				// A null result is not cached, so while no icon resource matches, each access
				// rescans the resources.
				if (icon == null)
					icon = LoadIcon();
				return icon;
			}
		}

		public Version Version
		{
			get { return version; }
		}

		/// <summary>
		/// Loads the bitmap from the assembly of the runtime type, which can be a derived class's
		/// assembly.
		/// </summary>
		private Image GetImage(string resourceName)
		{
			if (string.IsNullOrEmpty(resourceName))
				return null;
			return MiscUtils.GetBitmap(GetType().Assembly, resourceName);
		}

		public virtual Image GetImage(ProductImage imageType)
		{
			switch (imageType)
			{
				case ProductImage.Application:
					return GetImage(ImageResourceName);
				case ProductImage.About:
					return GetImage(AboutImageName);
				default:
					return null;
			}
		}

		/// <summary>
		/// This is the public entry point. It never returns null.
		/// </summary>
		public virtual string GetString(ProductInfoString type)
		{
			return InternalGetString(type) ?? string.Empty;
		}

		/// <summary>
		/// Only Alpha and Beta have text, and every other build type gives an empty string.
		/// withSpace adds a leading space only to non-empty text, so Beta with true gives " Beta".
		/// </summary>
		public static string GetBuildTypeString(BuildType buildType, bool withSpace)
		{
			string result = string.Empty;
			switch (buildType)
			{
				case BuildType.Alpha:
					result = "Alpha";
					break;
				case BuildType.Beta:
					result = "Beta";
					break;
			}
			if (withSpace && result.Length > 0)
				result = " " + result;
			return result;
		}

		/// <summary>
		/// result starts empty and a slash is added only to non-empty text, so this returns an
		/// empty string for either argument.
		/// </summary>
		public static string GetLocalizationSuffix(bool withSlash)
		{
			string result = string.Empty;
			if (withSlash && result.Length > 0)
				result += "/";
			return result;
		}

		/// <summary>
		/// Builds a path beside the assembly with the same base name and a ".com" extension, so
		/// "C:\App\Tool.exe" gives "C:\App\Tool.com". Whether the file exists is not checked.
		/// </summary>
		private string GetCommandLineLauncher()
		{
			string fileName = Path.GetFileNameWithoutExtension(GetType().Assembly.Location);
			fileName += ".com";
			return Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), fileName);
		}
	}
}
