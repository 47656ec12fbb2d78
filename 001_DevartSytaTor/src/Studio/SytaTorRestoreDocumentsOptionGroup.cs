using System.Text;
namespace Devart.SytaTor.Studio
{
    [global::Devart.Shell.OptionGroupAttribute(Name="RestoreDocuments")]
    internal class SytaTorRestoreDocumentsOptionGroup : 
        global::Devart.Shell.RestoreDocumentsOptionGroup
    {
        public SytaTorRestoreDocumentsOptionGroup()
        {
            // Open documents reopen by default; the last active window is not re-activated.
            this.ChangeDefaultValue("RestoreOpenDocuments", ((object)(true)));
            this.ChangeDefaultValue("ActivateLastActiveWindow", ((object)(false)));
            StringBuilder restorableFileTypesBuilder = new StringBuilder();
            // Default list of extensions, pipe-separated, without leading dots.
            restorableFileTypesBuilder.Append("sql|xml|txt|ssp");

            string restorableFileTypes = restorableFileTypesBuilder.ToString();
            this.ChangeDefaultValue("RestorableFileTypes", ((object)(restorableFileTypes)));
        }
    }
}
