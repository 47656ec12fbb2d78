using Devart.Shell;
using Devart.Shell.Wizards;

namespace Devart.SytaTor.Wizards
{
	/// <summary>
	/// Base of the product's wizards.
	/// </summary>
	public class SytaTorWizard : WizardForm
	{
		public SytaTorWizard(IIocContainer container)
			: base(container)
		{
		}
	}
}
