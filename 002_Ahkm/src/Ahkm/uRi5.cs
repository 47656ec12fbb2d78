using System;
using System.Windows.Forms;
using Devart.SytaTor.SqlServer.Trace.Views;
using Devart.Shell;
namespace Ahkm
{
    /// <summary>
    /// Opens the connection, then loads the events, actions, filters and columns pages one at a
    /// time. It passes itself as the callback, and each finished load calls OnReady again.
    /// </summary>
    internal class uRi5 : YhNa, IWaitable
    {
        private kRil wizardPresenter;
        private YhNa view;
        private YhNa eventsView;
        private YhNa actionsView;
        private YhNa filtersView;
        private YhNa columnsView;
        private bool eventsPending;
        private bool actionsPending;
        private bool filtersPending;
        private bool columnsPending;
        private bool actionsRequested;
        private bool filtersRequested;
        private bool columnsRequested;
        private bool isLoading;

        public uRi5(YhNa view, kRil wizardPresenter)
        {
            Devart.Guard.ArgumentNotNull<YhNa>(view, "view");
            this.view = view;
            this.wizardPresenter = wizardPresenter;
        }

        kRil YhNa.WizardPresenter
        {
            set
            {
                Devart.Guard.ArgumentNotNull<kRil>(value, "value");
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

        public bool FRib()
        {
            return this.isLoading;
        }

        private void SetLoading(bool value)
        {
            this.isLoading = value;
        }

        public void BeginWait()
        {
            this.view.BeginWait();
        }

        public void EndWait()
        {
            this.view.EndWait();
        }

        /// <summary>
        /// Because this is async void, an exception from OpenAsync is caught and passed on as a
        /// value. If it escaped, no caller could observe it.
        /// </summary>
        public async void gRic()
        {
            if (!this.wizardPresenter.kRD3().IsOpen)
            {
                // Cleared before the await and set back to true only on failure. On success the
                // following load steps decide when to re-enable it.
                this.wizardPresenter.URiK(false);
                this.SetLoading(true);

                Exception error = null;
                try
                {
                    await this.wizardPresenter.kRD3().OpenAsync();
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                this.OnConnectionOpened(error);
            }
            else
            {
                ((YhNa)this).OnEnter();
            }
        }

        /// <summary>
        /// Returns without ending the wait when bRDU() is true.
        /// </summary>
        private void OnConnectionOpened(Exception error)
        {
            if (this.wizardPresenter.bRDU())
            {
                return;
            }

            this.view.EndWait();
            // The view may be closed while the open is pending. BeginInvoke on a disposed control
            // would throw, so this checks first.
            var control = (ContainerControl)this.view;
            if (control.IsDisposed)
            {
                return;
            }

            if (error == null)
            {
                // Queued to the control's thread because the loading steps touch views.
                control.BeginInvoke(new Action(() =>
                {
                    if (this.wizardPresenter.SRDF().eRUi())
                    {
                        ((YhNa)this).OnEnter();
                    }
                    else
                    {
                        this.SetLoading(false);
                        // The error is always null here, since this branch runs only on success.
                        this.wizardPresenter.BRi4(this.wizardPresenter.LRiZ(), error);
                    }
                }));
            }
            else
            {
                control.BeginInvoke(new Action(() =>
                {
                    this.wizardPresenter.ERDh(false);
                    YhNa currentView = this.wizardPresenter.LRiZ();
                    // Ends the wait on the page now shown, which may not be this view, so it does
                    // not stay stuck busy.
                    currentView.EndWait();
                    this.wizardPresenter.URiK(true);
                    this.SetLoading(false);
                    this.wizardPresenter.BRi4(currentView, error);
                }));
            }
        }

        /// <summary>
        /// Picks the template or the session as the source. Both paths follow the same
        /// request/pending order.
        /// </summary>
        void YhNa.OnEnter()
        {
            if (this.wizardPresenter.PRD5())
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
            // With no events nothing is loaded, and the wizard just readies the current page.
            if (this.wizardPresenter.cRDq().ARdv())
            {
                this.BeginWaitFor(this.view);
                this.wizardPresenter.IRiO(false);
                this.SetLoading(true);
                this.eventsView = this.wizardPresenter.cRDq().SRdI();
                // Each loader is given this object first, so its completion comes back to OnReady.
                // The real view is handed over only once that step runs there.
                this.wizardPresenter.cRDq().qRds(this);
                if (this.wizardPresenter.pRDn().KRRy())
                {
                    this.actionsRequested = true;
                    this.actionsView = this.wizardPresenter.pRDn().nRRP();
                    this.wizardPresenter.pRDn().pRRU(this);
                }

                if (this.wizardPresenter.BRDG().eRx9())
                {
                    this.filtersRequested = true;
                    this.filtersView = this.wizardPresenter.BRDG().VRxz();
                    this.wizardPresenter.BRDG().XRPg(this);
                }

                if (this.wizardPresenter.uRDJ().fRdW())
                {
                    this.columnsRequested = true;
                    this.columnsView = this.wizardPresenter.uRDJ().WRd7();
                    this.wizardPresenter.uRDJ().eRdQ(this);
                }

                // Events start right away. Actions, filters and columns are only marked as
                // requested and are started one by one from OnReady.
                this.eventsPending = true;
                this.BeginWaitFor(this.eventsView);
                this.wizardPresenter.cRDq().yRdV();
            }
            else
            {
                var currentView = this.wizardPresenter.LRiZ();
                if (currentView != null)
                {
                    if (currentView == this.view)
                    {
                        this.view.OnReady();
                    }
                    else
                    {
                        currentView.EndWait();
                        currentView.OnEnter();
                    }
                }

                this.SetLoading(false);
                this.wizardPresenter.SRik();
            }
        }

        private void LoadFromTemplate()
        {
            // Same flow as LoadFromSession, but a page is requested only when the template holds
            // entries for it.
            if (this.wizardPresenter.cRDq().Events.Count > 0)
            {
                this.BeginWaitFor(this.view);
                this.wizardPresenter.IRiO(false);
                this.SetLoading(true);
                this.eventsView = this.wizardPresenter.cRDq().SRdI();
                this.wizardPresenter.cRDq().qRds(this);
                if (this.wizardPresenter.pRDn().Actions.Count > 0)
                {
                    this.actionsRequested = true;
                    this.actionsView = this.wizardPresenter.pRDn().nRRP();
                    this.wizardPresenter.pRDn().pRRU(this);
                }

                if (this.wizardPresenter.BRDG().yRPW().Count > 0)
                {
                    this.filtersRequested = true;
                    this.filtersView = this.wizardPresenter.BRDG().VRxz();
                    this.wizardPresenter.BRDG().XRPg(this);
                }

                // Columns load if either column list from uRDJ() is non-empty.
                if (this.wizardPresenter.uRDJ().CRdu().Count > 0 || this.wizardPresenter.uRDJ().CRdw().Count > 0)
                {
                    this.columnsRequested = true;
                    this.columnsView = this.wizardPresenter.uRDJ().WRd7();
                    this.wizardPresenter.uRDJ().eRdQ(this);
                }

                this.eventsPending = true;
                this.BeginWaitFor(this.eventsView);
                this.wizardPresenter.cRDq().yRdV();
            }
            else
            {
                var currentView = this.wizardPresenter.LRiZ();
                if (currentView != null)
                {
                    if (currentView == this.view)
                    {
                        this.view.OnReady();
                    }
                    else
                    {
                        currentView.EndWait();
                        currentView.OnEnter();
                    }
                }

                this.SetLoading(false);
                this.wizardPresenter.SRik();
            }
        }

        void YhNa.OnLeave()
        {
        }

        /// <summary>
        /// Runs once per finished load. A page is first requested, then pending, then done. Each
        /// branch that starts a load returns, and the next call continues from there. The order is
        /// events, actions, filters, columns.
        /// </summary>
        void YhNa.OnReady()
        {
            if (this.wizardPresenter.bRDU())
            {
                return;
            }

            if (this.eventsPending)
            {
                this.eventsPending = false;
                if (this.eventsView == null)
                {
                    // Falls back to looking the page up by name when no view was captured, and
                    // does the same for the pages below.
                    this.eventsView = this.wizardPresenter.SRDd().VREH("Events");
                }

                // Hands the loader its real view in place of this callback holder.
                this.wizardPresenter.cRDq().qRds(this.eventsView);
                this.wizardPresenter.cRDq().URdH();
                if (this.eventsView != null)
                {
                    this.eventsView.EndWait();
                    this.eventsView.OnReady();
                }
            }

            if (this.actionsPending)
            {
                this.actionsPending = false;
                if (this.actionsView == null)
                {
                    this.actionsView = this.wizardPresenter.SRDd().VREH("Actions");
                }

                this.wizardPresenter.pRDn().pRRU(this.actionsView);
                if (this.actionsView != null)
                {
                    this.actionsView.EndWait();
                    this.actionsView.OnReady();
                }
            }
            else if (this.actionsRequested)
            {
                this.actionsRequested = false;
                this.actionsPending = true;
                this.BeginWaitFor(this.actionsView);
                this.wizardPresenter.pRDn().WRRg();
                return;
            }

            if (this.filtersPending)
            {
                this.filtersPending = false;
                if (this.filtersView == null)
                {
                    this.filtersView = this.wizardPresenter.SRDd().VREH("Filters");
                }

                this.wizardPresenter.BRDG().XRPg(this.filtersView);
                if (this.filtersView != null)
                {
                    this.filtersView.EndWait();
                    this.filtersView.OnReady();
                }
            }
            else if (this.filtersRequested)
            {
                this.filtersRequested = false;
                this.filtersPending = true;
                this.BeginWaitFor(this.filtersView);
                this.wizardPresenter.BRDG().ARxT();
                return;
            }

            if (this.columnsPending)
            {
                this.columnsPending = false;
                if (this.columnsView == null)
                {
                    this.columnsView = this.wizardPresenter.SRDd().VREH("Columns");
                }

                this.wizardPresenter.uRDJ().eRdQ(this.columnsView);
                if (this.columnsView != null)
                {
                    this.columnsView.EndWait();
                    this.columnsView.OnReady();
                    ((ColumnsView)this.columnsView).aR0Q();
                }
            }
            else if (this.columnsRequested)
            {
                this.columnsRequested = false;
                this.columnsPending = true;
                this.BeginWaitFor(this.columnsView);
                this.wizardPresenter.uRDJ().gRd0();
                return;
            }

            // All stages are done. The saved views and flags are cleared so the next load starts
            // fresh.
            this.eventsView = null;
            this.actionsView = null;
            this.filtersView = null;
            this.columnsView = null;
            this.actionsRequested = false;
            this.filtersRequested = false;
            this.columnsRequested = false;
            this.view.EndWait();
            // Readies this view only when it is still the page shown, since the user may have
            // moved on meanwhile.
            if (this.wizardPresenter.LRiZ() == this.view)
            {
                this.view.OnReady();
            }

            this.SetLoading(false);
            this.wizardPresenter.IRiO(true);
            this.wizardPresenter.SRik();
        }

        /// <summary>
        /// Pages that could not be resolved can be null, so null is skipped here.
        /// </summary>
        private void BeginWaitFor(YhNa target)
        {
            if (target != null)
            {
                target.BeginWait();
            }
        }
    }
}
