namespace Devart.SytaTor
{
	/// <summary>
	/// Command names of the events profiler.
	/// </summary>
	public static class EventsProfilerShell
	{
		/// <summary>
		/// Opens an events profiler project (*.ssp); group "Standard".
		/// </summary>
		public const string EventsProfilerOpenFile = "EventsProfilerOpenFile";
	}
}
