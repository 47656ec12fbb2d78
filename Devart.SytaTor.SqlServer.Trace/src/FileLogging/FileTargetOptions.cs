using Devart;

namespace FileLogging
{
    class FileTargetOptions
    {
        #region Ctor

        public FileTargetOptions()
        {
            // Defaults give four files of size 4 each with rollover on; the unit of MaxFileSize is
            // decided by whoever reads it.
            this.MaxFileSize = 4;
            this.RolloverFileEnabled = true;
            this.MaxRolloverFiles = 4;
        }

        #endregion

        #region Properties

        public int MaxFileSize
        {
            get;
            set;
        }

        public bool RolloverFileEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Only meaningful while RolloverFileEnabled is true.
        /// </summary>
        public int MaxRolloverFiles
        {
            get;
            set;
        }

        /// <summary>
        /// The trace file the event_file target writes to; null while the trace file is off.
        /// </summary>
        public string FileName
        {
            get;
            set;
        }
        #endregion
    }
}
