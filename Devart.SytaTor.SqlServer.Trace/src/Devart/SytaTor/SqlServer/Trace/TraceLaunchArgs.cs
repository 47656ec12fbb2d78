/*
 * Collects the settings needed to start a trace into one object, filled either from the wizard's
 * pages or from a saved XML document. Both constructors build a column-name-to-type map, file
 * target options, stop-time settings and an optional trace file name, and only the wizard path can
 * set a template. After construction most values are read-only; only the trace-file flag and file
 * name have public setters.
 */
using System;
using System.Collections.Generic;
using Devart.SytaTor.SqlServer.Trace.Template;
using FileLogging;
using ProfilerPresentation;
using ProfilerTemplates;
namespace Devart.SytaTor.SqlServer.Trace
{
    internal class TraceLaunchArgs
    {
        private TraceLoadResult profile;
        private FileTargetOptions sessionSettings;
        private IDictionary<string, Type> columnTypes;
        private bool stopTraceEnabled;
        private DateTime stopTraceAt;
        private bool saveToFile;
        private string traceFileName;
        private TraceTemplateEntry template;

        /// <summary>
        /// Builds the setup from the wizard's current pages. The template is kept only when IsTemplateInUse()
        /// is true; otherwise GetTemplate() returns null.
        /// </summary>
        public TraceLaunchArgs(TraceLoadResult profile, TraceWizardController wizardPresenter)
        {
            // Only the presenter is checked; profile is stored as given, so GetSession() can
            // return null.
            Guard.ArgumentNotNull(wizardPresenter, "wizardPresenter");
            this.SetColumnTypes(new Dictionary<string, Type>());
            foreach (ColumnInfo column in wizardPresenter.GetColumnSelection().GetColumns())
            {
                // Assigning through the indexer means a repeated column name overwrites the
                // earlier type instead of throwing, so the last column with that name wins.
                this.GetColumns()[column.GetName()] = column.GetValueType();
            }

            this.SetProfile(profile);
            this.SessionSettings = wizardPresenter.CreateFileSettings();
            this.StopTraceEnabled = wizardPresenter.GetTraceSettings().StopTraceEnabled;
            this.StopTraceAt = wizardPresenter.GetTraceSettings().StopTraceAt;
            this.SetUseTraceFile(wizardPresenter.IsTraceFileEnabled());
            // The file name is read only when saving to file is on; otherwise GetTraceFileName() stays null.
            if (this.GetUseTraceFile())
            {
                this.SetTraceFileName(wizardPresenter.GetTraceSettings().TraceFileName);
            }
            if (wizardPresenter.IsTemplateInUse())
            {
                this.SetTemplate(wizardPresenter.GetTraceSettings().GetSelectedTemplate());
            }
        }

        /// <summary>
        /// Builds the setup from a saved document. This path never sets a template, so GetTemplate()
        /// returns null.
        /// </summary>
        public TraceLaunchArgs(XmlProfilerDocument document, TraceLoadResult profile)
        {
            // The profile is not checked on this path either and may be stored as null.
            Guard.ArgumentNotNull(document, "xmlProfilerDocument");
            this.SetProfile(profile);
            this.SetColumnTypes(new Dictionary<string, Type>());
            foreach (XmlColumn column in document.Columns)
            {
                // Type.GetType returns null for a type name it cannot resolve, so such a column is
                // kept with a null type rather than failing the load.
                this.GetColumns()[column.Name] = Type.GetType(column.TypeName);
            }

            // Only the maximum size and rollover settings are carried over from the document; any
            // other FileTargetOptions properties keep their defaults.
            this.SessionSettings = new FileTargetOptions()
            {
                MaxFileSize = document.SessionSettings.MaxFileSize,
                RolloverFileEnabled = document.SessionSettings.RolloverFileEnabled,
                MaxRolloverFiles = document.SessionSettings.MaxRolloverFiles
            };
            // A stop time already in the past turns auto-stop off even if the document had it on.
            // For example, a stop time saved as an hour ago gives StopTraceEnabled false, while
            // StopTraceAt still holds that past time. A stop time equal to DateTime.Now is not
            // treated as past.
            if (document.StopSessionSettings.StopTraceAt < DateTime.Now)
            {
                this.StopTraceEnabled = false;
            }
            else
            {
                this.StopTraceEnabled = document.StopSessionSettings.StopTraceEnabled;
            }

            this.StopTraceAt = document.StopSessionSettings.StopTraceAt;
            // A missing TraceFile element, or a null or empty file name, means no trace file, and
            // the file name is then left null.
            this.SetUseTraceFile(document.TraceFile != null && !string.IsNullOrEmpty(document.TraceFile.FileName));
            if (this.GetUseTraceFile())
            {
                this.SetTraceFileName(document.TraceFile.FileName);
            }
        }

        public TraceLoadResult GetSession()
        {
            return this.profile;
        }

        private void SetProfile(TraceLoadResult value)
        {
            this.profile = value;
        }

        public FileTargetOptions SessionSettings
        {
            get
            {
                return this.sessionSettings;
            }
            private set
            {
                this.sessionSettings = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers that change it change this
        /// object's columns.
        /// </summary>
        public IDictionary<string, Type> GetColumns()
        {
            return this.columnTypes;
        }

        private void SetColumnTypes(IDictionary<string, Type> value)
        {
            this.columnTypes = value;
        }

        public bool StopTraceEnabled
        {
            get
            {
                return this.stopTraceEnabled;
            }
            private set
            {
                this.stopTraceEnabled = value;
            }
        }

        public DateTime StopTraceAt
        {
            get
            {
                return this.stopTraceAt;
            }
            private set
            {
                this.stopTraceAt = value;
            }
        }

        public bool GetUseTraceFile()
        {
            return this.saveToFile;
        }

        /// <summary>
        /// Changing the flag after construction does not clear or set the file name; the two values
        /// are kept separately.
        /// </summary>
        public void SetUseTraceFile(bool value)
        {
            this.saveToFile = value;
        }

        public string GetTraceFileName()
        {
            return this.traceFileName;
        }

        public void SetTraceFileName(string value)
        {
            this.traceFileName = value;
        }

        public TraceTemplateEntry GetTemplate()
        {
            return this.template;
        }

        private void SetTemplate(TraceTemplateEntry value)
        {
            this.template = value;
        }
    }
}
