using System;

namespace Devart.SytaTor.SqlServer.Trace
{
	/// <summary>
	/// An Extended Events session or target gave an answer the profiler cannot use.
	/// </summary>
	public class XEventException : Exception
	{
		public XEventException(string message)
			: base(message)
		{
		}
	}
}
