using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Devart;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Template;
using EventLog;
using SqlServerXEvents;

namespace ProfilerPresentation
{
	/// <summary>
	/// The Events page model: the server's events read on a background worker, with their ticks kept
	/// across reloads.
	/// </summary>
	internal class EventSelection
	{
		private readonly TraceWizardController presenter;
		private readonly BackgroundWorker worker;
		private IDataConnection loadedConnection;
		private FilterView view;

		public EventSelection(TraceWizardController presenter)
		{
			Guard.ArgumentNotNull(presenter, "presenter");
			this.presenter = presenter;
			Events = new BindingList<EventItem>();
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += WorkerDoWork;
			worker.RunWorkerCompleted += WorkerCompleted;
		}

		public IList<EventItem> Events { get; private set; }

		/// <summary>
		/// The page lists only the checked events.
		/// </summary>
		public bool ShowOnlyCheckedEvents { get; set; }

		public FilterView GetView()
		{
			return view;
		}

		public void SetView(FilterView value)
		{
			view = value;
		}

		/// <summary>
		/// True when the list holds the events of the wizard's current connection, not only those a
		/// template or a document named.
		/// </summary>
		public bool IsLoaded()
		{
			return Events.Count > 0 && loadedConnection != null && loadedConnection == presenter.GetDataConnection();
		}

		public bool HasSelectedEvents()
		{
			return Events.Any(e => e.Checked);
		}

		/// <summary>
		/// Module ids match case-insensitively, package and event names exactly.
		/// </summary>
		public EventItem FindEventItem(XmlEvent xmlEvent)
		{
			return Events.FirstOrDefault(e => string.Equals(e.GetModuleIdOfPackage(), xmlEvent.Package.ModuleId, StringComparison.OrdinalIgnoreCase) && string.Equals(e.GetPackageName(), xmlEvent.Package.Name, StringComparison.Ordinal) && string.Equals(e.SystemName, xmlEvent.Name, StringComparison.Ordinal));
		}

		public void UncheckAll()
		{
			foreach (EventItem item in Events)
			{
				item.Checked = false;
			}
		}

		/// <summary>
		/// Checks only the events named by the template in use; without a template the ticks stay.
		/// </summary>
		public void SyncCheckedEvents()
		{
			if (!presenter.IsTemplateInUse())
			{
				return;
			}
			UncheckAll();
			foreach (XmlEvent xmlEvent in ((ProfilerTemplate)presenter.GetTraceSettings().GetSelectedTemplate()).Session.Events)
			{
				EventItem item = FindEventItem(xmlEvent);
				if (item != null)
				{
					item.Checked = true;
				}
			}
		}

		/// <summary>
		/// Reads the events when the list does not hold the current connection's yet; otherwise the
		/// page is made ready at once.
		/// </summary>
		public void StartLoading()
		{
			if (IsLoaded())
			{
				presenter.SetButtonsEnabledAndUpdate(true);
				GetView().OnReady();
				return;
			}
			if (worker.IsBusy)
			{
				return;
			}
			GetView().BeginWaiting();
			presenter.SetButtonsEnabledAndUpdate(false);
			worker.RunWorkerAsync(presenter.GetDataConnection());
		}

		public void CancelLoading()
		{
			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}
		}

		public bool IsLoading()
		{
			return worker.IsBusy;
		}

		private void WorkerDoWork(object sender, DoWorkEventArgs e)
		{
			IDataConnection connection = (IDataConnection)e.Argument;
			Guard.ArgumentNotNull(connection, "connection");
			IDataConnectionSupport support = connection.ConnectionSupport;
			if (!support.IsOpen)
			{
				support.Open();
			}
			e.Result = Tuple.Create(connection, new XEventsMetadataReader(support).GetEvents().OrderBy(x => x.Name, StringComparer.Ordinal).ToList());
			e.Cancel = ((BackgroundWorker)sender).CancellationPending;
		}

		/// <summary>
		/// The list is refilled on the UI thread; events checked before (by package and name) stay checked.
		/// </summary>
		private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled || presenter.IsTracingStarted())
			{
				return;
			}
			GetView().EndWaiting();
			if (e.Error != null)
			{
				presenter.ShowPageError(GetView(), e.Error);
				return;
			}
			Tuple<IDataConnection, List<EventDefinition>> result = (Tuple<IDataConnection, List<EventDefinition>>)e.Result;
			HashSet<string> checkedEvents = new HashSet<string>(Events.Where(x => x.Checked).Select(x => x.GetPackageName() + "." + x.SystemName));
			Events.Clear();
			foreach (EventDefinition definition in result.Item2)
			{
				EventItem item = new EventItem(definition, presenter.GetItemFactory());
				item.Checked = checkedEvents.Contains(definition.GetPackage().Name + "." + definition.Name);
				Events.Add(item);
			}
			loadedConnection = result.Item1;
			presenter.SetButtonsEnabledAndUpdate(true);
			GetView().OnReady();
		}
	}
}
