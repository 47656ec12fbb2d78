/*
 * Runs the load that the wizard needs before it can continue, first opening the data connection if
 * it is closed. Event loading always starts first. Actions, filters and columns follow, each only
 * if it has content, and each step starts only after the one before reports ready. The monitor
 * temporarily puts itself in place of each selection's view or ready target, so every completion
 * call lands in its own OnReady. Each OnReady call restores one page and either starts the next
 * load or finishes by re-enabling the wizard. The pending and requested flags are the shared state
 * that carries this sequence across calls.
 */
using System;
using System.Windows.Forms;
using Devart.SytaTor.SqlServer.Trace.Views;
using Devart.Shell;
using ProfilerPresentation;
namespace ProfilerViews
{
    internal class TraceMonitor : FilterView, IWaitable
    {
        private TraceWizardController wizardPresenter;
        private FilterView view;
        private FilterView eventsView;
        private FilterView actionsView;
        private FilterView filtersView;
        private FilterView columnsView;
        private bool eventsPending;
        private bool actionsPending;
        private bool filtersPending;
        private bool columnsPending;
        private bool actionsRequested;
        private bool filtersRequested;
        private bool columnsRequested;
        private bool isLoading;

        public TraceMonitor(FilterView view, TraceWizardController wizardPresenter)
        {
            Devart.Guard.ArgumentNotNull(view, "view");
            this.view = view;
            // The presenter is not checked here, unlike in the interface setter.
            this.wizardPresenter = wizardPresenter;
        }

        TraceWizardController FilterView.WizardPresenter
        {
            set
            {
                Devart.Guard.ArgumentNotNull(value, "value");
                this.wizardPresenter = value;
            }
        }

        public bool IsWaiting
        {
            get
            {
                return this.view.IsWaiting;
            }
        }

        /// <summary>
        /// True from the start of a connection open or load until the final OnReady step or an
        /// error clears it.
        /// </summary>
        public bool IsActive()
        {
            return this.isLoading;
        }

        private void SetLoading(bool value)
        {
            this.isLoading = value;
        }

        public void BeginWaiting()
        {
            this.view.BeginWaiting();
        }

        public void EndWaiting()
        {
            this.view.EndWaiting();
        }

        public async void Start()
        {
            // When the connection is closed, it is opened first. OnEnter runs only after the open
            // succeeds and the connection support check passes.
            if (!this.wizardPresenter.GetDataConnection().IsOpen)
            {
                this.wizardPresenter.SetNavigationEnabled(false);
                this.SetLoading(true);

                Exception error = null;
                try
                {
                    await this.wizardPresenter.GetDataConnection().ConnectionSupport.OpenAsync();
                }
                catch (Exception ex)
                {
                    // The exception is captured rather than rethrown, so OnConnectionOpened
                    // handles both outcomes.
                    error = ex;
                }

                this.OnConnectionOpened(error);
            }
            else
            {
                ((FilterView)this).OnEnter();
            }
        }

        /// <summary>
        /// Returns without ending the wait when IsTracingStarted() is true.
        /// </summary>
        private void OnConnectionOpened(Exception error)
        {
            // Once tracing has started, the result of the open is ignored and the loading flag and
            // navigation state are left as they are.
            if (this.wizardPresenter.IsTracingStarted())
            {
                return;
            }

            this.view.EndWaiting();
            // The wrapped view must be a ContainerControl. BeginInvoke posts the follow-up to that
            // control's thread, and a disposed control is skipped because it can no longer take
            // invoked work.
            var control = (ContainerControl)this.view;
            if (control.IsDisposed)
            {
                return;
            }

            if (error == null)
            {
                control.BeginInvoke(new Action(() =>
                {
                    if (this.wizardPresenter.GetTraceSettings().CheckConnectionSupport())
                    {
                        ((FilterView)this).OnEnter();
                    }
                    else
                    {
                        this.SetLoading(false);
                        // On this branch error is null, so the page error is shown without an
                        // exception.
                        this.wizardPresenter.ShowPageError(this.wizardPresenter.GetCurrentPageView(), error);
                    }
                }));
            }
            else
            {
                control.BeginInvoke(new Action(() =>
                {
                    // On failure the pending apply is cancelled, and the current page stops
                    // waiting and gets navigation back before the error is shown.
                    this.wizardPresenter.SetApplyPending(false);
                    FilterView currentView = this.wizardPresenter.GetCurrentPageView();
                    currentView.EndWaiting();
                    this.wizardPresenter.SetNavigationEnabled(true);
                    this.SetLoading(false);
                    this.wizardPresenter.ShowPageError(currentView, error);
                }));
            }
        }

        void FilterView.OnEnter()
        {
            if (this.wizardPresenter.IsTemplateInUse())
            {
                this.LoadFromTemplate();
            }
            else
            {
                this.LoadFromSession();
            }
        }

        private void LoadFromSession()
        {
            // With no selected events nothing is loaded, and the else branch hands control back to
            // the current page right away.
            if (this.wizardPresenter.GetEventSelection().HasSelectedEvents())
            {
                this.BeginWaitFor(this.view);
                this.wizardPresenter.SetButtonsEnabledAndUpdate(false);
                this.SetLoading(true);
                this.eventsView = this.wizardPresenter.GetEventSelection().GetView();
                // The original events view is saved so OnReady can restore it after the selection
                // reports its load back to this monitor.
                this.wizardPresenter.GetEventSelection().SetView(this);
                if (this.wizardPresenter.GetActionSelection().HasCheckedActions())
                {
                    this.actionsRequested = true;
                    // Actions are routed through a ready target rather than a view, but they are
                    // swapped and restored the same way.
                    this.actionsView = this.wizardPresenter.GetActionSelection().GetReadyTarget();
                    this.wizardPresenter.GetActionSelection().SetReadyTarget(this);
                }

                if (this.wizardPresenter.GetFilterSelection().HasStoredFilters())
                {
                    this.filtersRequested = true;
                    this.filtersView = this.wizardPresenter.GetFilterSelection().GetView();
                    this.wizardPresenter.GetFilterSelection().SetView(this);
                }

                if (this.wizardPresenter.GetColumnSelection().HasSelectedColumns())
                {
                    this.columnsRequested = true;
                    this.columnsView = this.wizardPresenter.GetColumnSelection().GetView();
                    this.wizardPresenter.GetColumnSelection().SetView(this);
                }

                // The flag is set before StartLoading, so a ready call that arrives from the load
                // finds it set.
                this.eventsPending = true;
                this.BeginWaitFor(this.eventsView);
                this.wizardPresenter.GetEventSelection().StartLoading();
            }
            else
            {
                var currentView = this.wizardPresenter.GetCurrentPageView();
                if (currentView != null)
                {
                    // Only the wrapped view is told it is ready. Any other current page stops
                    // waiting and is re-entered so it can refresh itself.
                    if (currentView == this.view)
                    {
                        this.view.OnReady();
                    }
                    else
                    {
                        currentView.EndWaiting();
                        currentView.OnEnter();
                    }
                }

                this.SetLoading(false);
                this.wizardPresenter.CommitTemplateChanges();
            }
        }

        private void LoadFromTemplate()
        {
            // Same sequence as LoadFromSession, except that each part is tested by the count of
            // its template lists instead of its selection state.
            if (this.wizardPresenter.GetEventSelection().Events.Count > 0)
            {
                this.BeginWaitFor(this.view);
                this.wizardPresenter.SetButtonsEnabledAndUpdate(false);
                this.SetLoading(true);
                this.eventsView = this.wizardPresenter.GetEventSelection().GetView();
                this.wizardPresenter.GetEventSelection().SetView(this);
                if (this.wizardPresenter.GetActionSelection().Actions.Count > 0)
                {
                    this.actionsRequested = true;
                    this.actionsView = this.wizardPresenter.GetActionSelection().GetReadyTarget();
                    this.wizardPresenter.GetActionSelection().SetReadyTarget(this);
                }

                if (this.wizardPresenter.GetFilterSelection().GetFilterRows().Count > 0)
                {
                    this.filtersRequested = true;
                    this.filtersView = this.wizardPresenter.GetFilterSelection().GetView();
                    this.wizardPresenter.GetFilterSelection().SetView(this);
                }

                // Columns load if either column list from GetColumnSelection() is non-empty.
                if (this.wizardPresenter.GetColumnSelection().GetColumnItems().Count > 0 || this.wizardPresenter.GetColumnSelection().GetColumns().Count > 0)
                {
                    this.columnsRequested = true;
                    this.columnsView = this.wizardPresenter.GetColumnSelection().GetView();
                    this.wizardPresenter.GetColumnSelection().SetView(this);
                }

                this.eventsPending = true;
                this.BeginWaitFor(this.eventsView);
                this.wizardPresenter.GetEventSelection().StartLoading();
            }
            else
            {
                var currentView = this.wizardPresenter.GetCurrentPageView();
                if (currentView != null)
                {
                    if (currentView == this.view)
                    {
                        this.view.OnReady();
                    }
                    else
                    {
                        currentView.EndWaiting();
                        currentView.OnEnter();
                    }
                }

                this.SetLoading(false);
                this.wizardPresenter.CommitTemplateChanges();
            }
        }

        void FilterView.OnLeave()
        {
        }

        void FilterView.OnReady()
        {
            // After tracing has started, ready calls are ignored and any remaining steps are left
            // undone.
            if (this.wizardPresenter.IsTracingStarted())
            {
                return;
            }

            // Each block either restores a finished part or, through else if, starts the next
            // requested load and returns to wait for the next OnReady. For example, with actions
            // and columns requested but no filters: the first call restores events and starts
            // actions; the second restores actions, skips filters and starts columns; the third
            // restores columns and finishes.
            if (this.eventsPending)
            {
                this.eventsPending = false;
                if (this.eventsView == null)
                {
                    // When no view was saved, the page is looked up by name; if that also gives
                    // null, only the selection's view is reset.
                    this.eventsView = this.wizardPresenter.GetWizard().GetPageView("Events");
                }

                this.wizardPresenter.GetEventSelection().SetView(this.eventsView);
                // Checked events are synced after the original view is back, so the sync reaches
                // the page rather than this monitor.
                this.wizardPresenter.GetEventSelection().SyncCheckedEvents();
                if (this.eventsView != null)
                {
                    this.eventsView.EndWaiting();
                    this.eventsView.OnReady();
                }
            }

            if (this.actionsPending)
            {
                this.actionsPending = false;
                if (this.actionsView == null)
                {
                    this.actionsView = this.wizardPresenter.GetWizard().GetPageView("Actions");
                }

                this.wizardPresenter.GetActionSelection().SetReadyTarget(this.actionsView);
                if (this.actionsView != null)
                {
                    this.actionsView.EndWaiting();
                    this.actionsView.OnReady();
                }
            }
            else if (this.actionsRequested)
            {
                this.actionsRequested = false;
                this.actionsPending = true;
                // The requested flag is cleared and the pending flag is set before loading starts,
                // so the next OnReady takes the restore branch and does not start the load again.
                this.BeginWaitFor(this.actionsView);
                this.wizardPresenter.GetActionSelection().LoadActions();
                return;
            }

            if (this.filtersPending)
            {
                this.filtersPending = false;
                if (this.filtersView == null)
                {
                    this.filtersView = this.wizardPresenter.GetWizard().GetPageView("Filters");
                }

                this.wizardPresenter.GetFilterSelection().SetView(this.filtersView);
                if (this.filtersView != null)
                {
                    this.filtersView.EndWaiting();
                    this.filtersView.OnReady();
                }
            }
            else if (this.filtersRequested)
            {
                this.filtersRequested = false;
                this.filtersPending = true;
                this.BeginWaitFor(this.filtersView);
                this.wizardPresenter.GetFilterSelection().StartLoading();
                return;
            }

            if (this.columnsPending)
            {
                this.columnsPending = false;
                if (this.columnsView == null)
                {
                    this.columnsView = this.wizardPresenter.GetWizard().GetPageView("Columns");
                }

                this.wizardPresenter.GetColumnSelection().SetView(this.columnsView);
                if (this.columnsView != null)
                {
                    this.columnsView.EndWaiting();
                    this.columnsView.OnReady();
                    ((ColumnsView)this.columnsView).RefreshColumns();
                }
            }
            else if (this.columnsRequested)
            {
                this.columnsRequested = false;
                this.columnsPending = true;
                this.BeginWaitFor(this.columnsView);
                this.wizardPresenter.GetColumnSelection().StartLoading();
                return;
            }

            // Reaching this point means every requested part has been loaded and restored.
            // Clearing the saved views and flags lets the next OnEnter start from a clean state.
            this.eventsView = null;
            this.actionsView = null;
            this.filtersView = null;
            this.columnsView = null;
            this.actionsRequested = false;
            this.filtersRequested = false;
            this.columnsRequested = false;
            this.view.EndWaiting();
            // The wrapped view gets its ready call only when it is the page on screen.
            if (this.wizardPresenter.GetCurrentPageView() == this.view)
            {
                this.view.OnReady();
            }

            this.SetLoading(false);
            this.wizardPresenter.SetButtonsEnabledAndUpdate(true);
            this.wizardPresenter.CommitTemplateChanges();
        }

        /// <summary>
        /// A target can be null when a selection had no view or ready target to save, so the wait
        /// is skipped for it.
        /// </summary>
        private void BeginWaitFor(FilterView target)
        {
            if (target != null)
            {
                target.BeginWaiting();
            }
        }
    }
}
