using System.Runtime.CompilerServices;

using Devart;

namespace FileLogging
{
    class FileTargetOptions
    {
        #region Ctor

        [MethodImpl(MethodImplOptions.NoInlining)]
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
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public bool RolloverFileEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Only meaningful while RolloverFileEnabled is true.
        /// </summary>
        public int MaxRolloverFiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// The trace file the event_file target writes to; null while the trace file is off.
        /// </summary>
        public string FileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        #endregion
    }
}
