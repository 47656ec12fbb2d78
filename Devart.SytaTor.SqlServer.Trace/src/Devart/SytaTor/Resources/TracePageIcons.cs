using System.Drawing;

namespace Devart.SytaTor.Resources
{
	/// <summary>
	/// Header icons of the trace wizard pages (blank placeholders).
	/// </summary>
	internal static class TracePageIcons
	{
		public static readonly Image GeneralPageIcon = new Bitmap(32, 32);
		public static readonly Image EventsPageIcon = new Bitmap(32, 32);
		public static readonly Image ActionsPageIcon = new Bitmap(32, 32);
		public static readonly Image FiltersPageIcon = new Bitmap(32, 32);
		public static readonly Image ColumnsPageIcon = new Bitmap(32, 32);
	}
}
