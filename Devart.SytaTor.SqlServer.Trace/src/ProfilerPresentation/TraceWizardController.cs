/*
 * Coordinates the state of a trace wizard: it owns the session settings and the event, action,
 * filter and column selections, each built with a reference back to this controller, and moves
 * data between them. LoadFromTemplate and LoadFromModel fill the selections from a saved template
 * or from launch arguments. BuildModel reads them back, turning filter rows into per-event
 * predicate expressions, and returns the checked events and actions. The button and navigation
 * helpers do nothing while a monitor is active. ShouldStartTrace decides whether
 * ApplyPendingChanges may ask the wizard to start loading, and StartTrace cancels pending work in
 * every part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Devart;
using Devart.SytaTor;
using Devart.Shell;
using Devart.Shell.Wizards;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.SytaTor.Common.SqlServer;
using FileLogging;
using ProfilerTrace;
using TraceActions;
using TraceFilterEditor;
using TraceProfiler.Wizard;
using TraceTemplate;
using Devart.SytaTor.SqlServer.Trace;
using EventLog;
using ProfilerViews;

namespace ProfilerPresentation
{
	internal class TraceWizardController
	{
		/// <summary>
		/// Created on the first StartMonitor call and reused afterwards; while null,
		/// IsMonitorActive reports false.
		/// </summary>
		private TraceMonitor monitor;

		/// <summary>
		/// CommitTemplateChanges acts on this flag only when the connection is not busy, and
		/// ApplyPendingChanges clears it before checking anything else.
		/// </summary>
		private bool applyPending;

		private TraceProfilerWizard wizard;

		/// <summary>
		/// Set only by StartTrace; nothing in this class resets it.
		/// </summary>
		private bool tracingStarted;

		private ITextLocalizer itemFactory;

		/// <summary>
		/// ResetSelectionState sets this to null, so its non-null value marks a first pass that
		/// still uses the launch arguments.
		/// </summary>
		private TraceLaunchArgs model;

		private TraceSession traceSettings;

		private EventSelection eventSelection;

		private TraceActionsPresenter actionSelection;

		private FilterEditorModel filterSelection;

		private ColumnSelection columnSelection;

		/// <summary>
		/// The wizard, the model and the item factory are stored before the parts are created, and
		/// each part receives this controller.
		/// </summary>
		public TraceWizardController(TraceProfilerWizard wizard, TraceLaunchArgs model)
		{
			SetWizard(wizard);
			SetModel(model);
			SetItemFactory(new ITextLocalizer());
			SetTraceSettings(new TraceSession(this));
			SetEventSelection(new EventSelection(this));
			SetActionSelection(new TraceActionsPresenter(this));
			SetFilterSelection(new FilterEditorModel(this));
			SetColumnSelection(new ColumnSelection(this));
		}

		public bool IsMonitorActive()
		{
			return this.monitor != null && this.monitor.IsActive();
		}

		/// <summary>
		/// Returns false when there is no connection; GetDataConnection is called twice, and both
		/// calls read the same trace settings.
		/// </summary>
		public bool IsConnectionBusy()
		{
			return this.GetDataConnection() != null && this.GetDataConnection().ConnectionSupport.IsBusy;
		}

		internal bool IsApplyPending()
		{
			return this.applyPending;
		}

		internal void SetApplyPending(bool value)
		{
			this.applyPending = value;
		}

		public TraceProfilerWizard GetWizard()
		{
			return this.wizard;
		}

		private void SetWizard(TraceProfilerWizard value)
		{
			this.wizard = value;
		}

		public bool IsTracingStarted()
		{
			return this.tracingStarted;
		}

		private void SetTracingStarted(bool value)
		{
			this.tracingStarted = value;
		}

		public ITextLocalizer GetItemFactory()
		{
			return this.itemFactory;
		}

		private void SetItemFactory(ITextLocalizer value)
		{
			this.itemFactory = value;
		}

		/// <summary>
		/// Delegates to the trace settings; the callers here treat null as having no connection.
		/// </summary>
		public IDataConnection GetDataConnection()
		{
			return this.GetTraceSettings().GetConnection();
		}

		/// <summary>
		/// True only when the template flag is on and a template is actually selected.
		/// </summary>
		public bool IsTemplateInUse()
		{
			return this.GetTraceSettings().UseTemplate && this.GetTraceSettings().GetSelectedTemplate() != null;
		}

		/// <summary>
		/// Requires both the flag and a non-empty file name; CreateFileSettings relies on this to
		/// pass a null file name otherwise.
		/// </summary>
		public bool IsTraceFileEnabled()
		{
			return this.GetTraceSettings().UseTraceFile && !string.IsNullOrEmpty(this.GetTraceSettings().TraceFileName);
		}

		public TraceLaunchArgs GetModel()
		{
			return this.model;
		}

		private void SetModel(TraceLaunchArgs value)
		{
			this.model = value;
		}

		public TraceSession GetTraceSettings()
		{
			return this.traceSettings;
		}

		private void SetTraceSettings(TraceSession value)
		{
			this.traceSettings = value;
		}

		public EventSelection GetEventSelection()
		{
			return this.eventSelection;
		}

		private void SetEventSelection(EventSelection value)
		{
			this.eventSelection = value;
		}

		public TraceActionsPresenter GetActionSelection()
		{
			return this.actionSelection;
		}

		private void SetActionSelection(TraceActionsPresenter value)
		{
			this.actionSelection = value;
		}

		public FilterEditorModel GetFilterSelection()
		{
			return this.filterSelection;
		}

		private void SetFilterSelection(FilterEditorModel value)
		{
			this.filterSelection = value;
		}

		public ColumnSelection GetColumnSelection()
		{
			return this.columnSelection;
		}

		private void SetColumnSelection(ColumnSelection value)
		{
			this.columnSelection = value;
		}

		/// <summary>
		/// Returns null when the current page is not a WizardPage, has no child controls, or its
		/// first control is not a FilterView.
		/// </summary>
		public FilterView GetCurrentPageView()
		{
			WizardPage wizardPage = this.GetWizard().CurrentPage as WizardPage;
			if (wizardPage != null && wizardPage.Controls.Count != 0)
			{
				return wizardPage.Controls[0] as FilterView;
			}
			return null;
		}

		public void ResetSelections()
		{
			this.GetEventSelection().UncheckAll();
			this.GetActionSelection().UncheckAll();
			this.GetFilterSelection().GetFilterRows().Clear();
			this.GetColumnSelection().UncheckAll();
		}

		/// <summary>
		/// Clears all selections first, then checks the template's events. If the event list is
		/// already loaded, matching items are checked; otherwise new checked items are built from
		/// the template. An event or action that cannot be found throws, except in Azure templates,
		/// where it is not checked and no error is raised.
		/// </summary>
		public void LoadFromTemplate(ProfilerTemplate template)
		{
			Guard.ArgumentNotNull(template, "tempalte");
			this.ResetSelections();
			IList<EventItem> events = this.GetEventSelection().Events;
			bool eventsLoaded = this.GetEventSelection().IsLoaded();
			foreach (XmlEvent xmlEvent in template.Session.Events)
			{
				EventItem eventItem = null;
				if (eventsLoaded)
				{
					eventItem = this.GetEventSelection().FindEventItem(xmlEvent);
					if (eventItem == null)
					{
						if (template.ServerVersion != ServerVersion.Azure)
						{
							throw new InvalidOperationException(string.Format("The event [{0}].{1}.{2} not found.", xmlEvent.Package.ModuleId, xmlEvent.Package.Name, xmlEvent.Name));
						}
					}
					else
					{
						eventItem.Checked = true;
					}
				}
				else
				{
					eventItem = new EventItem(new EventDefinition(xmlEvent), this.GetItemFactory());
					eventItem.Checked = true;
					events.Add(eventItem);
				}
				// Each event's predicates become filter rows tied to that event item.
				if (xmlEvent.Predicates != null && xmlEvent.Predicates.Count > 0)
				{
					this.GetFilterSelection().AddPredicateRows(xmlEvent.Predicates, eventItem);
				}
			}
			// Runs validation on each row only after all rows exist; the caption and text outputs
			// are ignored here.
			foreach (EventFilter eventFilter in this.GetFilterSelection().GetFilterRows())
			{
				string errorCaption;
				string errorText;
				this.GetFilterSelection().TryValidateFilter(eventFilter, out errorCaption, out errorText);
			}
			IList<TraceActionItem> actions = this.GetActionSelection().Actions;
			// CanRefreshActions serves as the test for whether the action list is already
			// populated.
			bool actionsLoaded = this.GetActionSelection().CanRefreshActions();
			foreach (XmlAction xmlAction in template.Session.Actions)
			{
				if (actionsLoaded)
				{
					TraceActionItem actionItem = this.GetActionSelection().FindActionItem(xmlAction);
					if (actionItem == null)
					{
						if (template.ServerVersion != ServerVersion.Azure)
						{
							throw new InvalidOperationException(string.Format("The action [{0}].{1}.{2} not found.", xmlAction.ModuleId, xmlAction.PackageName, xmlAction.Name));
						}
					}
					else
					{
						actionItem.Checked = true;
					}
				}
				else
				{
					TraceActionItem actionItem = new TraceActionItem(new ActionDescriptor(xmlAction), this.GetItemFactory());
					actionItem.Checked = true;
					actions.Add(actionItem);
				}
			}
			// Columns are loaded last, after events, filters and actions.
			this.GetColumnSelection().LoadColumns(template.Columns);
		}

		/// <summary>
		/// LoadSession throws if events or actions are already present, so this works only on
		/// selections that are still empty. The trace file name is overwritten only when non-empty,
		/// the stop time only when stopping is enabled, and the size and rollover values only when
		/// SessionSettings exists.
		/// </summary>
		public void LoadFromModel(TraceLaunchArgs model)
		{
			Guard.ArgumentNotNull(model, "model");
			Guard.ArgumentNotNull(model.GetSession(), "model.Session");
			this.LoadSession(model.GetSession());
			this.GetTraceSettings().UseTraceFile = model.GetUseTraceFile();
			if (!string.IsNullOrEmpty(model.GetTraceFileName()))
			{
				this.GetTraceSettings().TraceFileName = model.GetTraceFileName();
			}
			this.GetTraceSettings().StopTraceEnabled = model.StopTraceEnabled;
			if (model.StopTraceEnabled)
			{
				this.GetTraceSettings().StopTraceAt = model.StopTraceAt;
			}
			if (model.SessionSettings != null)
			{
				this.GetTraceSettings().MaxFileSize = model.SessionSettings.MaxFileSize;
				this.GetTraceSettings().RolloverFileEnabled = model.SessionSettings.RolloverFileEnabled;
				this.GetTraceSettings().MaxRolloverFiles = model.SessionSettings.MaxRolloverFiles;
			}
			// The event list shows only checked events when the session brings at least one event.
			this.GetEventSelection().ShowOnlyCheckedEvents = (model.GetSession().Events.Count() > 0);
			// Columns are appended to the existing list, and the Type in each pair is not used.
			foreach (KeyValuePair<string, Type> keyValuePair in model.GetColumns())
			{
				this.GetColumnSelection().GetColumns().Add(new ColumnInfo(keyValuePair.Key, this.GetItemFactory()));
			}
		}

		/// <summary>
		/// Size and rollover values are copied even when no trace file is enabled; only FileName
		/// becomes null.
		/// </summary>
		public FileTargetOptions CreateFileSettings()
		{
			return new FileTargetOptions
			{
				FileName = this.IsTraceFileEnabled() ? this.GetTraceSettings().TraceFileName : null,
				MaxFileSize = this.GetTraceSettings().MaxFileSize,
				RolloverFileEnabled = this.GetTraceSettings().RolloverFileEnabled,
				MaxRolloverFiles = this.GetTraceSettings().MaxRolloverFiles
			};
		}

		/// <summary>
		/// Clears the filters of checked events, then groups filter rows by event. With no AnyEvent
		/// group, each group's rows go to its own event. With only the AnyEvent group, every
		/// checked event gets the common rows. With both, each specific event gets its own rows
		/// plus the common rows, and checked events without rows get the common rows alone.
		/// Example: rows AnyEvent:A and E1:B with E1 and E2 checked give E1 both rows and E2 only
		/// A.
		/// </summary>
		public TraceLoadResult BuildModel()
		{
			EventItem[] checkedEvents = this.GetEventSelection().Events.Where(e => e.Checked).ToArray();
			foreach (EventItem eventItem in checkedEvents)
			{
				((EventDefinition)eventItem).SetFilter(null);
			}
			IGrouping<EventItem, EventFilter>[] groups = this.GetFilterSelection().GetFilterRows().GroupBy(f => f.Event).ToArray();
			if (groups.Length != 0)
			{
				IGrouping<EventItem, EventFilter> commonGroup = groups.FirstOrDefault(g => EventItem.AnyEvent == g.Key);
				if (commonGroup == null)
				{
					// Groups keyed to events that are not checked still get their filter set here.
					foreach (IGrouping<EventItem, EventFilter> group in groups)
					{
						PredicateExpression filterGroup = new PredicateExpression();
						AddFilters(filterGroup, group);
						((EventDefinition)group.Key).SetFilter(filterGroup);
					}
				}
				else if (groups.Length == 1)
				{
					foreach (EventDefinition eventDefinition in checkedEvents.Select(e => (EventDefinition)e))
					{
						PredicateExpression filterGroup = new PredicateExpression();
						AddFilters(filterGroup, commonGroup);
						eventDefinition.SetFilter(filterGroup);
					}
				}
				else
				{
					// commonGroup is non-null in this branch. If its first row carries an
					// operator, the event's own rows come first and that operator joins them to
					// the common rows; otherwise the common rows come first.
					bool hasOperator = commonGroup != null && commonGroup.Count() > 0 && FilterOperator.IsSet(commonGroup.First().Operator);
					foreach (IGrouping<EventItem, EventFilter> group in groups)
					{
						if (EventItem.AnyEvent != group.Key)
						{
							PredicateExpression filterGroup = new PredicateExpression();
							if (hasOperator)
							{
								AddFilters(filterGroup, group);
								AddFilters(filterGroup, commonGroup);
							}
							else
							{
								AddFilters(filterGroup, commonGroup);
								AddFilters(filterGroup, group);
							}
							((EventDefinition)group.Key).SetFilter(filterGroup);
						}
					}
					// The operator is saved so it can be put back on the editor row after the
					// shared-only events are built.
					FilterOperator commonOperator = commonGroup.First().Operator;
					if (hasOperator)
					{
						// Clears the operator on the shared first row after the groups are built,
						// so the events below get the common rows without a leading operator; the
						// row in the editor gets its operator back after them.
						commonGroup.First().Operator = null;
					}
					foreach (EventItem eventItem in checkedEvents)
					{
						// Events that have their own group already received a combined filter in
						// the loop above.
						if (groups.FirstOrDefault(g => g.Key == eventItem) == null)
						{
							PredicateExpression filterGroup = new PredicateExpression();
							AddFilters(filterGroup, commonGroup);
							((EventDefinition)eventItem).SetFilter(filterGroup);
						}
					}
					// Restores the saved operator, whether or not it was cleared.
					commonGroup.First().Operator = commonOperator;
				}
			}
			// Only checked events and actions go into the result.
			EventDefinition[] events = checkedEvents.Select(e => (EventDefinition)e).ToArray();
			IEnumerable<ActionDescriptor> actions = this.GetActionSelection().Actions.Where(a => a.Checked).Select(a => (ActionDescriptor)a);
			return new TraceLoadResult(events, actions);
		}

		/// <summary>
		/// For each row, an operator that is set is added before its predicate. A missing
		/// comparator throws. The source is converted to PredicateSource first, then to
		/// ColumnDefinition, and if neither applies an InvalidCastException is thrown.
		/// </summary>
		private static void AddFilters(PredicateExpression filterGroup, IGrouping<EventItem, EventFilter> filters)
		{
			foreach (EventFilter filter in filters)
			{
				if (FilterOperator.IsSet(filter.Operator))
				{
					filterGroup.AddOperator((PredicateOperatorName)filter.Operator);
				}
				if (filter.Comparator == null)
				{
					throw new InvalidOperationException("The filter must have a comparator.");
				}
				PredicateSource predicateSource = (PredicateSource)filter.Source;
				if (predicateSource == null)
				{
					ColumnDefinition columnDefinition = (ColumnDefinition)filter.Source;
					if (columnDefinition == null)
					{
						throw new InvalidCastException("The source of filter can only be XPredicateSource or XEventColumn.");
					}
					filterGroup.AddPredicate(columnDefinition, (Comparator)filter.Comparator, filter.Pattern);
				}
				else
				{
					filterGroup.AddPredicate(predicateSource, (Comparator)filter.Comparator, filter.Pattern);
				}
			}
		}

		/// <summary>
		/// Creates a fresh connection from the session's connection string with connection events
		/// suppressed, then fills the events and actions. It throws if either list already holds
		/// items.
		/// </summary>
		private void LoadSession(TraceLoadResult session)
		{
			this.GetTraceSettings().SetConnection(SytaTorUtils.CreateConnection(this.GetWizard().Provider, Guid.Empty, "ServerTraceWizard", null, session.GetConnection().ConnectionString, null, ConnectionCreationOptions.SuppressConnectionEvents, false));
			IList<EventItem> events = this.GetEventSelection().Events;
			if (events.Count != 0)
			{
				throw new InvalidOperationException();
			}
			foreach (EventDefinition eventDefinition in session.Events)
			{
				EventItem eventItem = new EventItem(eventDefinition, this.GetItemFactory());
				eventItem.Checked = true;
				events.Add(eventItem);
				// Rebuilds filter rows from a flat predicate list. An operator predicate sets the
				// operator on the pending row, and a compare predicate completes that row, adds it
				// and starts a new one for the same event. Example: C1, And, C2 gives rows (C1)
				// and (And C2).
				if (eventDefinition.GetPredicates() != null)
				{
					EventFilter eventFilter = new EventFilter();
					eventFilter.Event = eventItem;
					foreach (IPredicateDeclaration predicateDeclaration in eventDefinition.GetPredicates())
					{
						OperatorPredicate operatorPredicate = predicateDeclaration as OperatorPredicate;
						if (operatorPredicate == null)
						{
							ComparePredicate comparePredicate = predicateDeclaration as ComparePredicate;
							// The source is taken as a column when it is a ColumnDefinition, and
							// otherwise as a PredicateSource.
							ColumnDefinition columnDefinition = comparePredicate.Source as ColumnDefinition;
							if (columnDefinition == null)
							{
								PredicateSource predicateSource = comparePredicate.Source as PredicateSource;
								eventFilter.Source = new FilterSourceItem(predicateSource, this.GetItemFactory());
							}
							else
							{
								eventFilter.Source = new FilterSourceItem(columnDefinition, this.GetItemFactory());
							}
							eventFilter.Comparator = new ComparatorItem(comparePredicate.Comparator, this.GetItemFactory());
							eventFilter.Pattern = comparePredicate.Value.Value;
							this.GetFilterSelection().GetFilterRows().Add(eventFilter);
							eventFilter = new EventFilter();
							eventFilter.Event = eventItem;
						}
						else
						{
							eventFilter.Operator = new FilterOperator((PredicateOperatorName)operatorPredicate);
						}
					}
				}
			}
			// As in LoadFromTemplate, validation runs after all rows are built, and its messages
			// are discarded.
			foreach (EventFilter eventFilter in this.GetFilterSelection().GetFilterRows())
			{
				string errorCaption;
				string errorText;
				this.GetFilterSelection().TryValidateFilter(eventFilter, out errorCaption, out errorText);
			}
			IList<TraceActionItem> actions = this.GetActionSelection().Actions;
			if (actions.Count != 0)
			{
				throw new InvalidOperationException();
			}
			foreach (ActionDescriptor actionDescriptor in session.Actions)
			{
				TraceActionItem item = new TraceActionItem(actionDescriptor, this.GetItemFactory());
				item.Checked = true;
				actions.Add(item);
			}
		}

		/// <summary>
		/// The owner window is the view's parent form when the view is a ContainerControl, and null
		/// otherwise.
		/// </summary>
		internal void ShowPageError(FilterView view, Exception error)
		{
			ContainerControl containerControl = view as ContainerControl;
			ServiceManager.Messages.ShowError(containerControl != null ? containerControl.ParentForm : null, error);
		}

		/// <summary>
		/// Shown through the same ShowError call as exceptions, with the same choice of owner
		/// window.
		/// </summary>
		internal void ShowPageMessage(FilterView view, string message)
		{
			ContainerControl containerControl = view as ContainerControl;
			ServiceManager.Messages.ShowError(containerControl != null ? containerControl.ParentForm : null, message);
		}

		/// <summary>
		/// Affects only the Next button and is ignored while a monitor is active.
		/// </summary>
		internal void SetButtonsEnabled(bool enabled)
		{
			if (!this.IsMonitorActive())
			{
				this.GetWizard().SetButtonsState(WizardButtons.Next, enabled);
			}
		}

		/// <summary>
		/// Toggles the Back button and refreshes the pages, doing nothing while a monitor is
		/// active.
		/// </summary>
		internal void SetButtonsEnabledAndUpdate(bool enabled)
		{
			if (this.IsMonitorActive())
			{
				return;
			}
			this.GetWizard().SetButtonsState(WizardButtons.Back, enabled);
			this.GetWizard().UpdatePages();
		}

		/// <summary>
		/// Enables or disables the navigation panel together with the Finish button.
		/// </summary>
		internal void SetNavigationEnabled(bool enabled)
		{
			if (this.IsMonitorActive())
			{
				return;
			}
			this.GetWizard().NavigationPanelEnabled = enabled;
			this.GetWizard().SetButtonsState(WizardButtons.Finish, enabled);
		}

		/// <summary>
		/// Needs a connection that is not busy, no active monitor and valid filters. It also needs
		/// either selected events, or template use while the events are not yet loaded, so a
		/// template can start a trace before any event is chosen.
		/// </summary>
		internal bool ShouldStartTrace()
		{
			return this.GetDataConnection() != null && !this.IsConnectionBusy() && !this.IsMonitorActive() && (((this.GetTraceSettings().UseTemplate && !this.GetEventSelection().IsLoaded()) || this.GetEventSelection().HasSelectedEvents()) && this.GetFilterSelection().AreFiltersValid());
		}

		/// <summary>
		/// The monitor is built from the trace settings view only once; later calls restart the
		/// same instance.
		/// </summary>
		internal void StartMonitor()
		{
			if (this.monitor == null)
			{
				this.monitor = new TraceMonitor(this.GetTraceSettings().GetView(), this);
			}
			this.monitor.Start();
		}

		/// <summary>
		/// Applies the selected template first, so any pending apply that follows works from the
		/// template's result.
		/// </summary>
		internal void CommitTemplateChanges()
		{
			if (this.IsTemplateInUse())
			{
				this.GetTraceSettings().ApplySelectedTemplate();
			}
			if (!this.IsConnectionBusy() && this.IsApplyPending())
			{
				this.ApplyPendingChanges();
			}
		}

		/// <summary>
		/// The flag is cleared even when the trace does not start, so a refused apply is not
		/// retried by CommitTemplateChanges.
		/// </summary>
		internal void ApplyPendingChanges()
		{
			this.SetApplyPending(false);
			if (!this.ShouldStartTrace())
			{
				return;
			}
			this.GetWizard().StartLoading();
		}

		/// <summary>
		/// Marks tracing as started, then cancels the pending operations of the settings and each
		/// selection part.
		/// </summary>
		internal void StartTrace()
		{
			this.SetTracingStarted(true);
			this.GetTraceSettings().CancelPendingOperations();
			this.GetEventSelection().CancelLoading();
			this.GetActionSelection().CancelLoading();
			this.GetFilterSelection().CancelLoading();
			this.GetColumnSelection().CancelLoading();
		}

		/// <summary>
		/// Always clears the events. Only on the first call with a model does it turn template use
		/// on and drop the model, so later calls only clear.
		/// </summary>
		internal void ResetSelectionState()
		{
			this.GetEventSelection().Events.Clear();
			if (this.GetModel() == null)
			{
				return;
			}
			this.GetTraceSettings().UseTemplate = true;
			this.SetModel(null);
		}

		/// <summary>
		/// Returns true while the settings or any selection part is busy or still loading.
		/// </summary>
		internal bool HasUnsavedChanges()
		{
			return this.GetTraceSettings().IsBusy() || this.GetEventSelection().IsLoading() || this.GetActionSelection().IsLoading() || this.GetFilterSelection().IsBusy() || this.GetColumnSelection().IsLoading();
		}
	}
}
