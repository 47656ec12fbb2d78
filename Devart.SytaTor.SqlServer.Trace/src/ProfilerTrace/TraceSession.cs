/*
 * Holds the settings of a trace wizard page: the connection, the trace templates read from disk,
 * the trace file options and the stop time. Templates are loaded once on a BackgroundWorker, then
 * filtered by bands of the server's ServerVersionNumber, and the chosen one is pushed into the
 * presenter. Connections are opened asynchronously, and the completion handlers post their UI work
 * back to the view with BeginInvoke. SetView must be called before LoadTemplates or any connection
 * open, because every completion path calls GetView and casts the result to Control or
 * GeneralView. The fields connectionChanged, isConnecting and lastLoadedProfilerTemplate carry
 * state between ApplyTraceSettings and those handlers.
 */
namespace ProfilerTrace
{
	using Devart;
	using Devart.SytaTor;
	using Devart.SytaTor.SqlServer;
	using Devart.SytaTor.SqlServer.Trace.Template;
	using Devart.SytaTor.SqlServer.Trace.Views;
	using Devart.Shell;
	using Devart.Shell.Common.Utils;
	using Devart.Shell.Controls;
	using ProfilerPresentation;
	using ProfilerTemplates;
	using ProfilerViews;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml;

	/// <summary>
	/// PropertyChanged is raised only for UseTemplate, TraceFileName and TraceFileErrorText; the
	/// other settings change without notification.
	/// </summary>
	internal class TraceSession : INotifyPropertyChanged
	{
		private readonly TraceWizardController presenter;

		/// <summary>
		/// One worker is wired in the constructor and reused, so LoadTemplates must skip starting
		/// it while IsBusy, since RunWorkerAsync throws on a busy worker.
		/// </summary>
		private BackgroundWorker worker;

		/// <summary>
		/// Filled in place by LoadTraceTemplates; while it is empty, LoadTemplates starts a load.
		/// </summary>
		private List<TraceTemplateEntry> traceTemplates;

		private TraceTemplateEntry current;

		private IDataConnection dataConnection;

		private string connectionString;

		/// <summary>
		/// Holds the template file whose ServerVersion is 1. It is kept out of the list and serves
		/// as the fallback loaded into the presenter.
		/// </summary>
		private ProfilerTemplate legacyTemplate;

		private string saveFileDirectory;

		private string fileName;

		private string fileErrorText;

		/// <summary>
		/// Set when SetConnection gets a different instance. ApplyTraceSettings clears it and then
		/// restarts monitoring instead of applying a template.
		/// </summary>
		private bool connectionChanged;

		private bool isStopTraceEnabled;

		/// <summary>
		/// True only between OpenConnectionIfNeeded starting an open and
		/// ConnectionOpenOperation_Finished. It blocks a second open and makes IsBusy report true.
		/// </summary>
		private bool isConnecting;

		private bool isSaveDialogOpen;

		private bool useTemplate;

		private bool useTraceFile;

		private int maxTraceFileSize;

		private bool isRollover;

		private int maxRolloverFiles;

		private DateTime stopTraceAt;

		private FilterView view;

		/// <summary>
		/// Records the entry CreateTraceSession last pushed to the presenter, so the same template
		/// is not loaded twice. ApplyTraceSettings clears it when the selection goes to null.
		/// </summary>
		private TraceTemplateEntry lastLoadedProfilerTemplate;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The defaults are template mode on, 4 for both file size and rollover count, rollover on,
		/// a stop time ten minutes from now and file output on. The UseTemplate setter already
		/// calls the presenter, so the presenter must be usable during construction.
		/// </summary>
		public TraceSession(TraceWizardController presenter)
		{
			Guard.ArgumentNotNull(presenter, "presenter");
			this.presenter = presenter;
			UseTemplate = true;
			MaxFileSize = 4;
			RolloverFileEnabled = true;
			MaxRolloverFiles = 4;
			SetTraceTemplates(new List<TraceTemplateEntry>());
			StopTraceAt = DateTime.Now + new TimeSpan(0, 10, 0);
			UseTraceFile = true;
			// The save directory is created if it is absent, so the default name below and the
			// save dialog point into an existing folder.
			saveFileDirectory = RegUtils.GetDirectoryFromRegistry(RegUtils.GetApplicationDocumentsDirectory(true), "ProfileServerEvents", true);
			if (!Directory.Exists(saveFileDirectory))
			{
				Directory.CreateDirectory(saveFileDirectory);
			}
			// The default name ends in .pdtf, the only extension ValidateTraceFile accepts.
			TraceFileName = FileUtils.GetUniqueFileName(Path.Combine(saveFileDirectory, "Trace"), ".pdtf");
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += LoadTemplatesWork;
			worker.RunWorkerCompleted += LoadTemplatesCompleted;
		}

		public IDataConnection GetConnection()
		{
			return dataConnection;
		}

		/// <summary>
		/// The comparison is by reference. Setting the same object again does not clear an earlier
		/// connectionChanged, and null also clears the stored display string.
		/// </summary>
		public void SetConnection(IDataConnection value)
		{
			if (value != dataConnection)
			{
				connectionChanged = true;
			}
			dataConnection = value;
			if (dataConnection == null)
			{
				SetConnectionString(null);
			}
			else
			{
				SetConnectionString(dataConnection.DisplayConnectionString);
			}
		}

		public string GetConnectionString()
		{
			return connectionString;
		}

		private void SetConnectionString(string value)
		{
			connectionString = value;
		}

		public List<TraceTemplateEntry> GetTraceTemplates()
		{
			return traceTemplates;
		}

		private void SetTraceTemplates(List<TraceTemplateEntry> value)
		{
			traceTemplates = value;
		}

		public ProfilerTemplate GetLegacyTemplate()
		{
			return legacyTemplate;
		}

		private void SetLegacyTemplate(ProfilerTemplate value)
		{
			legacyTemplate = value;
		}

		public bool UseTemplate
		{
			get
			{
				return useTemplate;
			}
			set
			{
				useTemplate = value;
				// With no model, the buttons follow the flag directly. With a model, template mode
				// enables them and non-template mode defers to ShouldStartTrace.
				if (presenter.GetModel() == null)
				{
					presenter.SetButtonsEnabled(useTemplate);
				}
				else if (useTemplate)
				{
					presenter.SetButtonsEnabled(true);
				}
				else
				{
					presenter.SetButtonsEnabled(presenter.ShouldStartTrace());
				}
				OnPropertyChanged("UseTemplate");
			}
		}

		public TraceTemplateEntry GetSelectedTemplate()
		{
			return current;
		}

		public void SetSelectedTemplate(TraceTemplateEntry value)
		{
			current = value;
		}

		public int MaxFileSize
		{
			get
			{
				return maxTraceFileSize;
			}
			set
			{
				maxTraceFileSize = value;
			}
		}

		public bool RolloverFileEnabled
		{
			get
			{
				return isRollover;
			}
			set
			{
				isRollover = value;
			}
		}

		public int MaxRolloverFiles
		{
			get
			{
				return maxRolloverFiles;
			}
			set
			{
				maxRolloverFiles = value;
			}
		}

		public bool UseTraceFile
		{
			get
			{
				return useTraceFile;
			}
			set
			{
				useTraceFile = value;
			}
		}

		public string TraceFileName
		{
			get
			{
				return fileName;
			}
			set
			{
				// Ordinal comparison, so a change of letter case alone still counts as a change
				// and raises the event.
				if (!string.Equals(fileName, value, StringComparison.Ordinal))
				{
					fileName = value;
					OnPropertyChanged("TraceFileName");
				}
			}
		}

		public string TraceFileErrorText
		{
			get
			{
				return fileErrorText;
			}
			set
			{
				if (!string.Equals(fileErrorText, value, StringComparison.Ordinal))
				{
					fileErrorText = value;
					OnPropertyChanged("TraceFileErrorText");
				}
			}
		}

		public bool StopTraceEnabled
		{
			get
			{
				return isStopTraceEnabled;
			}
			set
			{
				isStopTraceEnabled = value;
			}
		}

		public DateTime StopTraceAt
		{
			get
			{
				return stopTraceAt;
			}
			set
			{
				stopTraceAt = value;
			}
		}

		public FilterView GetView()
		{
			return view;
		}

		public void SetView(FilterView value)
		{
			view = value;
		}

		public bool GetSaveDialogOpen()
		{
			return isSaveDialogOpen;
		}

		public void SetSaveDialogOpen(bool value)
		{
			isSaveDialogOpen = value;
		}

		/// <summary>
		/// Returns false while an error text is set. It asks before overwriting only when start is
		/// true and the file exists, and returns true otherwise. These checks apply only while the
		/// save-dialog flag is set, which SelectTraceFile clears after a writable choice.
		/// </summary>
		public bool ConfirmTraceFileOverwrite(bool start)
		{
			if (UseTraceFile && GetSaveDialogOpen())
			{
				if (!string.IsNullOrEmpty(fileErrorText))
				{
					return false;
				}
				if (start && File.Exists(TraceFileName))
				{
					return ServiceManager.Messages.AskQuestion((IWin32Window)null, SR.AskFileOverwrite, TraceFileName);
				}
			}
			return true;
		}

		public bool IsCurrentConnectionSupported()
		{
			return IsConnectionSupported(GetConnection());
		}

		/// <summary>
		/// A busy connection gives false. A closed one gives true, because server information is
		/// not available yet and ConnectionOpenCompleted checks again after opening. An open one
		/// depends on the server's SupportExtendedEvents property. A null connection throws.
		/// </summary>
		public bool IsConnectionSupported(IDataConnection connection)
		{
			Guard.ArgumentNotNull(connection, "connection");
			if (connection.ConnectionSupport.IsBusy)
			{
				return false;
			}
			if (!connection.ConnectionSupport.IsOpen)
			{
				return true;
			}
			return connection.ConnectionSupport.ServerInformation.IsPropertySupported("SupportExtendedEvents");
		}

		/// <summary>
		/// Only a call made while the list is empty reads from disk; later calls just ready the
		/// view. A call while the worker is running returns and leaves that run's wait state in
		/// place.
		/// </summary>
		public void LoadTemplates()
		{
			if (GetConnection() == null)
			{
				SetConnection(SytaTorUtils.GetCurrentConnection(false));
			}
			if (GetTraceTemplates().Count == 0)
			{
				if (worker.IsBusy)
				{
					return;
				}
				WaitControlExtension.BeginWaiting(GetView());
				presenter.SetButtonsEnabledAndUpdate(false);
				worker.RunWorkerAsync();
			}
			else
			{
				GetView().OnReady();
			}
		}

		/// <summary>
		/// The order matters. File validation comes first, then the revert to the legacy template
		/// when a selection was cleared. A connection change comes next, and it takes precedence
		/// and ends the method by restarting monitoring. Only without one is the template applied
		/// or the connection opened.
		/// </summary>
		public void ApplyTraceSettings()
		{
			if (UseTraceFile)
			{
				ValidateTraceFile();
			}
			else
			{
				TraceFileErrorText = string.Empty;
			}
			// A null selection with a non-null marker means an applied template was later
			// deselected. The marker is cleared so the presenter reverts to the legacy template
			// only once.
			if (GetSelectedTemplate() == null && lastLoadedProfilerTemplate != null)
			{
				lastLoadedProfilerTemplate = null;
				SetSelectedTemplate(null);
				presenter.ResetSelections();
				presenter.LoadFromTemplate(GetLegacyTemplate());
			}
			if (connectionChanged)
			{
				connectionChanged = false;
				presenter.StartMonitor();
				return;
			}
			if (UseTemplate && GetSelectedTemplate() != null)
			{
				ApplySelectedTemplate();
				return;
			}
			if (GetConnection() != null)
			{
				OpenConnectionIfNeeded();
			}
		}

		/// <summary>
		/// Cancels an open that is still running on the connection and asks the template worker to
		/// stop.
		/// </summary>
		public void CancelPendingOperations()
		{
			if (GetConnection() != null && GetConnection().ConnectionSupport.IsBusy)
			{
				GetConnection().ConnectionSupport.OpenAsyncCancel();
			}
			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}
		}

		/// <summary>
		/// isConnecting counts only when a connection is set.
		/// </summary>
		public bool IsBusy()
		{
			if (GetConnection() != null && (GetConnection().ConnectionSupport.IsBusy || isConnecting))
			{
				return true;
			}
			return worker.IsBusy;
		}

		/// <summary>
		/// The dialog flag stays set when the user cancels or picks an unwritable file, so
		/// ConfirmTraceFileOverwrite keeps checking. It is cleared only after a writable choice.
		/// </summary>
		public void SelectTraceFile()
		{
			if (!UseTraceFile)
			{
				return;
			}
			SetSaveDialogOpen(true);
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = SqlTraceSR.ProfilerDataFileFilter;
				sfd.FilterIndex = 1;
				// CanAccessDirectory returns bool?, so a null result (a security or
				// unsupported-path error) falls back to the stored save directory just as false
				// does.
				if (!string.IsNullOrEmpty(TraceFileName) && CanAccessDirectory(TraceFileName) == true)
				{
					sfd.InitialDirectory = GetDirectoryName(TraceFileName);
				}
				else
				{
					sfd.RestoreDirectory = true;
					sfd.InitialDirectory = saveFileDirectory;
				}
				if (sfd.ShowDialog() == DialogResult.OK)
				{
					TraceFileName = sfd.FileName;
					if (FileUtils.CanCreateAndWriteToFile(TraceFileName) == false)
					{
						TraceFileErrorText = SqlTraceSR.NoPermissionToWriteCreateFile;
						return;
					}
					TraceFileErrorText = string.Empty;
					SetSaveDialogOpen(false);
				}
			}
		}

		/// <summary>
		/// Needs a non-null connection. The closed path subscribes ConnectionOpenCompleted for a
		/// single open; that handler unsubscribes itself and applies the template on the UI thread.
		/// </summary>
		public void ApplySelectedTemplate()
		{
			if (GetConnection().ConnectionSupport.IsOpen)
			{
				// As after an open: a server without Extended Events has no version band to
				// take the template from.
				if (IsConnectionSupported(GetConnection()))
				{
					CreateTraceSession();
				}
			}
			else
			{
				WaitControlExtension.BeginWaiting(GetView());
				presenter.SetNavigationEnabled(false);
				GetConnection().ConnectionSupport.OpenAsyncCompleted += ConnectionOpenCompleted;
				GetConnection().ConnectionSupport.OpenAsync();
			}
		}

		/// <summary>
		/// Needs a non-null connection. Completion goes to ConnectionOpenOperation_Finished, which
		/// only updates control state and never applies a template.
		/// </summary>
		public void OpenConnectionIfNeeded()
		{
			if (GetConnection().ConnectionSupport.IsOpen || isConnecting)
			{
				return;
			}
			WaitControlExtension.BeginWaiting(GetView());
			presenter.SetNavigationEnabled(false);
			isConnecting = true;
			ConnectionOpenOperation.OpenConnections(new IDataConnectionSupport[] {
				GetConnection().ConnectionSupport
			}, ConnectionOpenOperation_Finished, false);
		}

		public bool CheckConnectionSupport()
		{
			if (IsConnectionSupported(GetConnection()))
			{
				presenter.SetNavigationEnabled(true);
				return true;
			}
			presenter.SetNavigationEnabled(false);
			return false;
		}

		/// <summary>
		/// Prefers an exact ordinal match on the legacy template's name and otherwise takes the
		/// first entry, or null for an empty source. A non-empty source requires a loaded legacy
		/// template.
		/// </summary>
		public TraceTemplateEntry FindMatchingTemplate(IEnumerable<TraceTemplateEntry> source)
		{
			TraceTemplateEntry named = source
				.Where(t => string.Equals(t.Name, GetLegacyTemplate().Name, StringComparison.Ordinal))
				.FirstOrDefault();
			return named ?? source.FirstOrDefault();
		}

		/// <summary>
		/// A closed connection uses [11000000, 12000000) as its band, an open supported one uses
		/// the server's band, and no connection or an unsupported server gives an empty list.
		/// Example: a server at 12500000 gets [12000000, 13000000), so a template at 12000000 is
		/// kept and one at 13000000 is dropped.
		/// </summary>
		public List<TraceTemplateEntry> GetTemplatesForCurrentServer()
		{
			if (GetConnection() == null)
			{
				return new List<TraceTemplateEntry>(1);
			}
			Tuple<int, int> range;
			if (!GetConnection().ConnectionSupport.IsOpen)
			{
				range = Tuple.Create(11000000, 12000000);
			}
			else if (IsConnectionSupported(GetConnection()))
			{
				range = GetValueRange();
			}
			else
			{
				return new List<TraceTemplateEntry>(1);
			}
			List<TraceTemplateEntry> templates = new List<TraceTemplateEntry>();
			foreach (TraceTemplateEntry template in GetTraceTemplates())
			{
				int serverVersionNumber = template.GetServerVersionNumber();
				if (range.Item1 <= serverVersionNumber && serverVersionNumber < range.Item2)
				{
					templates.Add(template);
				}
			}
			return templates;
		}

		/// <summary>
		/// Checks stop at the first failure, so only one message is shown: empty, invalid
		/// characters, wrong extension, missing directory, not writable. A null from
		/// CanAccessDirectory is not false, so that check passes.
		/// </summary>
		public void ValidateTraceFile()
		{
			if (string.IsNullOrWhiteSpace(fileName))
			{
				TraceFileErrorText = SqlTraceSR.ChooseTraceFile;
				return;
			}
			if (CheckForInvalidChars(fileName))
			{
				TraceFileErrorText = SqlTraceSR.WarningTextInvalidChars;
				return;
			}
			if (!CheckExtension(fileName))
			{
				TraceFileErrorText = string.Format(SqlTraceSR.WarningTextSpecifyName, ".pdtf");
				return;
			}
			if (CanAccessDirectory(fileName) == false)
			{
				TraceFileErrorText = SqlTraceSR.WarningTextDirectoryNotExists;
				return;
			}
			if (FileUtils.CanCreateAndWriteToFile(fileName) == false)
			{
				TraceFileErrorText = SqlTraceSR.NoPermissionToWriteCreateFile;
				return;
			}
			TraceFileErrorText = string.Empty;
		}

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Without a model, the legacy template seeds the presenter. With one, template mode is
		/// turned off, which updates the buttons through the setter, and the model is loaded.
		/// </summary>
		private void LoadProfileTemplate()
		{
			if (presenter.GetModel() == null)
			{
				presenter.LoadFromTemplate(GetLegacyTemplate());
				return;
			}
			UseTemplate = false;
			presenter.LoadFromModel(presenter.GetModel());
		}

		/// <summary>
		/// FileInfo.Attributes is -1 when nothing exists at the path. Then a .pdtf name yields its
		/// folder and any other name is returned whole as a directory. An existing directory is
		/// returned as is, and any other case throws. It is only reached after CanAccessDirectory
		/// returned true.
		/// </summary>
		private static string GetDirectoryName(string path)
		{
			FileInfo fi = new FileInfo(path);
			if (fi.Exists)
			{
				return fi.Directory.FullName;
			}
			if ((FileAttributes)(-1) == fi.Attributes)
			{
				if (string.Equals(fi.Extension, ".pdtf", StringComparison.Ordinal))
				{
					return fi.Directory.FullName;
				}
				return path;
			}
			if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
			{
				return path;
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Only ArgumentException from the FileInfo constructor counts as invalid characters; any
		/// other exception propagates.
		/// </summary>
		private bool CheckForInvalidChars(string path)
		{
			try
			{
				new FileInfo(path);
			}
			catch (ArgumentException)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the containing folder, or the path itself as a folder, exists. False when it
		/// does not, or the path is malformed or too long. Null on security or unsupported-format
		/// errors. UnauthorizedAccessException gives true, so an unreadable path is not reported as
		/// missing. Example: a missing "D:\traces\run.pdtf" has attributes -1 and a .pdtf
		/// extension, so the result is whether D:\traces exists.
		/// </summary>
		private static bool? CanAccessDirectory(string path)
		{
			try
			{
				FileInfo fi = new FileInfo(path);
				if (fi.Exists)
				{
					return fi.Directory.Exists;
				}
				if ((FileAttributes)(-1) == fi.Attributes)
				{
					return string.Equals(fi.Extension, ".pdtf", StringComparison.Ordinal) ? fi.Directory.Exists
						: Directory.Exists(path);
				}
				if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					return Directory.Exists(path);
				}
				return false;
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (System.Security.SecurityException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return true;
			}
			catch (NotSupportedException)
			{
				return null;
			}
			catch (PathTooLongException)
			{
				return false;
			}
		}

		/// <summary>
		/// Ordinal and case-sensitive, so "run.PDTF" fails and gets the specify-name warning.
		/// </summary>
		private static bool CheckExtension(string path)
		{
			return string.Equals(Path.GetExtension(path), ".pdtf", StringComparison.Ordinal);
		}

		/// <summary>
		/// Maps ServerVersionNumber to a half-open band 1000000 wide, and every version from
		/// 13000000 up shares [13000000, 14000000). Below 10000000 it throws. Example: 11500000
		/// gives [11000000, 12000000). Callers reach it only with an open connection.
		/// </summary>
		private Tuple<int, int> GetValueRange()
		{
			int version = GetConnection().ConnectionSupport.ServerInformation.ServerVersionNumber;
			if (10000000 <= version && version < 11000000)
			{
				return Tuple.Create(10000000, 11000000);
			}
			if (11000000 <= version && version < 12000000)
			{
				return Tuple.Create(11000000, 12000000);
			}
			if (12000000 <= version && version < 13000000)
			{
				return Tuple.Create(12000000, 13000000);
			}
			if (13000000 <= version)
			{
				return Tuple.Create(13000000, 14000000);
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// isConnecting is cleared before the early returns, so a later open is not blocked. A
		/// cancel or a started trace leaves the view alone, and a disposed view is skipped before
		/// BeginInvoke is called on it.
		/// </summary>
		private void ConnectionOpenOperation_Finished(object sender, AsyncOperationEventArgs args)
		{
			isConnecting = false;
			if (args.AsyncOperation.CancelRequested || presenter.IsTracingStarted())
			{
				return;
			}
			WaitControlExtension.EndWaiting(GetView());
			Control uiControl = (Control)GetView();
			if (uiControl.IsDisposed)
			{
				return;
			}
			if (args.AsyncOperation.HasCompleted)
			{
				uiControl.BeginInvoke(new Action(SetSettingsControlState));
			}
			else
			{
				uiControl.BeginInvoke(new Action(ConnectionOpenFailed));
			}
		}

		/// <summary>
		/// Unsubscribes first, so the next ApplySelectedTemplate adds exactly one handler. On
		/// success it checks support again now that the server is open. On failure it drops the
		/// pending apply and shows the error on the current page with navigation disabled.
		/// </summary>
		private void ConnectionOpenCompleted(object sender, AsyncCompletedEventArgs args)
		{
			GetConnection().ConnectionSupport.OpenAsyncCompleted -= ConnectionOpenCompleted;
			if (args.Cancelled || presenter.IsTracingStarted())
			{
				return;
			}
			WaitControlExtension.EndWaiting(GetView());
			Control uiControl = (Control)GetView();
			if (uiControl.IsDisposed)
			{
				return;
			}
			if (args.Error == null)
			{
				uiControl.BeginInvoke(new Action(() =>
				{
					if (IsConnectionSupported(GetConnection()))
					{
						((GeneralView)GetView()).ClearConnectionError();
						CreateTraceSession();
						FilterView pageView = presenter.GetCurrentPageView();
						if (pageView == GetView())
						{
							GetView().OnReady();
						}
						else
						{
							WaitControlExtension.EndWaiting(pageView);
							pageView.OnEnter();
						}
						presenter.SetNavigationEnabled(true);
						// This runs after CreateTraceSession, so the pending changes are applied
						// after the template load.
						if (presenter.IsApplyPending())
						{
							presenter.ApplyPendingChanges();
						}
					}
					else
					{
						((GeneralView)GetView()).ShowConnectionError(SqlTraceSR.ServerNotSupportXEvents);
						FilterView pageView = presenter.GetCurrentPageView();
						if (pageView == GetView())
						{
							GetView().OnReady();
						}
						else
						{
							WaitControlExtension.EndWaiting(pageView);
						}
					}
				}));
			}
			else
			{
				uiControl.BeginInvoke(new Action(() =>
				{
					presenter.SetApplyPending(false);
					FilterView pageView = presenter.GetCurrentPageView();
					WaitControlExtension.EndWaiting(pageView);
					presenter.SetNavigationEnabled(false);
					presenter.ShowPageError(pageView, args.Error);
				}));
			}
		}

		/// <summary>
		/// Re-resolves the selection by name within the current server's band and replaces it with
		/// that entry or null. A miss shows a message, and the next ApplyTraceSettings then reverts
		/// to the legacy template if one was loaded before. The presenter is reloaded only for a
		/// different entry or an empty event selection.
		/// </summary>
		private void CreateTraceSession()
		{
			if (UseTemplate && GetSelectedTemplate() != null)
			{
				string templateName = GetSelectedTemplate().Name;
				SetSelectedTemplate(GetTemplateByName(GetSelectedTemplate().Name));
				if (GetSelectedTemplate() == null)
				{
					presenter.ShowPageMessage(GetView(), string.Format("Not found the profiler template '{0}' for version {1} of server.",
						templateName, GetConnection().ConnectionSupport.ServerVersion));
					return;
				}
				if ((GetSelectedTemplate() != lastLoadedProfilerTemplate) || (presenter.GetEventSelection().Events.Count == 0))
				{
					lastLoadedProfilerTemplate = GetSelectedTemplate();
					presenter.LoadFromTemplate(GetSelectedTemplate());
					presenter.GetEventSelection().ShowOnlyCheckedEvents = GetSelectedTemplate().HasEvents();
				}
			}
		}

		/// <summary>
		/// Both the ordinal name and the band must match. Example: a name present at 11000000 and
		/// 12000000 on a server at 12100000 resolves to the 12000000 entry.
		/// </summary>
		private TraceTemplateEntry GetTemplateByName(string templateName)
		{
			Tuple<int, int> range = GetValueRange();
			return GetTraceTemplates().FirstOrDefault(t => {
				if (string.Equals(t.Name, templateName, StringComparison.Ordinal))
				{
					int serverVersionNumber = t.GetServerVersionNumber();
					return range.Item1 <= serverVersionNumber && serverVersionNumber < range.Item2;
				}
				return false;
			});
		}

		/// <summary>
		/// Runs on the worker thread. When RegUtils gives no directory, the path is built under the
		/// common documents folder from the product info's company and short product names.
		/// </summary>
		private void UpdateTraceTemplates()
		{
			string profilerTemplateDirectoryName = "TraceTemplates";
			string profilerTemplateDirectory = RegUtils.GetDirectoryFromRegistry(string.Empty, profilerTemplateDirectoryName, false);
			if (string.IsNullOrEmpty(profilerTemplateDirectory))
			{
				IProductInfo productInfo = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<IProductInfo>();
				profilerTemplateDirectory = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
					productInfo.GetString(ProductInfoString.CompanyName),
					productInfo.GetString(ProductInfoString.ShortProductName),
					profilerTemplateDirectoryName);
			}
			LoadTraceTemplates(new DirectoryInfo(profilerTemplateDirectory));
		}

		/// <summary>
		/// A missing directory throws, and the worker reports that as Error. Entries are added to
		/// the existing list. Unreadable files, IO errors and XML wrapped in
		/// InvalidOperationException are skipped, while other InvalidOperationExceptions end the
		/// load. A SecurityException while listing adds nothing.
		/// </summary>
		private void LoadTraceTemplates(DirectoryInfo profilerTemplateDirectory)
		{
			if (!profilerTemplateDirectory.Exists)
			{
				throw new DirectoryNotFoundException();
			}
			FileInfo[] files = null;
			try
			{
				files = profilerTemplateDirectory.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
			}
			catch (System.Security.SecurityException)
			{
				return;
			}
			List<TraceTemplateEntry> templates = GetTraceTemplates();
			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					using (Stream stream = files[i].OpenRead())
					{
						ProfilerTemplate template = ProfilerTemplate.Load(stream);
						// With several version-1 files, the last one read wins, and GetFiles
						// guarantees no order.
						if (template.ServerVersion == 1)
						{
							SetLegacyTemplate(template);
						}
						else
						{
							templates.Add(new TraceTemplateEntry(template));
						}
					}
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (InvalidOperationException e)
				{
					if (e.InnerException is XmlException)
					{
						continue;
					}
					throw;
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// CancellationPending is sampled only after the whole load, so a cancel does not stop the
		/// reading; the templates still reach the list and the result is just marked Cancelled.
		/// </summary>
		private void LoadTemplatesWork(object sender, DoWorkEventArgs e)
		{
			UpdateTraceTemplates();
			e.Cancel = ((BackgroundWorker)sender).CancellationPending;
		}

		/// <summary>
		/// When cancelled or tracing has started, it returns without ending the wait state. On
		/// error the template load is skipped but the view is still readied.
		/// </summary>
		private void LoadTemplatesCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled || presenter.IsTracingStarted())
			{
				return;
			}
			WaitControlExtension.EndWaiting(GetView());
			if (e.Error == null)
			{
				LoadProfileTemplate();
			}
			GetView().OnReady();
		}

		/// <summary>
		/// Posted after ConnectionOpenOperation completes. A supported open connection enables
		/// navigation and sets the buttons from ShouldStartTrace, a supported closed one disables
		/// navigation, and an unsupported server disables the buttons and shows the Extended Events
		/// error. No template is loaded here.
		/// </summary>
		private void SetSettingsControlState()
		{
			GetView().OnReady();
			if (GetConnection() != null)
			{
				if (IsConnectionSupported(GetConnection()))
				{
					if (GetConnection().IsOpen)
					{
						presenter.SetNavigationEnabled(true);
						presenter.SetButtonsEnabled(presenter.ShouldStartTrace());
					}
					else
					{
						presenter.SetNavigationEnabled(false);
					}
					((GeneralView)GetView()).ClearConnectionError();
					return;
				}
				presenter.SetButtonsEnabledAndUpdate(false);
				((GeneralView)GetView()).ShowConnectionError(SqlTraceSR.ServerNotSupportXEvents);
			}
		}

		/// <summary>
		/// Drops any pending apply and leaves navigation disabled. Unlike the failure path in
		/// ConnectionOpenCompleted, no page error is shown.
		/// </summary>
		private void ConnectionOpenFailed()
		{
			GetView().OnReady();
			presenter.SetApplyPending(false);
			WaitControlExtension.EndWaiting(GetView());
			presenter.SetNavigationEnabled(false);
		}
	}
}
