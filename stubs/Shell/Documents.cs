// Stand-in for the vendor IDE shell (Devart.Shell): documents, document and tool windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Devart.Shell.Common.Document;

namespace Devart.Shell
{
	public interface IWindow
	{
		string Caption { get; }
		void Activate();
	}

	public interface IDocumentWindow : IWindow
	{
		IDocument Document { get; }
	}

	public interface IToolWindow : IWindow
	{
		string Id { get; }
		Control HostedControl { get; }
	}

	/// <summary>A control hosted in a tool window.</summary>
	public interface IToolWindowControl
	{
		event EventHandler Activated;
		event EventHandler FloatingSizeChanged;
		Size FloatingSize { get; }
		string UIContext { get; }
		IToolWindow Window { get; set; }
		void OnToolWindowActivated();
		void OnToolWindowClosed();
		bool OnToolWindowClosing();
	}

	public interface IDocument
	{
		string Moniker { get; }
		Guid EditorFactoryId { get; }
		bool Modified { get; }
		DocumentViewCollection Views { get; }
		IDocumentWindow Window { get; set; }
		void OpenView(string view);
	}

	/// <summary>Names of the views a document has; the indexer gives null for a view it does not have.</summary>
	public class DocumentViewCollection : List<string>
	{
		public string this[string name]
		{
			get { return this.FirstOrDefault(v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase)); }
		}
	}

	/// <summary>A plain document; product documents may derive from it.</summary>
	public class DocumentBase : IDocument
	{
		public DocumentBase(string moniker, string view, Guid editorFactoryId)
		{
			Moniker = moniker;
			EditorFactoryId = editorFactoryId;
			Views = new DocumentViewCollection();
			if (!string.IsNullOrEmpty(view))
			{
				Views.Add(view);
				CurrentView = view;
			}
		}

		public string Moniker { get; set; }
		public Guid EditorFactoryId { get; set; }
		public virtual bool Modified { get; set; }
		public DocumentViewCollection Views { get; private set; }
		public string CurrentView { get; private set; }
		public IDocumentWindow Window { get; set; }

		/// <summary>The control the main window shows for the document; null shows a plain text box.</summary>
		public virtual Control ViewControl
		{
			get { return null; }
		}

		public virtual void OpenView(string view)
		{
			if (view != null && Views[view] != null)
			{
				CurrentView = view;
			}
		}

		/// <summary>Saves the document to the file; false when the document cannot be saved.</summary>
		public virtual bool Save(string fileName)
		{
			return false;
		}

		/// <summary>The shell's Copy command on the document.</summary>
		public virtual void Copy()
		{
		}
	}

	public interface IDocumentService : IEnumerable<IDocument>
	{
		IDocument ActiveDocument { get; set; }
		IDocument CreateDocument(object source, string view, Guid editorFactoryId, bool isNew = true, object hierarchy = null, object node = null, object data = null);
		IDocument CreateDocument(object source, DocumentData data, Guid editorFactoryId);
		IDocument FindDocument(string moniker);
		void CloseDocuments(List<IDocument> documents, SaveOptions saveOptions);
	}

	/// <summary>
	/// Creates documents through the factories registered by editor factory id. A source that is a document
	/// itself is taken as is; any other source is a moniker for a plain document.
	/// </summary>
	public class DocumentService : IDocumentService
	{
		private readonly List<IDocument> documents = new List<IDocument>();
		private readonly Dictionary<Guid, Func<object, string, IDocument>> factories = new Dictionary<Guid, Func<object, string, IDocument>>();

		public IDocument ActiveDocument { get; set; }

		public void RegisterFactory(Guid editorFactoryId, Func<object, string, IDocument> factory)
		{
			factories[editorFactoryId] = factory;
		}

		public IDocument CreateDocument(object source, string view, Guid editorFactoryId, bool isNew = true, object hierarchy = null, object node = null, object data = null)
		{
			Func<object, string, IDocument> factory;
			IDocument document;
			if (factories.TryGetValue(editorFactoryId, out factory))
			{
				document = factory(source, view);
			}
			else
			{
				document = source as IDocument ?? new DocumentBase(Convert.ToString(source), view, editorFactoryId);
			}
			if (!documents.Contains(document))
			{
				documents.Add(document);
			}
			ActiveDocument = document;
			return document;
		}

		public IDocument CreateDocument(object source, DocumentData data, Guid editorFactoryId)
		{
			return CreateDocument(source, data == null ? null : data.View, editorFactoryId, true);
		}

		public IDocument FindDocument(string moniker)
		{
			return documents.FirstOrDefault(d => string.Equals(d.Moniker, moniker, StringComparison.OrdinalIgnoreCase));
		}

		public void CloseDocuments(List<IDocument> documentsToClose, SaveOptions saveOptions)
		{
			foreach (IDocument document in documentsToClose)
			{
				documents.Remove(document);
				if (document.Window != null)
				{
					ServiceManager.Windows.Remove(document.Window);
					document.Window = null;
				}
				if (ActiveDocument == document)
				{
					ActiveDocument = documents.LastOrDefault();
				}
			}
		}

		public IEnumerator<IDocument> GetEnumerator()
		{
			return documents.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ShellWindow : IWindow
	{
		public string Caption { get; set; }

		public void Activate()
		{
			ServiceManager.Windows.ActiveWindow = this;
			OnActivated();
			ServiceManager.Windows.OnWindowActivated(this);
		}

		protected virtual void OnActivated()
		{
		}
	}

	public class DocumentWindow : ShellWindow, IDocumentWindow
	{
		public DocumentWindow(IDocument document)
		{
			Document = document;
			Caption = document.Moniker;
		}

		public IDocument Document { get; private set; }

		protected override void OnActivated()
		{
			ServiceManager.Documents.ActiveDocument = Document;
		}
	}

	/// <summary>A tool window; its control is created when first asked for.</summary>
	public class ShellToolWindow : ShellWindow, IToolWindow
	{
		private readonly Func<Control> createControl;
		private Control control;

		public ShellToolWindow(string id, string caption, Func<Control> createControl)
		{
			Id = id;
			Caption = caption;
			this.createControl = createControl;
		}

		public string Id { get; private set; }

		public Control HostedControl
		{
			get
			{
				if (control == null)
				{
					control = createControl();
					IToolWindowControl toolWindowControl = control as IToolWindowControl;
					if (toolWindowControl != null)
					{
						toolWindowControl.Window = this;
					}
				}
				return control;
			}
		}
	}

	/// <summary>Creates document windows and keeps the registered tool windows.</summary>
	public class WindowService
	{
		private readonly List<IWindow> windows = new List<IWindow>();

		public event Action<IWindow> WindowCreated;
		public event Action<IWindow> WindowActivated;
		public event Action<IWindow> WindowClosed;

		public IWindow ActiveWindow { get; set; }

		public IDocumentWindow CreateDocumentWindow(IDocument document)
		{
			DocumentWindow window = new DocumentWindow(document);
			document.Window = window;
			windows.Add(window);
			Raise(WindowCreated, window);
			window.Activate();
			return window;
		}

		/// <summary>Registers a tool window control type described by its ToolWindowAttribute.</summary>
		public IToolWindow RegisterToolWindow(Type controlType)
		{
			ToolWindowAttribute attribute = (ToolWindowAttribute)Attribute.GetCustomAttribute(controlType, typeof(ToolWindowAttribute));
			string caption = attribute.Name;
			if (attribute.Resource != null && attribute.Name != null)
			{
				System.Reflection.PropertyInfo property = attribute.Resource.GetProperty(attribute.Name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				if (property != null)
				{
					caption = Convert.ToString(property.GetValue(null, null));
				}
			}
			return RegisterToolWindow(attribute.Id, caption, () => (Control)Activator.CreateInstance(controlType, true));
		}

		/// <summary>Registers a tool window whose control is created when first asked for.</summary>
		public IToolWindow RegisterToolWindow(string id, string caption, Func<Control> createControl)
		{
			ShellToolWindow window = new ShellToolWindow(id, caption, createControl);
			windows.Add(window);
			return window;
		}

		/// <summary>Finds a tool window by its id (compared as text).</summary>
		public IToolWindow FindToolWindow(object id)
		{
			string key = Convert.ToString(id);
			return windows.OfType<IToolWindow>().FirstOrDefault(w => string.Equals(w.Id, key, StringComparison.OrdinalIgnoreCase));
		}

		internal void Remove(IWindow window)
		{
			windows.Remove(window);
			if (ActiveWindow == window)
			{
				ActiveWindow = null;
			}
			Raise(WindowClosed, window);
		}

		internal void OnWindowActivated(IWindow window)
		{
			Raise(WindowActivated, window);
		}

		private static void Raise(Action<IWindow> handler, IWindow window)
		{
			if (handler != null)
			{
				handler(window);
			}
		}
	}

	/// <summary>Opens editors for files (recent files on the start page).</summary>
	public class UIShellService
	{
		public void OpenEditor(string moniker, string view, Guid editorFactoryId, Encoding encoding, IHierarchy hierarchy, INode node, bool activate)
		{
			IDocument document = ServiceManager.Documents.FindDocument(moniker) ??
				ServiceManager.Documents.CreateDocument(moniker, view, editorFactoryId, false);
			if (document.Window == null)
			{
				ServiceManager.Windows.CreateDocumentWindow(document);
			}
			else if (activate)
			{
				document.Window.Activate();
			}
			ServiceManager.GetService<IRecentFilesService>().Add(moniker);
		}
	}
}

namespace Devart.Shell.Common.Document
{
	/// <summary>Data a document is created with.</summary>
	public class DocumentData
	{
		public string View { get; set; }
	}
}
