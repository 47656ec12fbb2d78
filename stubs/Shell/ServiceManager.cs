// Stand-in for the vendor IDE shell (Devart.Shell): the service manager and the services it hands out.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Devart.Shell.Config;

namespace Devart.Shell
{
	public interface IIocContainer
	{
		void Register<T>(T instance);
		T Resolve<T>();
	}

	/// <summary>Instances by type; what is not registered here is looked up among the shell services, else a class is created.</summary>
	public class IocContainer : IIocContainer
	{
		private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

		public void Register<T>(T instance)
		{
			instances[typeof(T)] = instance;
		}

		public T Resolve<T>()
		{
			object instance;
			if (instances.TryGetValue(typeof(T), out instance))
			{
				return (T)instance;
			}
			instance = ServiceManager.FindService(typeof(T));
			if (instance == null && typeof(T).IsClass && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
			{
				instance = Activator.CreateInstance(typeof(T));
				instances[typeof(T)] = instance;
			}
			return (T)instance;
		}
	}

	/// <summary>
	/// Entry point of the shell: services are created on first use (ServiceCreated is raised then) or
	/// registered by the host with RegisterService.
	/// </summary>
	public static class ServiceManager
	{
		private static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>
		{
			{ typeof(ICommandService), () => GetService<CommandService>() },
			{ typeof(ICommandTarget), () => GetService<CommandService>() },
			{ typeof(ICommandBarService), () => new CommandBarService() },
			{ typeof(IDocumentService), () => new DocumentService() },
			{ typeof(IUIContextsService), () => new UIContextsService() },
			{ typeof(IVisualStyleService), () => new VisualStyleService() },
			{ typeof(IRecentFilesService), () => new RecentFilesService() },
			{ typeof(IDatabaseProviderService), () => new DatabaseProviderService() },
		};
		private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		private static readonly Dictionary<string, IIocContainer> containers = new Dictionary<string, IIocContainer>(StringComparer.OrdinalIgnoreCase);
		private static readonly object sync = new object();

		public static event Action<Guid, object> ServiceCreated;

		public static ICommandService Commands { get { return GetService<ICommandService>(); } }
		public static ICommandBarService CommandBars { get { return GetService<ICommandBarService>(); } }
		public static IDocumentService Documents { get { return GetService<IDocumentService>(); } }
		public static IUIContextsService UIContexts { get { return GetService<IUIContextsService>(); } }
		public static IVisualStyleService VisualStyle { get { return GetService<IVisualStyleService>(); } }
		public static FeatureService Features { get { return GetService<FeatureService>(); } }
		public static MessageService Messages { get { return GetService<MessageService>(); } }
		public static WindowService Windows { get { return GetService<WindowService>(); } }
		public static OptionsService Options { get { return GetService<OptionsService>(); } }
		public static ModuleService Modules { get { return GetService<ModuleService>(); } }
		public static AnalyticsService Analytics { get { return GetService<AnalyticsService>(); } }
		public static ImageService Images { get { return GetService<ImageService>(); } }
		public static WaitService Wait { get { return GetService<WaitService>(); } }
		public static UIShellService UIShell { get { return GetService<UIShellService>(); } }
		public static ErrorReportService ErrorReports { get { return GetService<ErrorReportService>(); } }
		public static ShellInfo Shell { get { return GetService<ShellInfo>(); } }

		/// <summary>The host's main window (set by the host).</summary>
		public static Form MainWindow { get; set; }

		/// <summary>The service of type T, created on first use; null for a service nobody registered.</summary>
		public static T GetService<T>()
		{
			return (T)FindService(typeof(T));
		}

		/// <summary>The service of type T only when it exists already.</summary>
		public static T TryGetService<T>()
		{
			lock (sync)
			{
				object service;
				return services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
			}
		}

		public static bool IsServiceLoaded<T>()
		{
			lock (sync)
			{
				return services.ContainsKey(typeof(T));
			}
		}

		public static void RegisterService<T>(T service)
		{
			lock (sync)
			{
				services[typeof(T)] = service;
			}
			OnServiceCreated(typeof(T), service);
		}

		/// <summary>The container of a provider (for example the SQL Server provider), created on first use.</summary>
		public static IIocContainer GetContainer(string name)
		{
			lock (sync)
			{
				IIocContainer container;
				if (!containers.TryGetValue(name, out container))
				{
					container = new IocContainer();
					containers.Add(name, container);
				}
				return container;
			}
		}

		/// <summary>Drops every service, container and the main window (a fresh shell).</summary>
		public static void Reset()
		{
			lock (sync)
			{
				services.Clear();
				containers.Clear();
			}
			MainWindow = null;
		}

		internal static object FindService(Type type)
		{
			object service;
			lock (sync)
			{
				if (services.TryGetValue(type, out service))
				{
					return service;
				}
			}
			Func<object> factory;
			if (factories.TryGetValue(type, out factory))
			{
				service = factory();
			}
			else if (type.IsClass && !type.IsAbstract && type.Namespace != null && type.Namespace.StartsWith("Devart.Shell", StringComparison.Ordinal) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				service = Activator.CreateInstance(type);
			}
			else
			{
				return null;
			}
			lock (sync)
			{
				object existing;
				if (services.TryGetValue(type, out existing))
				{
					return existing;
				}
				services.Add(type, service);
			}
			OnServiceCreated(type, service);
			return service;
		}

		private static void OnServiceCreated(Type type, object service)
		{
			Action<Guid, object> handler = ServiceCreated;
			if (handler != null)
			{
				handler(type.GUID, service);
			}
		}
	}

	/// <summary>The host: a WinForms shell in the user's culture.</summary>
	public class ShellInfo
	{
		public IdeType IdeType
		{
			get { return IdeType.WinForms; }
		}

		public CultureInfo LocaleInfo
		{
			get { return CultureInfo.CurrentUICulture; }
		}

		/// <summary>The product information registered as the IProductInfo service.</summary>
		public IProductInfo ProductInfo
		{
			get { return ServiceManager.TryGetService<IProductInfo>(); }
			set { ServiceManager.RegisterService<IProductInfo>(value); }
		}
	}

	/// <summary>The features available in this run: a plain list the host fills, empty by default.</summary>
	public class FeatureService
	{
		public FeatureService()
		{
			Available = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}

		public ISet<string> Available { get; private set; }

		public bool IsAvailable(string name)
		{
			return Available.Contains(name);
		}
	}

	/// <summary>
	/// Message boxes. The last message is recorded; boxes are shown only when Interactive is set, otherwise
	/// questions are answered Yes.
	/// </summary>
	public class MessageService
	{
		public bool Interactive { get; set; }
		public string LastMessage { get; private set; }
		public MessageBoxIcon LastIcon { get; private set; }

		public bool AskQuestion(IWin32Window owner, string text, params object[] args)
		{
			return Show(owner, Format(text, args), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public void ShowError(IWin32Window owner, string text, params object[] args)
		{
			Show(owner, Format(text, args), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void ShowError(IWin32Window owner, Exception exception)
		{
			Show(owner, exception.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void ShowWarning(IWin32Window owner, string text, params object[] args)
		{
			Show(owner, Format(text, args), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			LastMessage = text;
			LastIcon = icon;
			if (!Interactive)
			{
				return DialogResult.Yes;
			}
			IProductInfo productInfo = ServiceManager.Shell.ProductInfo;
			string caption = productInfo == null ? "sytaTor Studio" : productInfo.GetString(ProductInfoString.ProductName);
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}

		private static string Format(string text, object[] args)
		{
			return args == null || args.Length == 0 ? text : string.Format(text, args);
		}
	}

	/// <summary>Usage statistics: the stand-in sends and keeps none.</summary>
	public class AnalyticsService
	{
		public void TrackFeature(string feature)
		{
		}
	}

	/// <summary>The host's modules: the stand-in loads no module besides the product.</summary>
	public class ModuleService
	{
		public bool IsModuleRegistered(Guid id)
		{
			return false;
		}
	}

	/// <summary>Shows a wait cursor between Start and Stop.</summary>
	public class WaitService
	{
		public void Start()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Stop()
		{
			Cursor.Current = Cursors.Default;
		}
	}

	/// <summary>Images by id: every image is a blank placeholder.</summary>
	public class ImageService
	{
		private const string BlankXaml = "<Canvas xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Width=\"16\" Height=\"16\" />";

		public string GetXaml(int imageId)
		{
			return BlankXaml;
		}

		public string GetXaml(int imageId, SkinColors background)
		{
			return BlankXaml;
		}
	}

	public interface IVisualStyleService
	{
		event EventHandler StyleChanged;
		bool IsDark { get; }
		string Style { get; }
		Color GetColor(SkinColors color);
	}

	/// <summary>The system colours (a light style).</summary>
	public class VisualStyleService : IVisualStyleService
	{
		/// <summary>The style never changes.</summary>
		public event EventHandler StyleChanged
		{
			add { }
			remove { }
		}

		public bool IsDark
		{
			get { return false; }
		}

		public string Style
		{
			get { return "Light"; }
		}

		public Color GetColor(SkinColors color)
		{
			switch (color)
			{
				case SkinColors.WindowText:
					return SystemColors.WindowText;
				case SkinColors.ControlText:
					return SystemColors.ControlText;
				case SkinColors.ControlDark:
				case SkinColors.BorderColor:
					return SystemColors.ControlDark;
				case SkinColors.Header:
					return SystemColors.ActiveCaption;
				default:
					return SystemColors.Window;
			}
		}
	}

	public interface IRecentFilesService
	{
		event EventHandler Changed;
		IEnumerable<string> RecentFiles { get; }
		void Add(string fileName);
	}

	/// <summary>The recently opened files, newest first.</summary>
	public class RecentFilesService : IRecentFilesService
	{
		private readonly List<string> files = new List<string>();

		public event EventHandler Changed;

		public IEnumerable<string> RecentFiles
		{
			get { return files.ToList(); }
		}

		public void Add(string fileName)
		{
			files.RemoveAll(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase));
			files.Insert(0, fileName);
			EventHandler handler = Changed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	public interface IDatabaseProvider
	{
		string Id { get; }
	}

	/// <summary>A database provider that creates its objects (for example "ConnectionString" builders) through a function.</summary>
	public class DatabaseProvider : IDatabaseProvider, IFactory
	{
		private readonly Func<string, object> create;

		public DatabaseProvider(string id, Func<string, object> create)
		{
			Id = id;
			this.create = create;
		}

		public string Id { get; private set; }

		public object CreateObject(string kind)
		{
			return create(kind);
		}
	}

	public interface IDatabaseProviderService
	{
		IDatabaseProvider this[string id] { get; }
		void Register(IDatabaseProvider provider);
	}

	public class DatabaseProviderService : IDatabaseProviderService
	{
		private readonly Dictionary<string, IDatabaseProvider> providers = new Dictionary<string, IDatabaseProvider>(StringComparer.OrdinalIgnoreCase);

		public IDatabaseProvider this[string id]
		{
			get
			{
				IDatabaseProvider provider;
				if (id == null || !providers.TryGetValue(id, out provider))
				{
					throw new MessageException(string.Format("The database provider '{0}' is not registered.", id));
				}
				return provider;
			}
		}

		public void Register(IDatabaseProvider provider)
		{
			providers[provider.Id] = provider;
		}
	}

	/// <summary>Builds error reports: the exception, then what each registered handler adds.</summary>
	public class ErrorReportService
	{
		private readonly List<IErrorHandler> handlers = new List<IErrorHandler>();

		public void AddHandler(IErrorHandler handler)
		{
			handlers.Add(handler);
		}

		public string CreateReport(object sender, Exception exception)
		{
			StringBuilder text = new StringBuilder();
			text.AppendLine(exception.ToString());
			IProductInfo productInfo = ServiceManager.Shell.ProductInfo;
			foreach (IErrorHandler handler in handlers)
			{
				handler.AddErrorReportText(ErrorReportInfoType.AdditionalInfo, text, sender, exception, productInfo, 0);
			}
			return text.ToString();
		}
	}
}
