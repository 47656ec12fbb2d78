// Stand-in for the shell's resource string classes (Devart.Shell): plain English strings.
namespace Devart.Shell
{
	public static class SR
	{
		public static string AskFileOverwrite { get { return "The file '{0}' already exists. Do you want to replace it?"; } }
		public static string InvalidRecentFile { get { return "The file '{0}' cannot be found. It is removed from the list of recent files."; } }
		public static string NewQueryBuilderCmdText { get { return "Query &Builder"; } }
		public static string NewQueryBuilderNewCmdText { get { return "New &Query"; } }
	}

	public static class GlossaryRes
	{
		public static string Comparison { get { return "Comparison"; } }
		public static string Layout { get { return "Layout"; } }
		public static string Query { get { return "Query"; } }
		public static string Sql { get { return "SQL"; } }
		public static string Version { get { return "Version"; } }
	}

	public static class ErrorsRes
	{
		public static string FeatureNotSupported { get { return "This feature is not supported in this edition."; } }
	}

	public static class StringsRes
	{
		public static string DevartCopyrightFormat { get { return "Copyright (c) 2000-{0}. All rights reserved."; } }
	}

	public static class WizardSR
	{
		public static string WizardExecuteBtnText { get { return "&Execute"; } }
		public static string WizardBackBtnText { get { return "< &Back"; } }
		public static string WizardNextBtnText { get { return "&Next >"; } }
		public static string WizardCancelBtnText { get { return "Cancel"; } }
		public static string WizardNotLicensed { get { return "This feature is not available: no licence is installed."; } }
	}

	public static class DbStringsRes
	{
		public static string AbortWizard { get { return "Do you want to stop the wizard? The changes made are lost."; } }
	}
}
