/*
 * Keeps the rows of an event filter editor on a wizard page, along with the metadata those rows
 * choose from. Predicate sources, comparators and per-event columns are read from the controller's
 * data connection on two background workers. StartLoading decides which worker to run, if any,
 * from what is already cached. Rows come from a template's predicates or from edits through the
 * bound list. After a reload they are re-pointed at the newly loaded items, and rows whose event
 * is no longer checked are removed. Validation and load state are passed on to the controller's
 * buttons and to the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.Shell.Controls;
using ProfilerPresentation;
using SqlServerXEvents;
using Devart.SytaTor.SqlServer.Trace;
using EventLog;

namespace TraceFilterEditor
{
	internal class FilterEditorModel 
	{
		private TraceWizardController controller;

		/// <summary>
		/// The connection that metadata was last fully loaded for. NeedsReload compares it by
		/// reference.
		/// </summary>
		private IDataConnection connection;

		private BackgroundWorker metadataWorker;

		private BackgroundWorker columnsWorker;

		/// <summary>
		/// Must be set through SetView before StartLoading or either worker completes, because
		/// those paths call into the view.
		/// </summary>
		private FilterView view;

		private IList<FilterSourceItem> sourceItems;

		/// <summary>
		/// A cache of filterable columns per checked event. LoadEventColumns only adds entries and
		/// nothing here removes them, so events that are unchecked later keep their entries.
		/// </summary>
		private IDictionary<EventDefinition, IEnumerable<FilterSourceItem>> columnsByEvent;

		private IList<ComparatorItem> comparatorItems;

		private BindingList<EventFilter> filterRows;
		public FilterEditorModel(TraceWizardController presenter)
		{
			Devart.Guard.ArgumentNotNull(presenter, "presenter");
			controller = presenter;
			// The event list is taken once from the controller. The Checked flags on its items are
			// read again each time rows are pruned or columns are loaded.
			Events = controller.GetEventSelection().Events;
			SetSourceItems(new List<FilterSourceItem>());
			SetColumnsByEvent(new Dictionary<EventDefinition, IEnumerable<FilterSourceItem>>());
			SetComparatorItems(new List<ComparatorItem>());
			SetFilterRows(new BindingList<EventFilter>());
			GetFilterRows().AllowNew = true;
			GetFilterRows().AllowRemove = true;
			GetFilterRows().AllowEdit = true;
			metadataWorker = new BackgroundWorker();
			metadataWorker.WorkerSupportsCancellation = true;
			metadataWorker.DoWork += OnMetadataWorkerDoWork;
			metadataWorker.RunWorkerCompleted += OnMetadataWorkerCompleted;
			columnsWorker = new BackgroundWorker();
			columnsWorker.WorkerSupportsCancellation = true;
			columnsWorker.DoWork += OnColumnsWorkerDoWork;
			columnsWorker.RunWorkerCompleted += OnColumnsWorkerCompleted;
		}
public FilterView GetView()
{
return view;
}
public void SetView(FilterView value)
{
view = value;
}
		public IEnumerable<EventItem> Events { get; private set; }
public IList<FilterSourceItem> GetSourceItems()
{
return sourceItems;
}
private void SetSourceItems(IList<FilterSourceItem> value)
{
sourceItems = value;
}
public IDictionary<EventDefinition, IEnumerable<FilterSourceItem>> GetColumnsByEvent()
{
return columnsByEvent;
}
private void SetColumnsByEvent(IDictionary<EventDefinition, IEnumerable<FilterSourceItem>> value)
{
columnsByEvent = value;
}
public IList<ComparatorItem> GetComparatorItems()
{
return comparatorItems;
}
private void SetComparatorItems(IList<ComparatorItem> value)
{
comparatorItems = value;
}
public BindingList<EventFilter> GetFilterRows()
{
return filterRows;
}
private void SetFilterRows(BindingList<EventFilter> value)
{
filterRows = value;
}
/// <summary>
/// Does nothing unless a template is in use. When one is, any rows already present are replaced by
/// those built from the template's event predicates.
/// </summary>
public void BuildFilterRows()
{
if (controller.IsTemplateInUse())
{
GetFilterRows().Clear();
foreach (XmlEvent xmlEvent in ((ProfilerTemplate)controller.GetTraceSettings().GetSelectedTemplate()).Session.Events)
{
if (xmlEvent.Predicates != null && xmlEvent.Predicates.Count > 0)
{
EventItem eventItem = controller.GetEventSelection().FindEventItem(xmlEvent);
AddPredicateRows(xmlEvent.Predicates, eventItem);
}
}
}
}
public bool AreFiltersValid()
{
if (GetFilterRows().Count == 0)
{
return true;
}
return GetFilterRows().All(f => f.IsValid());
}
/// <summary>
/// Predicates and operators arrive in sequence. An operator is stored on the pending row, and the
/// next predicate completes that row and adds it. Example: [A, And, B] gives two rows: A with no
/// operator, then B with And. An operator with no predicate after it is dropped, because its row is
/// never added.
/// </summary>
public void AddPredicateRows(List<XmlBase> predicates, EventItem eventViewModel)
{
Devart.Guard.ArgumentNotNull(predicates, "predicates");
Devart.Guard.ArgumentNotNull(eventViewModel, "eventViewModel");
EventFilter row = new EventFilter();
row.Event = eventViewModel;
foreach (XmlBase item in predicates)
{
XmlPredicateOperator predicateOperator = item as XmlPredicateOperator;
if (predicateOperator == null)
{
XmlPredicate predicate = item as XmlPredicate;
XmlEventColumn eventColumn = predicate.Source as XmlEventColumn;
if (eventColumn == null)
{
XmlPredicateSource predicateSource = predicate.Source as XmlPredicateSource;
row.Source = new FilterSourceItem(new PredicateSource(predicateSource), controller.GetItemFactory());
}
else
{
row.Source = new FilterSourceItem(new ColumnDefinition(eventColumn), controller.GetItemFactory());
}
row.Comparator = new ComparatorItem(new Comparator(predicate.Comparator), controller.GetItemFactory());
row.Pattern = predicate.Pattern;
GetFilterRows().Add(row);
row = new EventFilter();
row.Event = eventViewModel;
}
else
{
// The operator name is parsed here and kept in the row waiting for its predicate.
row.Operator = new FilterOperator(FilterOperator.ParseName(predicateOperator.Name));
}
}
}
public bool TryValidateFilter(EventFilter filter, out string errorCaption, out string errorText)
{
Devart.Guard.ArgumentNotNull(filter, "filter");
if (ValidateFilter(filter, out errorCaption, out errorText))
{
controller.SetButtonsEnabledAndUpdate(true);
return true;
}
controller.SetButtonsEnabledAndUpdate(false);
return false;
}
/// <summary>
/// Returns true for a different connection object, or if either metadata list is still empty, for
/// example after a failed load.
/// </summary>
public bool NeedsReload(IDataConnection dataConnection)
{
return connection != dataConnection || GetSourceItems().Count == 0 || GetComparatorItems().Count == 0;
}
internal bool HasStoredFilters()
{
return controller.GetWizard().IsPageVisited("Filters") && GetFilterRows().Count > 0;
}
/// <summary>
/// Metadata takes priority over columns, since a metadata load also fills the column cache. While a
/// needed worker is already running, the call returns without doing anything. Buttons stay disabled
/// until a completion handler enables them again.
/// </summary>
public void StartLoading()
{
if (NeedsReload(controller.GetDataConnection()))
{
if (metadataWorker.IsBusy)
{
return;
}
GetView().BeginWaiting();
controller.SetButtonsEnabledAndUpdate(false);
metadataWorker.RunWorkerAsync();
return;
}
RemoveStaleFilterRows();
if (NeedsColumnLoading())
{
if (columnsWorker.IsBusy)
{
return;
}
GetView().BeginWaiting();
controller.SetButtonsEnabledAndUpdate(false);
columnsWorker.RunWorkerAsync();
return;
}
UpdateReadyState();
}
/// <summary>
/// With an empty cache this returns true even when no event is checked.
/// </summary>
public bool NeedsColumnLoading()
{
if (GetColumnsByEvent().Count != 0)
{
return Events.Where(e => e.Checked).Any(HasNoColumns);
}
return true;
}
public void LoadColumns(IDataConnection dataConnection)
{
Devart.Guard.ArgumentNotNull(dataConnection, "connection");
IDataConnectionSupport support = dataConnection.ConnectionSupport;
if (!support.IsOpen)
{
support.Open();
}
XEventsMetadataReader reader = new XEventsMetadataReader(support);
LoadEventColumns(reader);
}
/// <summary>
/// Walks backwards so that RemoveAt does not shift rows not yet visited. Events are matched by
/// package and system name, not by reference. Rows for AnyEvent are always kept.
/// </summary>
public void RemoveStaleFilterRows()
{
if (GetFilterRows().Count == 0)
{
return;
}
List<EventItem> selectedEvents = Events.Where(e => e.Checked).ToList();
for (int i = GetFilterRows().Count - 1; i >= 0; i--)
{
EventFilter row = GetFilterRows()[i];
if (row.Event == null)
{
GetFilterRows().RemoveAt(i);
}
else if (row.Event != EventItem.AnyEvent && selectedEvents.FindIndex((EventItem item) => string.Equals(row.Event.GetPackageName(), item.GetPackageName(), StringComparison.Ordinal) && string.Equals(row.Event.SystemName, item.SystemName, StringComparison.Ordinal)) < 0)
{
GetFilterRows().RemoveAt(i);
}
}
}
/// <summary>
/// AnyEvent is put first only when at least one event is checked, so an empty selection offers no
/// choices.
/// </summary>
public List<EventItem> GetCheckedEvents()
{
List<EventItem> events = Events.Where(e => e.Checked).ToList();
if (events.Count > 0)
{
events.Insert(0, EventItem.AnyEvent);
}
return events;
}
public FilterOperator[] GetOperators()
{
return new FilterOperator[] { FilterOperator.Empty, new FilterOperator(PredicateOperatorName.Not), new FilterOperator(PredicateOperatorName.And), new FilterOperator(PredicateOperatorName.Or), new FilterOperator(PredicateOperatorName.AndNot), new FilterOperator(PredicateOperatorName.OrNot) };
}
/// <summary>
/// This only sets CancellationPending. The loaders never check it, so a load runs to the end and
/// the DoWork handler then marks it as cancelled.
/// </summary>
public void CancelLoading()
{
if (metadataWorker.IsBusy)
{
metadataWorker.CancelAsync();
}
if (columnsWorker.IsBusy)
{
columnsWorker.CancelAsync();
}
}
public bool IsBusy()
{
if (metadataWorker.IsBusy)
{
return true;
}
return columnsWorker.IsBusy;
}
/// <summary>
/// This runs after a load, so buttons end up enabled only when every row passes IsValid.
/// </summary>
private void UpdateReadyState()
{
if (AreFiltersValid())
{
controller.SetButtonsEnabledAndUpdate(true);
}
else
{
controller.SetButtonsEnabledAndUpdate(false);
}
GetView().OnReady();
}
/// <summary>
/// Decides the flag passed to Validate. Only a row that comes first among the rows with its event
/// can get true. For AnyEvent it must also be the very first row, and for any other event no
/// AnyEvent row may come before it. Example: with [Any, E1, E1] only row 0 gets true. With [E1,
/// Any] only row 0 gets true. The row must be in the rows returned by GetFilterSelection, or First
/// throws.
/// </summary>
private bool ValidateFilter(EventFilter row, out string errorCaption, out string errorText)
{
FilterEditorModel model = controller.GetFilterSelection();
if (model.GetFilterRows().Where((EventFilter item) => item.Event == row.Event).ToArray().First() == row)
{
if (row.Event == EventItem.AnyEvent)
{
if (model.GetFilterRows().First() == row)
{
return row.Validate(true, out errorCaption, out errorText);
}
return row.Validate(false, out errorCaption, out errorText);
}
int index = model.GetFilterRows().IndexOf(row);
int anyEventIndex = -1;
for (int i = 0; i < model.GetFilterRows().Count; i++)
{
if (model.GetFilterRows()[i].Event == EventItem.AnyEvent)
{
anyEventIndex = i;
break;
}
}
if (anyEventIndex >= 0 && index > anyEventIndex)
{
return row.Validate(false, out errorCaption, out errorText);
}
return row.Validate(true, out errorCaption, out errorText);
}
return row.Validate(false, out errorCaption, out errorText);
}
/// <summary>
/// Runs on the worker thread. Remembers the connection last, once everything is loaded, so
/// NeedsReload sees it as current only then. Sources and comparators are cleared and refilled in
/// name order.
/// </summary>
private void LoadMetadata(IDataConnection dataConnection)
{
Devart.Guard.ArgumentNotNull(dataConnection, "connection");
IDataConnectionSupport support = dataConnection.ConnectionSupport;
XEventsMetadataReader reader = new XEventsMetadataReader(support);
if (!support.IsOpen)
{
support.Open();
}
// The same list instances are cleared and refilled rather than replaced, so references already
// handed out by the getters see the new items.
IList<FilterSourceItem> sources = GetSourceItems();
sources.Clear();
foreach (PredicateSource source in reader.GetPredicateSources().OrderBy(s => s.Name))
{
sources.Add(new FilterSourceItem(source, controller.GetItemFactory()));
}
IList<ComparatorItem> comparators = GetComparatorItems();
comparators.Clear();
foreach (Comparator comparator in reader.GetPredicateComparers().OrderBy(c => c.Name))
{
comparators.Add(new ComparatorItem(comparator, controller.GetItemFactory()));
}
LoadEventColumns(reader);
connection = dataConnection;
}
private void LoadEventColumns(XEventsMetadataReader reader)
{
IDictionary<EventDefinition, IEnumerable<FilterSourceItem>> columns = GetColumnsByEvent();
foreach (EventDefinition definition in Events.Where(e => e.Checked).Select(e => (EventDefinition)e))
{
if (!columns.ContainsKey(definition))
{
if (definition.Columns == null)
{
reader.LoadColumns(definition);
}
// Columns of type "readonly" are excluded. ToArray builds the items now, so the cache holds fixed
// arrays rather than deferred queries.
IEnumerable<FilterSourceItem> items = definition.Columns.Where(c => c.GetColumnType() != "readonly").OrderBy(c => c.Name).Select(CreateSourceItem);
columns.Add(definition, items.ToArray());
}
}
}
/// <summary>
/// Runs after a metadata reload so that rows point at the new event, source and comparator objects.
/// Each is matched by name. A source or comparator with no match becomes null. If no event is
/// checked, every row is cleared.
/// </summary>
private void RebindFilterRows()
{
if (GetFilterRows().Count == 0)
{
return;
}
List<EventItem> checkedEvents = Events.Where(e => e.Checked).ToList();
if (checkedEvents.Count == 0)
{
GetFilterRows().Clear();
return;
}
// AnyEvent rows stay: they match the AnyEvent entry by its package and name.
checkedEvents.Insert(0, EventItem.AnyEvent);
for (int i = GetFilterRows().Count - 1; i >= 0; i--)
{
EventItem eventViewModel = GetFilterRows()[i].Event;
if (eventViewModel == null)
{
GetFilterRows().RemoveAt(i);
}
else
{
int index = checkedEvents.FindIndex((EventItem evnt) => string.Equals(eventViewModel.GetPackageName(), evnt.GetPackageName(), StringComparison.Ordinal) && string.Equals(eventViewModel.SystemName, evnt.SystemName, StringComparison.Ordinal));
if (index < 0)
{
GetFilterRows().RemoveAt(i);
}
else
{
EventFilter row = GetFilterRows()[i];
row.Event = checkedEvents[index];
if (row.Source != null)
{
ColumnDefinition originalEventColumn = (ColumnDefinition)row.Source;
// A null conversion result means the source is not an event column, so it is looked up among the
// predicate sources by package and name.
if (originalEventColumn == null)
{
PredicateSource originalPredicateSource = (PredicateSource)row.Source;
row.Source = GetSourceItems().FirstOrDefault(delegate(FilterSourceItem item)
{
PredicateSource source = (PredicateSource)item;
if (source == null)
{
return false;
}
return string.Equals(source.GetPackageName(), originalPredicateSource.GetPackageName(), StringComparison.Ordinal) && string.Equals(source.Name, originalPredicateSource.Name, StringComparison.Ordinal);
});
}
else
{
// Columns are matched by name only, within the cached column list of the row's event. This indexer
// requires that event to be in the cache.
row.Source = GetColumnsByEvent()[(EventDefinition)row.Event].FirstOrDefault(delegate(FilterSourceItem item)
{
ColumnDefinition column = (ColumnDefinition)item;
if (column == null)
{
return false;
}
return string.Equals(column.Name, originalEventColumn.Name, StringComparison.Ordinal);
});
}
}
if (row.Comparator != null)
{
Comparator originalComparator = (Comparator)row.Comparator;
row.Comparator = GetComparatorItems().FirstOrDefault(delegate(ComparatorItem item)
{
Comparator comparator = (Comparator)item;
return string.Equals(comparator.GetPackageName(), originalComparator.GetPackageName(), StringComparison.Ordinal) && string.Equals(comparator.Name, originalComparator.Name, StringComparison.Ordinal);
});
}
}
}
}
}
private void OnMetadataWorkerDoWork(object sender, DoWorkEventArgs e)
{
LoadMetadata(controller.GetDataConnection());
// The load has already finished by the time this is set. It only tells the completed handler to
// ignore the run.
e.Cancel = ((BackgroundWorker)sender).CancellationPending;
}
private void OnMetadataWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
{
// A cancelled run or a trace that has already started leaves the view and the buttons as they are.
if (e.Cancelled || controller.IsTracingStarted())
{
return;
}
GetView().EndWaiting();
if (e.Error == null)
{
RebindFilterRows();
// Buttons are enabled first, and then UpdateReadyState disables them again if any row is invalid.
controller.SetButtonsEnabledAndUpdate(true);
UpdateReadyState();
return;
}
// After an error the buttons stay disabled from StartLoading. The lists may be empty, so
// NeedsReload asks for a reload on the next start.
controller.ShowPageError(GetView(), e.Error);
}
private void OnColumnsWorkerDoWork(object sender, DoWorkEventArgs e)
{
LoadColumns(controller.GetDataConnection());
e.Cancel = ((BackgroundWorker)sender).CancellationPending;
}
private void OnColumnsWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
{
if (e.Cancelled || controller.IsTracingStarted())
{
return;
}
GetView().EndWaiting();
if (e.Error == null)
{
controller.SetButtonsEnabledAndUpdate(true);
UpdateReadyState();
return;
}
controller.ShowPageError(GetView(), e.Error);
}
private bool HasNoColumns(EventItem item)
{
// Used by NeedsColumnLoading. Each checked item is cast to EventDefinition to use as the cache
// key.
return !GetColumnsByEvent().ContainsKey((EventDefinition)item);
}
private FilterSourceItem CreateSourceItem(ColumnDefinition column)
{
return new FilterSourceItem(column, controller.GetItemFactory());
}
	}
}
