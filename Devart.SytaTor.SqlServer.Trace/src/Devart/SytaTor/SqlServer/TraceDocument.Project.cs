/*
 * Converts between the profiler's in-memory setup and the XmlProfilerDocument model that
 * ProfilerDocumentSerializer reads and writes. The in-memory setup is a TraceLoadResult holding
 * event definitions with their filters and actions, plus the TraceLaunchArgs settings. Saving runs
 * CreateProject, which flattens each event filter through WritePredicate and WriteType. Loading
 * runs OpenProject, which rebuilds the events, their filters (through ReadPredicates), the actions
 * and the connection, then wraps them with the loaded document in TraceLaunchArgs. The two sides
 * mirror each other: operators go by name and predicates by comparator, source and pattern, in the
 * same flat order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devart.SytaTor.SqlServer.Trace;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;

namespace Devart.SytaTor.SqlServer
{
	/// <summary>
	/// The profiler project (*.ssp): the trace document saves its session and settings, and a saved
	/// project gives the launch data the wizard reopens with.
	/// </summary>
	internal partial class TraceDocument
	{
		/// <summary>
		/// Saves the session, the wizard's settings and the connection as a profiler project.
		/// </summary>
		public void SaveProject(string fileName)
		{
			// The name is checked before File.Create, which truncates an existing file of that
			// name.
			Guard.ArgumentNotNullOrEmpty(fileName, "fileName");
			using (Stream stream = File.Create(fileName))
			{
				// CreateProject requires both session and settings to be non-null, so the document
				// must hold both before it can be saved.
				ProfilerDocumentSerializer.Instance.Save(stream, CreateProject(session, settings));
			}
			// These are updated only after the stream has been written and closed, so if saving
			// throws, the document keeps its old moniker and flags.
			Moniker = fileName;
			IsNew = false;
			Modified = false;
		}

		/// <summary>
		/// The document of a saved profiler project: it holds the project's session and settings; nothing runs on
		/// the server until the wizard (ChangeTraceProperties) executes again.
		/// </summary>
		public static TraceDocument Open(string fileName)
		{
			TraceLaunchArgs settings = OpenProject(fileName);
			// The session comes from settings.GetSession(), so the document's session and its
			// launch data come from the same loaded project.
			return new TraceDocument(fileName) { IsNew = false, settings = settings, session = settings.GetSession() };
		}

		/// <summary>
		/// Opens the file read-only and closes it once the project has been read; a missing file or
		/// a read error propagates to the caller.
		/// </summary>
		public static TraceLaunchArgs OpenProject(string fileName)
		{
			using (Stream stream = File.OpenRead(fileName))
			{
				return OpenProject(stream);
			}
		}

		/// <summary>
		/// Reads a profiler project into the launch data of the trace wizard.
		/// </summary>
		public static TraceLaunchArgs OpenProject(Stream stream)
		{
			XmlProfilerDocument document = ProfilerDocumentSerializer.Instance.Load(stream);
			List<EventDefinition> events = new List<EventDefinition>();
			foreach (XmlEvent xmlEvent in document.Session.Events)
			{
				EventDefinition eventDefinition = new EventDefinition(xmlEvent);
				// An event saved without predicates gets no filter at all, which is the null case
				// CreateProject checks for when saving.
				if (xmlEvent.Predicates.Count > 0)
				{
					eventDefinition.SetFilter(ReadPredicates(xmlEvent.Predicates));
				}
				events.Add(eventDefinition);
			}
			// Events are materialized into an array, but the actions are passed as a deferred LINQ
			// query, which builds ActionDescriptors whenever it is enumerated.
			TraceLoadResult profile = new TraceLoadResult(events.ToArray(), document.Session.Actions.Select(a => new ActionDescriptor(a)));
			profile.SetConnection(document.ConnectionModel == null ? null : document.ConnectionModel.Model);
			// Columns, session and stop settings and the trace file are not read here; the whole
			// loaded document is handed to TraceLaunchArgs.
			return new TraceLaunchArgs(document, profile);
		}

		/// <summary>
		/// Items are replayed in stored order. For example, [P1, AND, P2] becomes AddPredicate(P1),
		/// AddOperator(AND), AddPredicate(P2). Any item that is neither an operator nor an
		/// XmlPredicate fails the cast with InvalidCastException.
		/// </summary>
		private static PredicateExpression ReadPredicates(List<XmlBase> predicates)
		{
			PredicateExpression expression = new PredicateExpression();
			foreach (XmlBase item in predicates)
			{
				XmlPredicateOperator predicateOperator = item as XmlPredicateOperator;
				if (predicateOperator != null)
				{
					expression.AddOperator(FilterOperator.ParseName(predicateOperator.Name));
					continue;
				}
				XmlPredicate predicate = (XmlPredicate)item;
				// A predicate's source is either an event column or a predicate source; any other
				// source type fails the cast in the else branch.
				XmlEventColumn column = predicate.Source as XmlEventColumn;
				if (column != null)
				{
					expression.AddPredicate(new ColumnDefinition(column), new Comparator(predicate.Comparator), predicate.Pattern);
				}
				else
				{
					expression.AddPredicate(new PredicateSource((XmlPredicateSource)predicate.Source), new Comparator(predicate.Comparator), predicate.Pattern);
				}
			}
			return expression;
		}

		internal static XmlProfilerDocument CreateProject(TraceLoadResult session, TraceLaunchArgs settings)
		{
			Guard.ArgumentNotNull(session, "session");
			Guard.ArgumentNotNull(settings, "settings");
			XmlProfilerDocument document = new XmlProfilerDocument();
			// A ConnectionSerializer is always written, even for a null connection, whereas
			// OpenProject accepts a document whose ConnectionModel is null.
			document.ConnectionModel = new ConnectionSerializer(session.GetConnection());
			foreach (EventDefinition eventDefinition in session.Events)
			{
				PackageInfo package = eventDefinition.GetPackage();
				XmlEvent xmlEvent = new XmlEvent { Name = eventDefinition.Name, Package = new XmlPackage { Name = package.Name, Id = package.Id, ModuleId = package.ModuleId } };
				// A null predicate list means the event has no filter; when a list exists, its
				// order is kept so that ReadPredicates can replay it.
				if (eventDefinition.GetPredicates() != null)
				{
					xmlEvent.Predicates.AddRange(eventDefinition.GetPredicates().Select(WritePredicate));
				}
				document.Session.Events.Add(xmlEvent);
			}
			foreach (ActionDescriptor action in session.Actions)
			{
				document.Session.Actions.Add(new XmlAction { Name = action.Name, PackageName = action.GetPackageName(), ModuleId = action.GetModuleId() });
			}
			foreach (KeyValuePair<string, System.Type> column in settings.GetColumns())
			{
				// A column with no type is written with a null TypeName.
				document.Columns.Add(new XmlColumn { Name = column.Key, TypeName = column.Value == null ? null : column.Value.FullName });
			}
			// Session file settings are written only when present, while stop settings are always
			// written and the trace file only when it is in use.
			if (settings.SessionSettings != null)
			{
				document.SessionSettings = new XmlSessionSettings { MaxFileSize = settings.SessionSettings.MaxFileSize, RolloverFileEnabled = settings.SessionSettings.RolloverFileEnabled, MaxRolloverFiles = settings.SessionSettings.MaxRolloverFiles };
			}
			document.StopSessionSettings = new XmlStopSessionSettings { StopTraceEnabled = settings.StopTraceEnabled, StopTraceAt = settings.StopTraceAt };
			if (settings.GetUseTraceFile())
			{
				document.TraceFile = new XmlTraceFile { FileName = settings.GetTraceFileName() };
			}
			return document;
		}

		/// <summary>
		/// Does the inverse of ReadPredicates. The operator name written here is the one
		/// FilterOperator.ParseName has to read back on load.
		/// </summary>
		private static XmlBase WritePredicate(IPredicateDeclaration declaration)
		{
			OperatorPredicate operatorPredicate = declaration as OperatorPredicate;
			if (operatorPredicate != null)
			{
				return new XmlPredicateOperator { Name = ((PredicateOperatorName)operatorPredicate).ToString() };
			}
			ComparePredicate predicate = (ComparePredicate)declaration;
			Comparator comparator = predicate.Comparator;
			XmlPredicate xmlPredicate = new XmlPredicate
			{
				Comparator = new XmlPredicateComparator { Name = comparator.Name, PackageName = comparator.PackageName, ModuleId = comparator.ModuleId, Type = WriteType(comparator.Type) },
				Pattern = predicate.Value.Value
			};
			ColumnDefinition column = predicate.Source as ColumnDefinition;
			if (column != null)
			{
				xmlPredicate.Source = new XmlEventColumn { Name = column.Name, Type = WriteType(column.GetDataType()) };
			}
			else
			{
				PredicateSource source = (PredicateSource)predicate.Source;
				xmlPredicate.Source = new XmlPredicateSource { Name = source.Name, PackageName = source.PackageName, ModuleId = source.ModuleId, Type = WriteType(source.Type) };
			}
			return xmlPredicate;
		}

		/// <summary>
		/// A missing type stays null, so the XML has no type element for that comparator, column or
		/// source.
		/// </summary>
		private static XmlType WriteType(EventTypeInfo type)
		{
			return type == null ? null : new XmlType { Name = type.Name, PackageName = type.PackageName };
		}
	}
}
