using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Wizards;
using TraceProfiler.Wizard;

namespace TraceProfiler.WizardPages
{
    /// <summary>
    /// Represents the base class the view of a wizard page.
    /// </summary>
    /// <typeparam name="T">Type of the view of the page must be derived from System.Windows.Forms.UserControl.</typeparam>
    internal class WizardPageHost<T> : WizardPage
        where T : UserControl, FilterView, new()
    {
        #region Fields

        private T control;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the WizardPageHost class with the default settings.
        /// </summary>
        public WizardPageHost(IWizard wizard)
            : base(wizard)
        {
            // Layout is suspended while the view is created and docked, so it is laid out once on
            // ResumeLayout.
            SuspendLayout();

            control = new T();

            // The host's wizard must be a TraceProfilerWizard, and its Data must already be set
            // before pages are created.
            control.WizardPresenter = ((TraceProfilerWizard)Wizard).Data;
            control.Dock = DockStyle.Fill;

            Controls.Add(control);

            ResumeLayout();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overrides the <see cref="UserControl.Dispose(bool)"/> method.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release 
        /// only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The host created the view, so it disposes it.
                control.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Calls actions that must be executed when navigation to this page is performed.
        /// </summary>
        /// <param name="back">Indicates whether navigation is performed using Back button.</param>
        protected override void LoadStateInternal(bool back)
        {
            // While the monitor is active, entering the page does not run the view's entry logic.
            // Leaving the page always calls OnLeave.
            if (!((TraceProfilerWizard)Wizard).Data.IsMonitorActive())
            {
                control.OnEnter();
            }
        }

        /// <summary>
        /// Calls actions that must be executed when navigation from this page is performed.
        /// </summary>
        public override void SaveState()
        {
            control.OnLeave();
        }
        #endregion
    }
}
