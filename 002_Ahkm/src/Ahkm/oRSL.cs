using System;
using System.Collections.Generic;
using Devart.SytaTor.SqlServer.Trace.Template;
namespace Ahkm
{
    internal class oRSL
    {
        private SRgb profile;
        private UhNK sessionSettings;
        private IDictionary<string, Type> columnTypes;
        private bool stopTraceEnabled;
        private DateTime stopTraceAt;
        private bool saveToFile;
        private string traceFileName;
        private XRi0 template;

        /// <summary>
        /// Builds the setup from the wizard's current pages. The template is kept only when PRD5()
        /// is true; otherwise RRSB() returns null.
        /// </summary>
        public oRSL(SRgb profile, kRil wizardPresenter)
        {
            Devart.Guard.ArgumentNotNull<kRil>(wizardPresenter, "wizardPresenter");
            this.SetColumnTypes(new Dictionary<string, Type>());
            // Keyed by column name, so a later column with the same name overwrites the earlier
            // type.
            foreach (sRRa column in wizardPresenter.uRDJ().CRdw())
            {
                this.aRS9()[column.gRRB()] = column.dRRK();
            }

            this.SetProfile(profile);
            this.SessionSettings = wizardPresenter.IRiC();
            this.StopTraceEnabled = wizardPresenter.SRDF().StopTraceEnabled;
            this.StopTraceAt = wizardPresenter.SRDF().StopTraceAt;
            this.eRSA(wizardPresenter.pRD7());
            // The file name is read only when saving to file is on; otherwise JRSo() stays null.
            if (this.sRSC())
            {
                this.CRS4(wizardPresenter.SRDF().TraceFileName);
            }
            if (wizardPresenter.PRD5())
            {
                this.SetTemplate(wizardPresenter.SRDF().MRUA());
            }
        }

        /// <summary>
        /// Builds the setup from a saved document. This path never sets a template, so RRSB()
        /// returns null.
        /// </summary>
        public oRSL(XmlProfilerDocument document, SRgb profile)
        {
            Devart.Guard.ArgumentNotNull<XmlProfilerDocument>(document, "xmlProfilerDocument");
            this.SetProfile(profile);
            this.SetColumnTypes(new Dictionary<string, Type>());
            foreach (XmlColumn column in document.Columns)
            {
                // Type.GetType returns null for a type name it cannot resolve, so a map entry can
                // hold null.
                this.aRS9()[column.Name] = Type.GetType(column.TypeName);
            }

            this.SessionSettings = new UhNK()
            {
                MaxFileSize = document.SessionSettings.MaxFileSize,
                RolloverFileEnabled = document.SessionSettings.RolloverFileEnabled,
                MaxRolloverFiles = document.SessionSettings.MaxRolloverFiles
            };
            // A stop time already in the past turns the stop off. StopTraceAt is still copied, so
            // the saved time is kept for display.
            if (document.StopSessionSettings.StopTraceAt < DateTime.Now)
            {
                this.StopTraceEnabled = false;
            }
            else
            {
                this.StopTraceEnabled = document.StopSessionSettings.StopTraceEnabled;
            }

            this.StopTraceAt = document.StopSessionSettings.StopTraceAt;
            // A missing trace file element or an empty file name both count as not saving to file.
            this.eRSA(document.TraceFile != null && !string.IsNullOrEmpty(document.TraceFile.FileName));
            if (this.sRSC())
            {
                this.CRS4(document.TraceFile.FileName);
            }
        }

        public SRgb KRSG()
        {
            return this.profile;
        }

        private void SetProfile(SRgb value)
        {
            this.profile = value;
        }

        public UhNK SessionSettings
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

        public IDictionary<string, Type> aRS9()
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

        public bool sRSC()
        {
            return this.saveToFile;
        }

        public void eRSA(bool value)
        {
            this.saveToFile = value;
        }

        public string JRSo()
        {
            return this.traceFileName;
        }

        public void CRS4(string value)
        {
            this.traceFileName = value;
        }

        public XRi0 RRSB()
        {
            return this.template;
        }

        private void SetTemplate(XRi0 value)
        {
            this.template = value;
        }
    }
}
