// Stand-in for the maker's base library (Devart, Devart.Common): argument guards and native helpers.
using System;
using System.Runtime.InteropServices;

namespace Devart
{
	/// <summary>Argument checks that throw the ArgumentException family.</summary>
	public static class Guard
	{
		public static void ArgumentNotNull<T>(T value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name);
			}
		}

		public static void ArgumentNotNullOrEmpty(string value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name);
			}
			if (value.Length == 0)
			{
				throw new ArgumentException("The value must not be empty.", name);
			}
		}
	}
}

namespace Devart.Common
{
	public static class UnsafeNativeMethods
	{
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
	}
}

namespace Devart.Common.RelatedContent
{
	/// <summary>Kinds of related content a tool window can offer; the stand-in offers none.</summary>
	public enum RelatedContentKind
	{
		None
	}
}
