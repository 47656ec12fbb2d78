namespace Devart.SytaTor.StartPage
{
	/// <summary>
	/// The view of the start page's content part.
	/// </summary>
	internal interface IContentView
	{
	}
}
