/*
 * Registers as the "RestoreDocuments" option group and overrides three inherited defaults: reopen
 * documents, do not reactivate the last active window, and restrict restorable files to a
 * pipe-separated extension list.
 */
namespace Devart.SytaTor.Studio
{
    [global::Devart.Shell.OptionGroupAttribute(Name="RestoreDocuments")]
    internal class SytaTorRestoreDocumentsOptionGroup : 
        global::Devart.Shell.RestoreDocumentsOptionGroup
    {
        public SytaTorRestoreDocumentsOptionGroup()
        {
            this.ChangeDefaultValue("RestoreOpenDocuments", true);
            this.ChangeDefaultValue("ActivateLastActiveWindow", false);
            this.ChangeDefaultValue("RestorableFileTypes", "sql|xml|txt|ssp");
        }
    }
}
