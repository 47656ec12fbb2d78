using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using static Devart.Shell.ServiceManager;
using Devart.Shell.Wizards;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Views;
using Devart.SytaTor.Resources;
using Devart.SytaTor.SqlServer;
using Devart.SytaTor.Wizards;
using ProfilerPresentation;
using TraceProfiler.WizardPages;
using Devart.SytaTor.SqlServer.Trace;

namespace TraceProfiler.Wizard
{
    internal class TraceProfilerWizard : SytaTorWizard
    {
        #region Fields

        private bool needToValidateFile = false;
        private string prevFileName;
        private TraceWizardController data;
        private TraceLoadResult loadResult;
        private TraceDocument traceDocument;

        private BackgroundWorker bgWorker;

        #endregion

        #region Constructor

        /// <summary>
        /// The connection is handed to the trace settings before any page is built, since page
        /// hosts read Data in their constructors and AllowNavigation stays false while no
        /// connection is set.
        /// </summary>
        public TraceProfilerWizard(IIocContainer container, IDataConnection connection, TraceLaunchArgs profilerData)
            : base(container)
        {
            Caption = SqlTraceSR.ProfilerWizardCaption;
            Provider = Constants.SqlProviderId;
            ValidateLicense();
            actionText = WizardSR.WizardExecuteBtnText;
            HeaderImageId = 10300;
            Data = new TraceWizardController(this, profilerData);
            Data.GetTraceSettings().SetConnection(connection);
            if (profilerData != null && profilerData.GetUseTraceFile())
            {
                // The file name from complete launch data seeds prevFileName, so the General page
                // check reloads trace events only when the user changes the file.
                prevFileName = profilerData.GetTraceFileName();
            }
            if (WinUtils.SystemHasLargeFonts)
            {
                MinimalSizeCorrection = new Point(180, 60);
            }

            // Cancellation is supported so Abort can stop a load in progress; the completion
            // handler then returns early on a cancelled run.
            bgWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets an object that describes data used for profiling.
        /// </summary>
        public TraceWizardController Data
        {
            get { return data; }
            private set { data = value; }
        }

        /// <summary>
        /// Gets a value that indicates whether wizards page navigation is supported.
        /// </summary>
        public override bool IsNavigationSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overrides the <see cref="WizardBase.AllowNavigation"/> property. Gets a value indicating whether 
        /// you can move between panels of this wizard.
        /// </summary>
        /// <returns>Returns true if you can navigate to other wizard panels; otherwise returns falses.</returns>
        protected override bool AllowNavigation
        {
            get
            {
                return Data.GetDataConnection() != null;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether wizard is displayed in resizable container.
        /// </summary>
        public override bool Sizable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether wizard operations are asynchronous.
        /// Wizards that return false will have WizardBase.CanExecuteNow called every time the UI is refreshed.
        /// </summary>
        protected override bool IsAsynchronous
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the result of loading the trace data.
        /// </summary>
        public TraceLoadResult GetLoadResult()
        {
            return loadResult;
        }

        private void SetLoadResult(TraceLoadResult value)
        {
            loadResult = value;
        }

        /// <summary>
        /// Gets the document that represents the trace session.
        /// </summary>
        public TraceDocument GetTraceDocument()
        {
            return traceDocument;
        }

        /// <summary>
        /// Sets the document that represents the trace session.
        /// </summary>
        public void SetTraceDocument(TraceDocument value)
        {
            traceDocument = value;
        }

        /// <summary>
        /// Navigation is disabled and the current page shows a wait state until
        /// bgWorker_RunWorkerCompleted restores both.
        /// </summary>
        internal void StartLoading()
        {
            Data.SetNavigationEnabled(false);
            Data.GetCurrentPageView().BeginWaiting();
            bgWorker.RunWorkerAsync(Data);
        }


        /// <summary>
        /// Gets a view defined in a page with the specified identifier. The value of this parameter 
        /// must be the same as in call to the Page.Load method from constructor.
        /// </summary>
        /// <param name="pageId">Unique identifier of the page.</param>
        /// <returns>The page view object or null if the page view is not defined for the page.</returns>
        internal FilterView GetPageView(string pageId)
        {
            WizardPage page = GetPage(pageId);

            // A page whose view has not been created has no child controls yet, so this returns
            // null instead of indexing an empty collection.
            if (page == null || page.Controls.Count == 0)
            {
                return null;
            }

            return page.Controls[0] as FilterView;
        }

        /// <summary>
        /// Determines whether the view of the page with the specified identifier has been created.
        /// </summary>
        /// <param name="pageId">Unique identifier of the page. The value of this parameter 
        /// must be the same as in call to the Page.Load method from constructor.</param>
        /// <returns>True if the view of the page has been created; otherwise, false.</returns>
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
        /// Aborts wizard operations.
        /// </summary>
        /// <param name="force">Indicates whether wizard should be closed if process can't be stopped.</param>
        protected override void Abort(bool force)
        {
            // Confirmation is asked only when a load is running, there are unsaved changes, or the
            // General page was validated but no document exists yet. Declining leaves the wizard
            // open.
            if ((HasPendingWork() || (GetTraceDocument() == null && needToValidateFile)) &&
                !Messages.AskQuestion(Window, DbStringsRes.AbortWizard))
                return;

            if (bgWorker.IsBusy)
                bgWorker.CancelAsync();

            // StartTrace runs on every confirmed abort, after the load has been asked to cancel.
            Data.StartTrace();

            base.Abort(force);
        }

        /// <summary>
        /// Overrides the <see cref="WizardBase.CanExecuteNow"/> method. Determines whether 
        /// users can start the execution at the current wizard state.
        /// </summary>
        /// <returns>True if users can start the execution at the current wizard state; otherwise, false.</returns>
        protected override bool CanExecuteNow()
        {
            // On the General page, execution needs either a built model or a template.
            if (string.Equals("General", CurrentPageId, StringComparison.Ordinal) &&
                Data.GetModel() == null &&
                !Data.IsTemplateInUse())
                return false;

            return Data.ShouldStartTrace();
        }

        /// <summary>
        /// Checks if the values entered in the Wizard are correct.
        /// </summary>
        /// <returns>True if the values are correct; otherwise returns false.</returns>
        protected override bool IsWizardValid()
        {
            // While the connection is busy or the monitor is active, the apply is recorded as
            // pending and execution is refused.
            if (Data.IsConnectionBusy() || Data.IsMonitorActive())
            {
                Data.SetApplyPending(true);
                return false;
            }

            if (Data.ShouldStartTrace())
            {
                // The first valid check starts the background load and returns false. The
                // completion handler then calls DoExecute itself, so the load happens once and a
                // second check proceeds with the stored result.
                if (GetLoadResult() == null)
                {
                    StartLoading();
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Actions to be executed on click the Next button before executing changes/actions.
        /// </summary>
        protected override bool PreExecute()
        {
            TraceWizardController wizardData = Data;

            if ((wizardData.IsConnectionBusy() || wizardData.IsMonitorActive()))
                return false;

            if (wizardData.GetEventSelection().HasSelectedEvents())
            {
                // The filter fields are converted and the columns collected before the filter
                // check, so the check sees the converted fields.
                wizardData.GetFilterSelection().RemoveStaleFilterRows();
                wizardData.GetColumnSelection().ExecutePreCollectColumns();
                if (Data.GetFilterSelection().AreFiltersValid())
                    return true;
                Messages.ShowError(Window, SqlTraceSR.CorrectXEventFilter);
                return false;
            }
            Messages.ShowError(Window, SqlTraceSR.SelectXEvent);
            return false;
        }
        /// <summary>
        /// Creates and opens the document with the code of the created session.
        /// </summary>
        protected override void DoExecuteInternal()
        {
            // The first run creates the document. Later runs reuse it and write history only while
            // the document is still new.
            if (GetTraceDocument() == null)
            {
                SetTraceDocument((TraceDocument)Documents.CreateDocument(TraceDocument.New(Data),
                    "Design",
                    new Guid("BC8D980D-7B02-493A-B551-F9D4EBD5FFC0"),
                    true,
                    null,
                    null,
                    null));

            }
            else
            {
                if (GetTraceDocument().IsNew)
                {
                    GetTraceDocument().WriteHistory(Data);
                }
            }

            // The session is opened with the loaded result before listening begins. GetLoadResult
            // is null unless the background load has completed.
            GetTraceDocument().OpenSession(GetLoadResult(), Data);
            GetTraceDocument().ListenEvents();
        }

        /// <summary>
        /// Actions to be executed after executing changes/actions.
        /// </summary>
        /// <param name="ok">Value indicating whether executing was successful.</param>
        protected override void AfterWork(bool ok)
        {
            base.AfterWork(ok);

            // A window is created only once, on a successful run for a document that has none.
            if (ok && GetTraceDocument() != null && GetTraceDocument().Window == null)
            {
                Devart.Shell.ServiceManager.Windows.CreateDocumentWindow(GetTraceDocument());
            }
        }

        /// <summary>
        /// Registers pages.
        /// </summary>
        protected override void RegisterPages()
        {
            base.RegisterPage(typeof(WizardPageHost<GeneralView>), "General", SqlTraceSR.ProfilerGeneralPageCaption, SqlTraceSR.ProfilerGeneralPageDescription, TracePageIcons.GeneralPageIcon);
            base.RegisterPage(typeof(WizardPageHost<EventsView>), "Events", SqlTraceSR.ProfilerEventsPageCaption, SqlTraceSR.ProfilerEventsPageDescription, TracePageIcons.EventsPageIcon);
            base.RegisterPage(typeof(WizardPageHost<ActionsView>), "Actions", SqlTraceSR.ProfilerActionsPageCaption, SqlTraceSR.ProfilerActionsPageDescription, TracePageIcons.ActionsPageIcon);
            base.RegisterPage(typeof(WizardPageHost<FiltersView>), "Filters", SqlTraceSR.ProfilerFiltersPageCaption, SqlTraceSR.ProfilerFiltersPageDescription, TracePageIcons.FiltersPageIcon);
            base.RegisterPage(typeof(WizardPageHost<ColumnsView>), "Columns", SqlTraceSR.ProfilerColumnsPageCaption, SqlTraceSR.ProfilerColumnsPageDescription, TracePageIcons.ColumnsPageIcon);
        }

        /// <summary>
        /// Determines whether it's possible to show a wizard page with a specified identifier.
        /// </summary>
        /// <param name="back">Indicates whether navigation is performed using Back button.</param>
        /// <param name="pageId">Identifier of the current page.</param>
        /// <param name="id">Identifier of the page to show.</param>
        /// <returns>True if page can be shown; otherwise returns false.</returns>
        protected override bool CanShowPage(bool back, string pageId, string id)
        {
            // Immediate execution hides every page.
            if (ImmediateExecution)
                return false;

            if (id == "General" || id == "Events" || id == "Actions" || id == "Filters" || id == "Columns")
                return true;

            return base.CanShowPage(back, pageId, id);
        }

        protected override UISequenceSteps GetUISequenceStep(string pageId)
        {
            // Columns is the last registered page, so it shows Finish.
            if (pageId == "Columns")
                return UISequenceSteps.DefaultFinish;
            if (ImmediateExecution)
                return UISequenceSteps.DefaultNext;

            return base.GetUISequenceStep(pageId);
        }


        /// <summary>
        /// Determines whether data in the specified page is valid and it is possible to go to the next page.
        /// </summary>
        /// <param name="pageId">The identifier of the pages to check.</param>
        /// <returns>True if data is valid; otherwise, false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity")]
        protected override bool IsPageValid(string pageId)
        {
            // While the background load runs, no page passes validation, which blocks navigation
            // and execution.
            if (bgWorker.IsBusy)
                return false;

            if (Data.IsMonitorActive())
                return true;

            // With a busy connection, only the General page can be left, because it holds the
            // connection settings.
            if (Data.IsConnectionBusy())
            {
                if (string.Equals(pageId, "General", StringComparison.Ordinal))
                    return true;

                return false;
            }

            // Every page check after this point opens the connection and checks the server version
            // first.
            if (Data.GetDataConnection() == null || !Data.GetTraceSettings().IsConnectionSupported(Data.GetDataConnection()))
            {
                return false;
            }

            bool newFile;
            switch (pageId)
            {
                case "General":
                    // This marks that the General page was visited, so Abort asks for confirmation
                    // while no document exists.
                    needToValidateFile = true;
                    // Events are reloaded from scratch when no previous file is known or the file
                    // name changed under ordinal comparison. The name is remembered only after a
                    // successful load.
                    if (prevFileName != null)
                        newFile = string.CompareOrdinal(prevFileName, Data.GetTraceSettings().TraceFileName) != 0;
                    else
                        newFile = true;

                    if (Data.GetTraceSettings().ConfirmTraceFileOverwrite(newFile))
                    {
                        prevFileName = Data.GetTraceSettings().TraceFileName;
                        return true;
                    }
                    return false;
                case "Events":
                    // Until the event tree is built, the Events page is accepted without a
                    // selection check.
                    if (Data.GetEventSelection().IsLoaded())
                    {
                        return Data.GetEventSelection().HasSelectedEvents();
                    }
                    return true;
                //-- Test the correctness of the entered filter data
                case "Filters":
                    return Data.GetFilterSelection().AreFiltersValid();
                default:
                    return true;
            }
        }

        private bool HasPendingWork()
        {
            if (bgWorker.IsBusy)
                return true;

            return Data.HasUnsavedChanges();
        }
        #endregion

        #region BackgroundWorker_Methods
        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var controller = (TraceWizardController)e.Argument;
            var result = controller.BuildModel();
            // This runs on a worker thread but reads the connection string through the Data
            // property instead of the passed controller. Both refer to the same object, because
            // StartLoading passes Data.
            result.LoadEventFilters(Data.GetDataConnection().ConnectionSupport.ConnectionString, Data.CreateFileSettings());
            e.Result = result;
            // Cancellation is detected only after the work finishes; the result is still assigned.
            e.Cancel = ((BackgroundWorker)sender).CancellationPending;
        }

        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled load, or one that finishes after tracing has started, leaves the waiting
            // state and navigation untouched.
            if (e.Cancelled || Data.IsTracingStarted())
                return;

            Data.GetCurrentPageView().EndWaiting();
            Data.SetNavigationEnabled(true);
            if (e.Error == null)
            {
                SetLoadResult((TraceLoadResult)e.Result);
                // -- to create document and execute
                DoExecute();

                OnExecutionDone(new WizardExecutionDoneEventArgs(null, true));
                return;
            }
            // -- Error
            Data.ShowPageError(Data.GetCurrentPageView(), e.Error);
        }
        #endregion
    }
}
