/*
 * Startup choices are numbered implicitly from zero, so reordering members changes their values.
 */
namespace Devart.SytaTor.Studio
{
	internal enum StartupAction
	{
		ShowEmptyEnvironment,
		ShowStartupPage,
		LoadLastProject,
		CreateNewSql,
		CreateNewQuery,
		ShowDataComparison,
		ShowSchemaComparison
	}
}
