/*
 * Registers as the "Shell" option group, adding two options and changing two inherited defaults at
 * construction.
 */
namespace Devart.SytaTor.Studio
{
    [Devart.Shell.OptionGroupAttribute(Name = "Shell")]
    internal class SytaTorShellOptionGroup : Devart.Shell.Studio.StudioShellOptionGroup
    {
        public SytaTorShellOptionGroup()
        {
            this.AddOption("StartupAction", StartupAction.ShowStartupPage);
            this.AddOption("DbSelectorEnabled", true);
            this.ChangeDefaultValue("CheckUpdatesOnStartup", true);
            this.ChangeDefaultValue("EnableMainFormSkin", true);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // Assigned after the base reset so this value takes precedence over whatever the base
            // assigns.
            this.SetValue("UseEncodingFileDialog", true);
        }
    }
}
