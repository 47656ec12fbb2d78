using System;
using Devart.Shell;

namespace Devart.SytaTor
{
	/// <summary>
	/// A document that holds SQL text (the "Code" document).
	/// </summary>
	public interface ISqlDocument
	{
	}

	/// <summary>
	/// A SQL document that can run its queries in profiling mode.
	/// </summary>
	public interface IQueryProfilable
	{
		bool IsProfilingModeActive { get; set; }
	}

	internal static class DocumentUtils
	{
		/// <summary>
		/// Returns a moniker no open document uses: the name (or "SQL" for a Code document, "Query"
		/// for another kind) followed by the first free number, e.g. "SQL1.sql".
		/// </summary>
		public static string GenerateSqlMoniker(string name, string documentKind)
		{
			if (string.IsNullOrEmpty(name))
			{
				name = documentKind == "Code" ? "SQL" : "Query";
			}

			for (int i = 1; ; i++)
			{
				string moniker = name + i + ".sql";
				if (ServiceManager.Documents.FindDocument(moniker) == null)
				{
					return moniker;
				}
			}
		}
	}

	/// <summary>
	/// Ids of the editor factories of documents the studio treats specially.
	/// </summary>
	internal static class DocumentFactories
	{
		public static Guid SqlServerMonitorDocumentIdGuid { get; } = new Guid("5E3A1C9B-7D2F-4B8A-A6C1-E4F09B2D7C35");
	}

	/// <summary>
	/// Names of the database diagram's command group, toolbar and UI context, resolved from the
	/// SQL Server provider's container.
	/// </summary>
	public class DbDiagramUIConsts
	{
		public string GroupDbDiagram { get { return "DbDiagram"; } }

		public string ToolbarDbDiagram { get { return "DbDiagram"; } }

		public string ToolbarDisplayNameDbDiagram { get { return "Database Diagram"; } }

		public string UIContextDbDiagram { get { return "DbDiagram"; } }
	}
}
