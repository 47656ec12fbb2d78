using System.Globalization;
using System.Linq;
using Devart.Shell;
using Devart.Shell.Controls;
using ProfilerPresentation;

/// <summary>
/// The view of a trace wizard page; the page host gives it the controller and calls it on entry
/// and exit, the page models call OnReady when their data is loaded.
/// </summary>
internal interface FilterView : IWaitContainer, IWaitable
{
	TraceWizardController WizardPresenter { set; }

	void OnEnter();

	void OnLeave();

	void OnReady();
}

/// <summary>
/// Turns catalog names such as "sql_batch_completed" into display names ("Sql Batch Completed").
/// </summary>
internal class ITextLocalizer
{
	public string FormatName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return name;
		}
		TextInfo textInfo = CultureInfo.InvariantCulture.TextInfo;
		return string.Join(" ", name.Split(new[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries).Select(word => textInfo.ToUpper(word[0]) + word.Substring(1)));
	}
}
