using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
	internal class EventSelection : PageLoader
	{
		private IDataConnection loadedConnection;

		public EventSelection(TraceWizardController presenter)
			: base(presenter)
		{
			Events = new BindingList<EventItem>();
		}

		public IList<EventItem> Events { get; private set; }

		/// <summary>
		/// The page lists only the checked events.
		/// </summary>
		public bool ShowOnlyCheckedEvents { get; set; }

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
			RunWorker(null);
		}

		protected override object Load(IDataConnection connection, object argument)
		{
			return Tuple.Create(connection, new XEventsMetadataReader(connection.ConnectionSupport).GetEvents().OrderBy(x => x.Name, StringComparer.Ordinal).ToList());
		}

		/// <summary>
		/// The list is refilled on the UI thread; events checked before (by package and name) stay checked.
		/// </summary>
		protected override void OnLoaded(object result)
		{
			Tuple<IDataConnection, List<EventDefinition>> loaded = (Tuple<IDataConnection, List<EventDefinition>>)result;
			HashSet<string> checkedEvents = new HashSet<string>(Events.Where(x => x.Checked).Select(x => x.GetPackageName() + "." + x.SystemName));
			Events.Clear();
			foreach (EventDefinition definition in loaded.Item2)
			{
				EventItem item = new EventItem(definition, presenter.GetItemFactory());
				item.Checked = checkedEvents.Contains(definition.GetPackage().Name + "." + definition.Name);
				Events.Add(item);
			}
			loadedConnection = loaded.Item1;
		}
	}
}
