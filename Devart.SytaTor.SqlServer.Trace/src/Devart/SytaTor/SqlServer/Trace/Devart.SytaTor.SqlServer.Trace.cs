/*
 * Describes trace packages, targets and event field types loaded from SQL Server result sets or
 * XML descriptions, and runs the wizard that sets up a trace session. TraceWizard registers five
 * pages, each a TraceWizardPage that hosts a FilterView sharing the wizard's single
 * TraceWizardController, and it checks pages, navigation and execution through that controller.
 * When the trace should start and no Session exists yet, validation fails and a BackgroundWorker
 * builds a TraceLoadResult instead. When the worker finishes, the wizard stores that result as
 * Session, executes, and opens the session in a TraceDocument that is created on the first run and
 * reused afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Devart;
using Devart.Data.SqlServer;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.SytaTor.SqlServer.Trace.Views;
using Devart.SytaTor.Wizards;
using Devart.SytaTor.Resources;
using Devart.Shell;
using Devart.Shell.Common.Document;
using Devart.Shell.Common.Utils;
using Devart.Shell.Wizards;
using ProfilerPresentation;
using TraceProfiler.Wizard;

namespace Devart.SytaTor.SqlServer.Trace
{
	/// <summary>
	/// Identifies a trace package. Equality uses only Id and ModuleId, with ModuleId compared
	/// case-insensitively, so two packages with different names or descriptions can still be equal.
	/// </summary>
	[DebuggerDisplay("{Name}")]
	internal class PackageInfo : IEquatable<PackageInfo>
	{
		private Guid id;

		private string moduleId;

		private string name;

		private string description;

		public Guid Id
		{
			get
			{
				return id;
			}
			private set
			{
				id = value;
			}
		}

		public string ModuleId
		{
			get
			{
				return moduleId;
			}
			private set
			{
				moduleId = value;
			}
		}

		/// <summary>
		/// Lets a package be used where a string is expected: a null package gives null, and any
		/// other package gives its Name.
		/// </summary>
		public static implicit operator string(PackageInfo package)
		{
			if (package == null)
			{
				return null;
			}
			return package.Name;
		}

		/// <summary>
		/// Requires data and a non-empty data.Name. Description is not set here, so packages built
		/// from XML have a null Description.
		/// </summary>
		internal PackageInfo(XmlPackage data)
		{
			Guard.ArgumentNotNull(data, "data");
			Guard.ArgumentNotNullOrEmpty(data.Name, "data.Name");
			Name = data.Name;
			Id = data.Id;
			ModuleId = data.ModuleId;
		}

		/// <summary>
		/// Reads the columns name, guid, module_guid and description from the reader's current row.
		/// Unlike the XML constructor, this one does not check the reader or the name.
		/// </summary>
		internal PackageInfo(SqlDataReader reader)
		{
			Name = reader.GetString("name");
			Id = reader.GetGuid("guid");
			ModuleId = reader.GetString("module_guid");
			Description = reader.GetString("description");
		}

		public string Name
		{
			get
			{
				return name;
			}
			private set
			{
				name = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			private set
			{
				description = value;
			}
		}

		public bool Equals(PackageInfo other)
		{
			if (other == null)
			{
				return false;
			}
			// Any mismatch in Id, or in ModuleId apart from letter case, makes the packages
			// unequal.
			return Id == other.Id && string.Equals(ModuleId, other.ModuleId, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Describes a trace target by module, package and name. FileName is not filled by the
	/// constructor, so it stays null until code in this assembly assigns it.
	/// </summary>
	[DebuggerDisplay("{PackageName}.{Name}")]
	internal class XTarget
	{
		private string moduleId;

		private string packageName;

		private string name;

		private string fileName;

		public string ModuleId
		{
			get
			{
				return moduleId;
			}
			private set
			{
				moduleId = value;
			}
		}

		public string PackageName
		{
			get
			{
				return packageName;
			}
			private set
			{
				packageName = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			private set
			{
				name = value;
			}
		}

		public string FileName
		{
			get
			{
				return fileName;
			}
			internal set
			{
				fileName = value;
			}
		}

		/// <summary>
		/// Reads module_guid, package and name from the reader's current row.
		/// </summary>
		internal XTarget(SqlDataReader reader)
		{
			Guard.ArgumentNotNull(reader, "reader");
			ModuleId = reader.GetString("module_guid");
			PackageName = reader.GetString("package");
			Name = reader.GetString("name");
		}
	}

	/// <summary>
	/// Describes the type of an event field. Two instances are equal when PackageName and Name
	/// match ordinally, and GetHashCode combines the same two fields.
	/// </summary>
	[DebuggerDisplay("{PackageName}.{Name}")]
	internal class EventTypeInfo
	{
		private string packageName;

		private string name;

		private string description;

		public string PackageName
		{
			get
			{
				return packageName;
			}
			private set
			{
				packageName = value;
			}
		}

		/// <summary>
		/// The reference check handles identical instances and two nulls, and the casts to object
		/// keep these comparisons from calling this operator again.
		/// </summary>
		public static bool operator ==(EventTypeInfo left, EventTypeInfo right)
		{
			if ((object)left == (object)right)
			{
				return true;
			}
			if ((object)left == null || (object)right == null)
			{
				return false;
			}
			return string.Equals(left.PackageName, right.PackageName, StringComparison.Ordinal) && string.Equals(left.Name, right.Name, StringComparison.Ordinal);
		}

		/// <summary>
		/// Types count as compatible when they are equal by name, map to the same CLR type, or both
		/// map to integer types. For example, int8 maps to short (Int16) and uint32 maps to uint
		/// (UInt32); both type codes lie in the SByte to UInt64 range, so the result is true.
		/// float32 maps to Single, which lies outside that range, so float32 against int32 gives
		/// false.
		/// </summary>
		public static bool AreCompatible(EventTypeInfo a, EventTypeInfo b)
		{
			Guard.ArgumentNotNull(a, "a");
			Guard.ArgumentNotNull(b, "b");
			if (a == b)
			{
				return true;
			}
			// GetClrType throws when either Name is empty or whitespace. Two unmapped names both
			// give null, so they compare equal at the next step.
			Type typeA = a.GetClrType();
			Type typeB = b.GetClrType();
			if (typeA == typeB)
			{
				return true;
			}
			// A null type gives TypeCode.Empty, which falls outside the integer range, so an
			// unmapped type is compatible only with another unmapped type.
			TypeCode typeCodeA = Type.GetTypeCode(typeA);
			TypeCode typeCodeB = Type.GetTypeCode(typeB);
			if (TypeCode.SByte <= typeCodeA && typeCodeA <= TypeCode.UInt64 && TypeCode.SByte <= typeCodeB && typeCodeB <= TypeCode.UInt64)
			{
				return true;
			}
			return false;
		}

		public static bool operator !=(EventTypeInfo left, EventTypeInfo right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Constructs EventTypeInfo from SqlDataReader
		/// </summary>
		/// <param name="reader">SqlReader to read from</param>
		internal EventTypeInfo(SqlDataReader reader)
		{
			// Reads type_package, type_name and type_description from the reader's current row.
			PackageName = reader.GetString("type_package");
			Name = reader.GetString("type_name");
			Description = reader.GetString("type_description");
		}

		/// <summary>
		/// Constructs EventTypeInfo from XmlType
		/// </summary>
		/// <param name="data">Xml type</param>
		internal EventTypeInfo(XmlType data)
		{
			// Copies only the package and name, so Description stays null for XML types.
			Guard.ArgumentNotNull(data, "data");
			PackageName = data.PackageName;
			Name = data.Name;
		}

		public string Name
		{
			get
			{
				return name;
			}
			private set
			{
				name = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			private set
			{
				description = value;
			}
		}

		public override bool Equals(object obj)
		{
			// Any object that is not an EventTypeInfo becomes null here and compares as unequal.
			return this == obj as EventTypeInfo;
		}

		public override int GetHashCode()
		{
			// Uses the same two fields as the equality operator, so instances that compare equal
			// produce the same hash.
			return PackageName.GetHashCode() ^ Name.GetHashCode();
		}

		/// <summary>
		/// Gets the corresponding CLR type.
		/// </summary>
		public Type GetClrType()
		{
			if (string.IsNullOrWhiteSpace(Name))
			{
				throw new InvalidOperationException("Unknown the name of type.");
			}
			Type result = null;
			// Several source types share one CLR type: int8 widens to short, uint8 to ushort, ptr
			// and cpu_cycle to ulong. A name not listed here returns
			// null rather than throwing.
			switch (Name)
			{
				// The source type null maps to the static System.Nullable class rather than to a
				// value type.
				case "null":
					result = typeof(Nullable);
					break;
				case "int8":
				case "int16":
					result = typeof(short);
					break;
				case "int32":
					result = typeof(int);
					break;
				case "int64":
					result = typeof(long);
					break;
				case "uint8":
				case "uint16":
					result = typeof(ushort);
					break;
				case "uint32":
					result = typeof(uint);
					break;
				case "ptr":
				case "uint64":
				case "cpu_cycle":
					result = typeof(ulong);
					break;
				case "filetime":
					result = typeof(DateTime);
					break;
				case "float32":
					result = typeof(float);
					break;
				case "float64":
					result = typeof(double);
					break;
				case "char":
				case "wchar":
					result = typeof(char);
					break;
				case "guid":
					result = typeof(Guid);
					break;
				case "boolean":
					result = typeof(bool);
					break;
				case "ansi_string_ptr":
				case "unicode_string_ptr":
				case "ansi_string":
				case "unicode_string":
				case "guid_ptr":
				case "binary_data":
				case "callstack":
				case "activity_id":
				case "activity_id_xfer":
				case "xml":
				case "ulong_ptr":
				case "database_context":
				case "sos_context":
					result = typeof(string);
					break;
			}
			return result;
		}
	}

	internal class TraceWizard : TraceProfilerWizard
	{
		/// <summary>
		/// Builds the session model off the UI thread. WorkCompleted receives its result on
		/// completion.
		/// </summary>
		private BackgroundWorker worker;

		/// <summary>
		/// Set once the General page has been validated. Abort then asks for confirmation if no
		/// document exists yet.
		/// </summary>
		private bool generalPageValidated;

		/// <summary>
		/// The trace file name last confirmed, first taken from the launch options. IsPageValid
		/// compares it with the current settings to decide whether a new session is being created.
		/// </summary>
		private string traceFileName;

		private TraceWizardController presenter;

		/// <summary>
		/// Null until the background worker finishes without error. IsWizardValid uses it to choose
		/// between starting preparation and allowing execution.
		/// </summary>
		private TraceLoadResult session;

		/// <summary>
		/// Created on the first execution and reused on later runs, so one wizard feeds a single
		/// trace document.
		/// </summary>
		private TraceDocument document;

		public TraceWizardController Presenter
		{
			get
			{
				return presenter;
			}
			private set
			{
				presenter = value;
			}
		}

		public TraceLoadResult Session
		{
			get
			{
				return session;
			}
			private set
			{
				session = value;
			}
		}

		public TraceDocument Document
		{
			get
			{
				return document;
			}
			set
			{
				document = value;
			}
		}

		/// <summary>
		/// Gives the controller the connection before anything else runs, and subscribes the worker
		/// handlers here so that every later preparation uses them.
		/// </summary>
		public TraceWizard(IIocContainer container, IDataConnection connection, TraceLaunchArgs options)
			: base(container, connection, options)
		{
			Caption = SqlTraceSR.ProfilerWizardCaption;
			actionText = WizardSR.WizardExecuteBtnText;
			HeaderImageId = 10300;
			Presenter = new TraceWizardController(this, options);
			Presenter.GetTraceSettings().SetConnection(connection);
			if (options != null && options.GetUseTraceFile())
			{
				traceFileName = options.GetTraceFileName();
			}
			if (WinUtils.SystemHasLargeFonts)
			{
				// On systems with large fonts the minimum size grows by 180 by 60 pixels.
				MinimalSizeCorrection = new Point(180, 60);
			}
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += DoWork;
			worker.RunWorkerCompleted += WorkCompleted;
			ServiceManager.Analytics?.TrackFeature("ServerTraceWizard");
		}

		public override bool IsNavigationSupported
		{
			get
			{
				return true;
			}
		}

		protected override bool AllowNavigation
		{
			get
			{
				// Navigation stays blocked until the controller has a connection.
				return Presenter.GetDataConnection() != null;
			}
		}

		public override bool Sizable
		{
			get
			{
				return true;
			}
		}

		protected override bool IsAsynchronous
		{
			get
			{
				return true;
			}
		}

		internal FilterView GetPageView(string pageId)
		{
			// Each TraceWizardPage adds its view as its only control, so the view is read from
			// Controls[0]. A missing page or an empty control list gives null.
			WizardPage page = GetPage(pageId);
			if (page == null || page.Controls.Count == 0)
			{
				return null;
			}
			return page.Controls[0] as FilterView;
		}

		internal bool HasPageView(string pageId)
		{
			WizardPage page = GetPage(pageId);
			if (page == null || page.Controls.Count == 0)
			{
				return false;
			}
			return page.Controls[0] is FilterView;
		}

		/// <summary>
		/// Aborts the wizard with cleaning blocking resources.
		/// </summary>
		/// <param name="notifyAbortToClient">True to notify server-side connection that wizard is aborted. False otherwise.</param>
		protected override void Abort(bool notifyAbortToClient)
		{
			// Asks for confirmation while the worker runs, while the controller reports unsaved
			// changes, or after General was validated without a document. If the user declines,
			// the method returns and nothing is aborted.
			if (IsWorking() || Document == null && generalPageValidated)
			{
				if (!ServiceManager.Messages.AskQuestion(Window, DbStringsRes.AbortWizard))
				{
					return;
				}
			}
			if (worker.IsBusy)
			{
				// Cancellation only sets a flag. DoWork finishes its load, and WorkCompleted then
				// ignores the cancelled result.
				worker.CancelAsync();
			}
			Presenter.StartTrace();
			base.Abort(notifyAbortToClient);
		}

		protected override bool CanExecuteNow()
		{
			// On the General page, execution is off until either a model or a template is
			// available.
			if (string.Equals("General", CurrentPageId, StringComparison.Ordinal) && Presenter.GetModel() == null && !Presenter.IsTemplateInUse())
			{
				return false;
			}
			return Presenter.ShouldStartTrace();
		}

		protected override bool IsWizardValid()
		{
			// In either presenter state the wizard is not executed. The SetApplyPending(true) call runs
			// first, then validation fails.
			if (Presenter.IsConnectionBusy() || Presenter.IsMonitorActive())
			{
				Presenter.SetApplyPending(true);
				return false;
			}
			if (Presenter.ShouldStartTrace())
			{
				if (Session == null)
				{
					// Starts building the session in the background. WorkCompleted later sets
					// Session and calls DoExecute.
					StartSessionPreparation();
					return false;
				}
				return true;
			}
			return false;
		}

		protected override bool PreExecute()
		{
			TraceWizardController wizardPresenter = Presenter;
			// Execution cannot start while the connection is busy or the monitor is active.
			if (wizardPresenter.IsConnectionBusy() || wizardPresenter.IsMonitorActive())
			{
				return false;
			}
			if (wizardPresenter.GetEventSelection().HasSelectedEvents())
			{
				// Stale filter rows are removed and columns pre-collected before the filters are
				// checked, so the check sees the cleaned selection.
				wizardPresenter.GetFilterSelection().RemoveStaleFilterRows();
				wizardPresenter.GetColumnSelection().ExecutePreCollectColumns();
				if (Presenter.GetFilterSelection().AreFiltersValid())
				{
					return true;
				}
				ServiceManager.Messages.ShowError(Window, SqlTraceSR.CorrectXEventFilter);
				return false;
			}
			ServiceManager.Messages.ShowError(Window, SqlTraceSR.SelectXEvent);
			return false;
		}

		protected override void DoExecuteInternal()
		{
			// The first execution creates a document in its Design view. Later executions reuse
			// the document and, while it is still new, record the controller's settings in its
			// history.
			if (Document == null)
			{
				Document = (TraceDocument)ServiceManager.Documents.CreateDocument(TraceDocument.New(Presenter), new DocumentData
				{
					View = "Design"
				}, new Guid("BC8D980D-7B02-493A-B551-F9D4EBD5FFC0"));
			}
			else if (Document.IsNew)
			{
				Document.WriteHistory(Presenter);
			}
			// Opens the prepared session first, then starts listening, so events arrive into a
			// document that already holds the session.
			Document.OpenSession(Session, Presenter);
			Document.ListenEvents();
		}

		/// <summary>
		/// Modify this method to perform additional actions after execution.
		/// </summary>
		/// <param name="result">True, if the wizard is executed successfully; otherwise, false.</param>
		protected override void AfterWork(bool result)
		{
			base.AfterWork(result);
			// A window is created only after a successful run and only when the document has none
			// yet, so repeated runs do not open extra windows.
			if (result && Document != null && Document.Window == null)
			{
				ServiceManager.Windows.CreateDocumentWindow(Document);
			}
		}

		protected override void RegisterPages()
		{
			// These page ids are the strings that CanShowPage, GetUISequenceStep, IsPageValid and
			// CanExecuteNow compare against.
			RegisterPage(typeof(TraceWizardPage<GeneralView>), "General", SqlTraceSR.ProfilerGeneralPageCaption, SqlTraceSR.ProfilerGeneralPageDescription, TracePageIcons.GeneralPageIcon);
			RegisterPage(typeof(TraceWizardPage<EventsView>), "Events", SqlTraceSR.ProfilerEventsPageCaption, SqlTraceSR.ProfilerEventsPageDescription, TracePageIcons.EventsPageIcon);
			RegisterPage(typeof(TraceWizardPage<ActionsView>), "Actions", SqlTraceSR.ProfilerActionsPageCaption, SqlTraceSR.ProfilerActionsPageDescription, TracePageIcons.ActionsPageIcon);
			RegisterPage(typeof(TraceWizardPage<FiltersView>), "Filters", SqlTraceSR.ProfilerFiltersPageCaption, SqlTraceSR.ProfilerFiltersPageDescription, TracePageIcons.FiltersPageIcon);
			RegisterPage(typeof(TraceWizardPage<ColumnsView>), "Columns", SqlTraceSR.ProfilerColumnsPageCaption, SqlTraceSR.ProfilerColumnsPageDescription, TracePageIcons.ColumnsPageIcon);
		}

		protected override bool CanShowPage(bool isNext, string pageId, string nextPageId)
		{
			// With immediate execution no page is shown. Otherwise the five registered pages are
			// always shown, and any other id is left to the base class.
			if (ImmediateExecution)
			{
				return false;
			}
			if (nextPageId == "General" || nextPageId == "Events" || nextPageId == "Actions" || nextPageId == "Filters" || nextPageId == "Columns")
			{
				return true;
			}
			return base.CanShowPage(isNext, pageId, nextPageId);
		}

		protected override UISequenceSteps GetUISequenceStep(string pageId)
		{
			if (pageId == "Columns")
			{
				// Columns is the last page, so navigation is off there and only execution is
				// offered.
				return UISequenceSteps.NavigationDisabled | UISequenceSteps.ExecuteStepEnabled;
			}
			if (!ImmediateExecution)
			{
				return base.GetUISequenceStep(pageId);
			}
			return UISequenceSteps.NavigationDisabled;
		}

		protected override bool IsPageValid(string pageId)
		{
			// The checks run in order. A running worker fails every page, an active monitor passes
			// every page, and a busy connection passes only General. A missing or unsupported
			// connection fails every page.
			if (worker.IsBusy)
			{
				return false;
			}
			if (Presenter.IsMonitorActive())
			{
				return true;
			}
			if (Presenter.IsConnectionBusy())
			{
				if (string.Equals(pageId, "General", StringComparison.Ordinal))
				{
					return true;
				}
				return false;
			}
			if (Presenter.GetDataConnection() == null || !Presenter.GetTraceSettings().IsConnectionSupported(Presenter.GetDataConnection()))
			{
				return false;
			}
			switch (pageId)
			{
			case "General":
			{
				generalPageValidated = true;
				bool createSession;
				if (traceFileName != null)
				{
					// A session is new unless the settings still hold the confirmed name, compared
					// ordinally. If the options gave "t1" and the settings still say "t1",
					// createSession is false; after a change to "t2" it is true.
					createSession = string.CompareOrdinal(traceFileName, Presenter.GetTraceSettings().TraceFileName) != 0;
				}
				else
				{
					createSession = true;
				}
				if (Presenter.GetTraceSettings().ConfirmTraceFileOverwrite(createSession))
				{
					// The name the user confirmed is remembered, so the overwrite question is not
					// asked again for that name.
					traceFileName = Presenter.GetTraceSettings().TraceFileName;
					return true;
				}
				return false;
			}
			case "Events":
				// The selected-events check runs only once the connection's events are loaded.
				// Until then the events page passes as it is.
				if (Presenter.GetEventSelection().IsLoaded())
				{
					return Presenter.GetEventSelection().HasSelectedEvents();
				}
				return true;
			case "Filters":
				return Presenter.GetFilterSelection().AreFiltersValid();
			default:
				return true;
			}
		}

		private void DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread. The argument is the controller passed by
			// StartSessionPreparation, and the filters are loaded with the connection string and
			// file settings read from it.
			TraceLoadResult loadResult = ((TraceWizardController)e.Argument).BuildModel();
			loadResult.LoadEventFilters(Presenter.GetDataConnection().ConnectionSupport.ConnectionString, Presenter.CreateFileSettings());
			e.Result = loadResult;
			// Cancellation is only recorded here, after the full load has run.
			e.Cancel = ((BackgroundWorker)sender).CancellationPending;
		}

		private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A cancelled run, or one that finishes after tracing has started, leaves the page
			// waiting state and navigation unchanged.
			if (!e.Cancelled && !Presenter.IsTracingStarted())
			{
				Presenter.GetCurrentPageView().EndWaiting();
				Presenter.SetNavigationEnabled(true);
				if (e.Error == null)
				{
					// Session must be set before DoExecute, so that this time IsWizardValid takes
					// the branch where a session exists.
					Session = (TraceLoadResult)e.Result;
					DoExecute();
					OnExecutionDone(new WizardExecutionDoneEventArgs(null, true));
				}
				else
				{
					// On failure Session stays null, so the next execute attempt starts
					// preparation again.
					Presenter.ShowPageError(Presenter.GetCurrentPageView(), e.Error);
				}
			}
		}

		private bool IsWorking()
		{
			if (worker.IsBusy)
			{
				return true;
			}
			return Presenter.HasUnsavedChanges();
		}

		internal void StartSessionPreparation()
		{
			// Navigation is disabled and the page shows its waiting state before the worker
			// starts. WorkCompleted undoes both.
			Presenter.SetNavigationEnabled(false);
			Presenter.GetCurrentPageView().BeginWaiting();
			// RunWorkerAsync throws if the worker is already busy, and IsPageValid keeps pages
			// invalid while it runs.
			worker.RunWorkerAsync(Presenter);
		}
	}

	/// <summary>
	/// Represents Wizard page.
	/// </summary>
	/// <typeparam name="TView">The type of control hosted by Wizard page.</typeparam>
	internal class TraceWizardPage<TView> : WizardPage where TView : UserControl, FilterView, new()
	{
		/// <summary>
		/// Created in the constructor and owned by this page, which disposes it.
		/// </summary>
		private TView view;

		public TraceWizardPage(IWizard wizard)
			: base(wizard)
		{
			SuspendLayout();
			// The cast requires the hosting wizard to be a TraceWizard, and every page view shares
			// that wizard's controller.
			view = new TView
			{
				WizardPresenter = ((TraceWizard)Wizard).Presenter,
				Dock = DockStyle.Fill
			};
			Controls.Add(view);
			ResumeLayout();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:TraceWizardPage`1"></see> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				view.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// When overridden in a derived class it processes the page after it is switched to.
		/// </summary>
		/// <param name="isNext"><see langword="true"/> if the page is invoked by clicking Next button. <see langword="false"/> if the page is invoked by clicking to Previous button.</param>
		protected override void LoadStateInternal(bool isNext)
		{
			// While the monitor is active, the view is not told that it was entered.
			if (!((TraceWizard)Wizard).Presenter.IsMonitorActive())
			{
				view.OnEnter();
			}
		}

		/// <summary>
		/// When overridden in a derived class it processes the page before leaving it.
		/// </summary>
		public override void SaveState()
		{
			// Lets the view store its state into the shared controller before the page is left.
			view.OnLeave();
		}
	}
}
