/*
 * Loads the action list for the wizard's current connection on a BackgroundWorker and keeps the
 * user's checks across reloads. LoadActions starts the worker only when the connection has changed
 * or the list is empty. The worker builds a new list, copies checked states over by package and
 * name, and then replaces Actions. On completion the ready target stops waiting and the wizard
 * buttons are re-enabled, or the page error is shown. SetReadyTarget must be called before
 * LoadActions, because the ready target is dereferenced without a check. SyncCheckedActions sets
 * the checks from a template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Devart;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.Shell.Controls;
using ProfilerPresentation;
using SqlServerXEvents;
using TraceTemplate;

namespace TraceActions
{
	internal class TraceActionsPresenter
	{
		/// <summary>
		/// The connection the current list was loaded from, compared by reference with the wizard's
		/// connection; it is written on the worker thread.
		/// </summary>
		private IDataConnection currentDataConnection;
		private readonly TraceWizardController presenter;
		private BackgroundWorker worker;
		private FilterView loadingControl;

		public TraceActionsPresenter(TraceWizardController presenter)
		{
			Guard.ArgumentNotNull(presenter, "presenter");
			this.presenter = presenter;
			this.Actions = new List<TraceActionItem>();
			this.worker = new BackgroundWorker();
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += this.WorkerDoWork;
			this.worker.RunWorkerCompleted += this.AfterActionsLoaded;
		}

		public FilterView GetReadyTarget()
		{
			return this.loadingControl;
		}

		public void SetReadyTarget(FilterView value)
		{
			this.loadingControl = value;
		}

		public IList<TraceActionItem> Actions { get; private set; }

		/// <summary>
		/// This is the exact negation of NeedsReload.
		/// </summary>
		public bool CanRefreshActions()
		{
			return Actions.Count > 0 && presenter.GetDataConnection() == currentDataConnection;
		}

		public void LoadActions()
		{
			if (NeedsReload())
			{
				// A second call during a load returns without queuing, and the running load's
				// completion re-enables the buttons.
				if (worker.IsBusy)
					return;
				// The waiting state and the disabled buttons are undone in AfterActionsLoaded.
				this.GetReadyTarget().BeginWaiting();
				presenter.SetButtonsEnabledAndUpdate(false);
				worker.RunWorkerAsync();
			}
			else
			{
				presenter.SetButtonsEnabledAndUpdate(true);
				GetReadyTarget().OnReady();
			}
		}

		public bool NeedsReload()
		{
			return presenter.GetDataConnection() != currentDataConnection || this.Actions.Count == 0;
		}

		/// <summary>
		/// This returns false until the "Actions" page has been visited and while a load is
		/// running, since the list may be replaced during a load.
		/// </summary>
		public bool HasCheckedActions()
		{
			if (!presenter.GetWizard().IsPageVisited("Actions"))
				return false;
			if (worker.IsBusy)
				return false;

			return Actions.Any(x => x.Checked);
		}


		public void CancelLoading()
		{
			if (worker.IsBusy)
				this.worker.CancelAsync();
		}

		public bool IsLoading()
		{
			return worker.IsBusy;
		}

		public void UncheckAll()
		{
			IList<TraceActionItem> actions = this.Actions;
			for (var index = 0; index < actions.Count; ++index)
			{
				if (actions[index].Checked)
					actions[index].Checked = false;
			}
		}

		/// <summary>
		/// The module id is compared ignoring case, while the package and action names are compared
		/// exactly; the method returns null when nothing matches.
		/// </summary>
		public TraceActionItem FindActionItem(XmlAction action)
		{
			return Actions.FirstOrDefault(x => string.Equals(x.GetModuleId(), action.ModuleId, StringComparison.OrdinalIgnoreCase) && string.Equals(x.GetPackageName(), action.PackageName, StringComparison.Ordinal) && string.Equals(x.GetActionName(), action.Name, StringComparison.Ordinal));
		}

		/// <summary>
		/// If no template is in use and there is no legacy template, the current checks are left
		/// unchanged; template actions missing from the list are skipped.
		/// </summary>
		internal void SyncCheckedActions()
		{
			if (presenter.IsTemplateInUse())
			{
				UncheckAll();
				foreach (XmlAction action in ((ProfilerTemplate)presenter.GetTraceSettings().GetSelectedTemplate()).Session.Actions)
				{
					TraceActionItem item = FindActionItem(action);
					if (item != null)
						item.Checked = true;
				}
			}
			else
			{
				ProfilerTemplate defaultTemplate = presenter.GetTraceSettings().GetLegacyTemplate();
				if (defaultTemplate != null)
				{
					UncheckAll();
					foreach (XmlAction action in defaultTemplate.Session.Actions)
					{
						TraceActionItem item = FindActionItem(action);
						if (item != null)
							item.Checked = true;
					}
				}
			}
		}

		private void AfterActionsLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			// A cancelled load, or one that finishes after tracing has started, returns before
			// EndWaiting and without re-enabling buttons.
			if (e.Cancelled || presenter.IsTracingStarted())
				return;
			GetReadyTarget().EndWaiting();
			if (e.Error == null)
			{
				presenter.SetButtonsEnabledAndUpdate(true);
				GetReadyTarget().OnReady();
			}
			else
			{
				presenter.ShowPageError(GetReadyTarget(), e.Error);
			}
		}

		private void LoadActions(IDataConnection connection)
		{
			Guard.ArgumentNotNull(connection, "connection");
			this.currentDataConnection = connection;
			IDataConnectionSupport connectionSupport = connection.ConnectionSupport;
			// Checks are captured before the list is replaced and matched by package and name
			// only; for example, a checked action "b" in package "a" stays checked after a
			// reconnect if the new server also has a.b.
			ActionDescriptor[] selectedItems = Actions
                                        .Where(x => x.Checked)
                                        .Select(x => (ActionDescriptor)x)
                                        .ToArray();

			// Filled aside and set at the end, so the UI thread never reads a list being filled.
			List<TraceActionItem> actions = new List<TraceActionItem>();
			var reader = new XEventsMetadataReader(connectionSupport);
			// The connection is opened if it is closed, and is not closed afterwards.
			if (!connectionSupport.IsOpen)
				connectionSupport.Open();
			foreach (ActionDescriptor action in reader.GetActions().OrderBy(x => x.Name))
				actions.Add(new TraceActionItem(action, presenter.GetItemFactory())
				{
					Checked = selectedItems.Any(ca => string.Equals(ca.GetPackageName(), action.GetPackageName(), StringComparison.Ordinal) && string.Equals(ca.Name, action.Name, StringComparison.Ordinal))
				});
			Actions = actions;
		}

		private void WorkerDoWork(object sender, DoWorkEventArgs e)
		{
			this.LoadActions(presenter.GetDataConnection());
			// The cancel flag is read only after loading completes, so a cancel that arrives
			// mid-load still lets Actions be replaced.
			e.Cancel = ((BackgroundWorker)sender).CancellationPending;
		}
	}
}
