// Stand-in for the vendor IDE shell (Devart.Shell): enums, attributes and small interfaces the product uses.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell
{
	public enum BuildType
	{
		Alpha,
		Beta,
		Release
	}

	public enum IdeType
	{
		WinForms,
		VisualStudio,
		VSStandalone
	}

	public enum ProductImage
	{
		Application,
		About
	}

	public enum ProductInfoString
	{
		BlogLink, CommandLineLauncher, CompanyName, CompanySite, ConfigFolderName, Copyright, DocumentationLink,
		EditionComparisonLink, Email, EmailName, EulaLink, FeedbackLink, ForumLink, HelpNamespace, HomePage, LicenseEdition,
		LockedFeaturesRestrictionMessage, MoreToolsLink, OrderLink, ProductBuildName, ProductEdition, ProductEditionSite,
		ProductFullName, ProductMutex, ProductName, ProductShortName, ProductTourLink, ProductUsageRestriction,
		RevisionHistoryLink, SiteCode, SiteTargetIde, SuggestFeatureLink, SupportLink, TopProductLink, VisualStudioGalleryLink,
		// Names the splash, the start page and the trace templates' folder read: one value under two names.
		ProductTitle = ProductShortName, ShortProductName = ProductShortName, Edition = ProductEdition, BlogUrl = BlogLink,
		BuyOnlineUrl = OrderLink, SupportUrl = SupportLink, ForumUrl = ForumLink, SupportEmail = Email
	}

	public enum SkinColors
	{
		Window,
		WindowColor,
		WindowText,
		ControlText,
		ControlDark,
		BorderColor,
		Header
	}

	public enum ErrorReportInfoType
	{
		AdditionalInfo
	}

	public enum SaveOptions
	{
		No
	}

	/// <summary>What the product knows about itself (names, links, images).</summary>
	public interface IProductInfo
	{
		BuildType BuildType { get; }
		Icon Icon { get; }
		Version Version { get; }
		Image GetImage(ProductImage imageType);
		string GetString(ProductInfoString type);
	}

	/// <summary>Handler asked by the error report service; adds its own sections to reports.</summary>
	public interface IErrorHandler
	{
		bool ShouldTrackMessages(Control control);
		bool ShouldSuppressException(object sender, Exception ex);
		bool IsMessageException(object sender, Exception ex);
		bool ShouldShowMessageException(object sender, Exception ex);
		string GetCustomMessage(Exception ex);
		bool IsFatalException(object sender, Exception ex);
		IProductInfo GetProductInfo(object sender, Exception ex);
		void AddErrorReportText(ErrorReportInfoType contentType, StringBuilder text, object sender, Exception exception, IProductInfo productInfo, int exceptionPlace);
	}

	/// <summary>An exception whose message is shown to the user as is.</summary>
	[Serializable]
	public class MessageException : Exception
	{
		public MessageException(string message)
			: base(message)
		{
		}
	}

	/// <summary>Server information that tells which properties it supports.</summary>
	public interface IPropertyProvider
	{
		bool IsPropertySupported(string name);
	}

	/// <summary>An object with a wait state.</summary>
	public interface IWaitable
	{
		bool IsWaiting { get; }
	}

	public interface IHierarchy
	{
	}

	public interface INode
	{
	}

	public interface IFactory
	{
		object CreateObject(string kind);
	}

	public interface ICategory
	{
		string Name { get; }
	}

	public interface ICategoryImageProvider
	{
		Image GetImage(Guid categoryId);
	}

	public interface ICategoryService
	{
		ICategory GetCategory(Guid categoryId);
		ICategoryImageProvider GetCategoryImageProviderByCategory(Guid categoryId);
	}

	public static class Tracer
	{
		public static void WriteException(Exception ex)
		{
			System.Diagnostics.Trace.WriteLine(ex.ToString());
		}
	}

	/// <summary>Names an option group class; the options service registers the group under this name.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class OptionGroupAttribute : Attribute
	{
		public string Name { get; set; }
	}

	/// <summary>Describes a tool window control: its id, caption resource name and image.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ToolWindowAttribute : Attribute
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public Type Resource { get; set; }
		public int ImageId { get; set; }
	}
}

namespace Devart.Shell.Commands
{
	/// <summary>Command set of the Visual Studio shell; the stand-in runs as a WinForms host and has none.</summary>
	public static class VsShell
	{
	}
}

namespace Devart.Shell.TaskFeed
{
	/// <summary>The host's task feed; the stand-in shows no feed.</summary>
	public static class TaskFeedSettings
	{
		public static bool Enabled { get { return false; } }
	}
}

namespace Devart.Shell.Licensing
{
	/// <summary>Licence check of the stand-in host. No licence key exists and none is made: it always refuses.</summary>
	public static class LicenseManager
	{
		public static bool IsLicensed(string provider)
		{
			return false;
		}
	}
}
