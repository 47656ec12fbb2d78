namespace Devart.SytaTor.SqlServer.Trace.Template
{
	/// <summary>
	/// Template server version numbers with a meaning of their own (ProfilerTemplate.ServerVersion).
	/// </summary>
	public static class ServerVersion
	{
		/// <summary>
		/// Azure SQL Database (version 12.0): an event or action its template names may be missing
		/// on the server.
		/// </summary>
		public const int Azure = 12000000;
	}
}
