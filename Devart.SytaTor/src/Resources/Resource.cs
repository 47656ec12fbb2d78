/// <summary>
/// XAML resources of the studio (global namespace, as its callers name it).
/// </summary>
internal static class Resource
{
	/// <summary>
	/// The product logo: a XAML drawing whose root is a FrameworkElement (blank placeholder).
	/// </summary>
	public static string Logo
	{
		get
		{
			return "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Width=\"65\" Height=\"75\">"
				+ "<Canvas Width=\"65\" Height=\"75\"><Rectangle Width=\"65\" Height=\"75\" Fill=\"Transparent\" /></Canvas></Viewbox>";
		}
	}
}
