/*
 * Loads the server's available actions on a background worker, tied to the presenter's current
 * data connection. LoadActions starts the worker only when NeedsReload is true and no load is
 * running. OnDoWork then runs LoadActionsCore off the UI thread to rebuild the sorted list and
 * restore earlier checks. OnLoadCompleted re-enables the wizard or shows the error. ApplyTemplate
 * later sets the checks from the selected or legacy template by matching each XmlAction against
 * the loaded items.
 */
namespace Devart.SytaTor.SqlServer.Trace
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using Devart;
	using Devart.SytaTor.SqlServer.Trace.Template;
	using Devart.Shell;
	using Devart.SytaTor;

	internal class ActionsController
	{
		private TraceWizardController presenter;

		private IDataConnectionSupport loadedConnection;

		private BackgroundWorker worker;

		private FilterView progress;

		private IList<ActionItem> actions;

		public FilterView Progress
		{
			get
			{
				return progress;
			}
			set
			{
				progress = value;
			}
		}

		public IList<ActionItem> Actions
		{
			get
			{
				return actions;
			}
			private set
			{
				actions = value;
			}
		}

		public ActionsController(TraceWizardController presenter)
		{
			Guard.ArgumentNotNull(presenter, "presenter");
			this.presenter = presenter;
			Actions = new List<ActionItem>();
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += OnDoWork;
			worker.RunWorkerCompleted += OnLoadCompleted;
		}

		public bool IsLoaded()
		{
			// The connection is compared by reference, because == on an interface type is not
			// overloaded, so an equal but different connection object counts as not loaded.
			return Actions.Count > 0
					&& presenter.GetDataConnection() == loadedConnection;
		}

		public void LoadActions()
		{
			if (NeedsReload())
			{
				// A load already running is left to finish, and the buttons are not touched.
				if (worker.IsBusy)
				{
					return;
				}
				Progress.BeginWait();
				// The buttons stay disabled until OnLoadCompleted re-enables them after a load
				// that was not cancelled and did not fail.
				presenter.SetButtonsEnabledAndUpdate(false);
				worker.RunWorkerAsync();
			}
			else
			{
				presenter.SetButtonsEnabledAndUpdate(true);
				Progress.OnReady();
			}
		}

		public bool NeedsReload()
		{
			// With the same connection and 0 items this returns true, and with 12 items it returns
			// false. A different connection object always returns true, whatever the count.
			if (presenter.GetDataConnection() == loadedConnection)
			{
				return Actions.Count == 0;
			}
			return true;
		}

		public bool HasCheckedActions()
		{
			// Before the Actions page is visited, or while a load may be rebuilding the list, no
			// actions count as checked.
			if (!presenter.GetWizard().IsPageVisited("Actions"))
			{
				return false;
			}
			if (worker.IsBusy)
			{
				return false;
			}
			return Actions.Any((ActionItem a) => a.Checked);
		}

		public void CancelLoading()
		{
			if (worker.IsBusy)
			{
				// CancelAsync only sets CancellationPending. LoadActionsCore never polls it, so
				// the load runs to its end and OnDoWork reports the cancellation afterwards.
				worker.CancelAsync();
			}
		}

		public bool IsLoading()
		{
			return worker.IsBusy;
		}

		public void UncheckAll()
		{
			IList<ActionItem> actions = Actions;
			for (int i = 0; i < actions.Count; i++)
			{
				if (actions[i].Checked)
				{
					actions[i].Checked = false;
				}
			}
		}

		public ActionItem FindAction(XmlAction a)
		{
			return Actions.FirstOrDefault((ActionItem f) => f.MatchesXmlAction(a));
		}

		internal void ApplyTemplate()
		{
			// A template in use replaces all checks. Template actions with no loaded match are
			// skipped without notice.
			if (presenter.IsTemplateInUse())
			{
				UncheckAll();
				ProfilerTemplate profilerTemplate = (ProfilerTemplate)presenter.GetTraceSettings().GetSelectedTemplate();
				foreach (XmlAction current in profilerTemplate.Session.Actions)
				{
					ActionItem item = FindAction(current);
					if (item != null)
					{
						item.Checked = true;
					}
				}
				return;
			}
			ProfilerTemplate profilerTemplate2 = presenter.GetTraceSettings().GetLegacyTemplate();
			// When there is no legacy template either, the current checks are left as they are.
			if (profilerTemplate2 != null)
			{
				UncheckAll();
				foreach (XmlAction current2 in profilerTemplate2.Session.Actions)
				{
					ActionItem item2 = FindAction(current2);
					if (item2 != null)
					{
						item2.Checked = true;
					}
				}
			}
		}

		private void OnLoadCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A cancelled load, or one finishing when IsTracingStarted() is true, leaves the progress and
			// presenter untouched.
			if (!e.Cancelled && !presenter.IsTracingStarted())
			{
				Progress.EndWait();
				if (e.Error == null)
				{
					presenter.SetButtonsEnabledAndUpdate(true);
					Progress.OnReady();
				}
				else
				{
					presenter.ShowPageError(Progress, e.Error);
				}
			}
		}

		private void LoadActionsCore(IDataConnectionSupport connectionSupport)
		{
			Guard.ArgumentNotNull(connectionSupport, "connectionSupport");
			// The connection is recorded before the metadata is read. After a failed load,
			// NeedsReload asks again only if the list ended up empty.
			loadedConnection = connectionSupport;
			// The checked items are captured before Clear, so the user's choices carry over to the
			// rebuilt list, for example after switching to another connection.
			ActionItem[] array = (from t in Actions
							where t.Checked
							select t).ToArray();
			Actions.Clear();
			XEventsMetadataReader actionSource = new XEventsMetadataReader(connectionSupport);
			if (!connectionSupport.IsOpen)
			{
				connectionSupport.Open();
			}
			IEnumerable<ActionDescriptor> source = from a in actionSource.GetActions()
									   orderby a.Name
									   select a;
			foreach (ActionDescriptor current in source)
			{
				Actions.Add(new ActionItem(current, presenter.GetItemFactory()));
			}
			// No builder means missing actions are not reported; that is when GetSelectedTemplate() is null or its
			// GetServerVersionNumber() is 1.
			StringBuilder stringBuilder = presenter.GetTraceSettings().GetSelectedTemplate() == null || presenter.GetTraceSettings().GetSelectedTemplate().GetServerVersionNumber() == 1 ? null : new StringBuilder();
			ActionItem[] array2 = array;
			// The foreach variable is typed ActionDescriptor, so each old item is turned into its
			// descriptor by ActionItem's explicit operator. That descriptor is then matched by
			// Equals against the new items.
			foreach (ActionDescriptor act in array2)
			{
				ActionItem item = Actions.FirstOrDefault((ActionItem f) => f.IsAction(act));
				if (item == null)
				{
					stringBuilder?.AppendLine("The " + act.WRgI() + " action not found.");
				}
				else
				{
					item.Checked = true;
				}
			}
			if (stringBuilder?.Length > 0)
			{
				// All missing actions go into one warning, one line each.
				ServiceManager.Messages.ShowWarning(presenter.GetWizard().Window, stringBuilder.ToString());
			}
		}

		private void OnDoWork(object sender, DoWorkEventArgs e)
		{
			LoadActionsCore(presenter.GetDataConnection());
			// Cancellation is reported only after the whole load has finished. OnLoadCompleted
			// then skips the UI update.
			e.Cancel = ((BackgroundWorker)sender).CancellationPending;
		}
	}
}
