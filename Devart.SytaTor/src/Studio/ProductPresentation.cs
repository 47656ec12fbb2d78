using System.Drawing;

namespace Devart.SytaTor.Studio
{
	internal static class ProductPresentation
	{
		/// <summary>
		/// The colour an edition name is shown in; the name is matched ignoring case, and an empty or
		/// unknown edition gets gray.
		/// </summary>
		public static Color GetEditionColor(string edition)
		{
			switch ((edition ?? string.Empty).ToUpperInvariant())
			{
				case "EXPRESS":
					return Color.FromArgb(0x4C, 0xAF, 0x50);
				case "STANDARD":
					return Color.FromArgb(0x21, 0x96, 0xF3);
				case "PROFESSIONAL":
					return Color.FromArgb(0xFF, 0x98, 0x00);
				case "ENTERPRISE":
					return Color.FromArgb(0x9C, 0x27, 0xB0);
				default:
					return Color.Gray;
			}
		}
	}
}
