using System.Text;
using Devart.SytaTor.SqlServer.Trace;
using Devart;
using Devart.Data.SqlServer;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;

/// <summary>
/// An Extended Events event of a package, with its columns and the filter set on it for a trace.
/// </summary>
internal class EventDefinition
{
	private readonly PackageInfo package;
	private PredicateExpression filter;

	/// <summary>
	/// Reads a row of the events query (event, keyword, channel, description).
	/// </summary>
	public EventDefinition(PackageInfo package, SqlDataReader reader)
	{
		Guard.ArgumentNotNull(package, "package");
		Guard.ArgumentNotNull(reader, "reader");
		this.package = package;
		Name = reader.GetString("event");
		Keyword = ReadText(reader, "keyword");
		Channel = ReadText(reader, "channel");
		Description = ReadText(reader, "description");
	}

	/// <summary>
	/// An event named by a template or a profiler document.
	/// </summary>
	public EventDefinition(XmlEvent data)
	{
		Guard.ArgumentNotNull(data, "data");
		package = new PackageInfo(data.Package);
		Name = data.Name;
	}

	public string Name { get; private set; }

	public string Description { get; private set; }

	public string Keyword { get; private set; }

	public string Channel { get; private set; }

	/// <summary>
	/// Set when another package has an event with the same name.
	/// </summary>
	public bool ShowPackName { get; set; }

	/// <summary>
	/// Null until XEventsMetadataReader.LoadColumns reads them.
	/// </summary>
	public ColumnDefinition[] Columns { get; set; }

	public PackageInfo GetPackage()
	{
		return package;
	}

	/// <summary>
	/// The predicate expression of the trace session (null: no filter).
	/// </summary>
	public PredicateExpression GetPredicates()
	{
		return filter;
	}

	public void SetFilter(PredicateExpression filter)
	{
		this.filter = filter;
	}

	internal static string ReadText(SqlDataReader reader, string name)
	{
		int ordinal = reader.GetOrdinal(name);
		return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
	}
}

/// <summary>
/// An Extended Events action: data added to each event of a session.
/// </summary>
internal class ActionDescriptor
{
	private readonly string moduleId;
	private readonly string packageName;
	private readonly EventTypeInfo type;

	/// <summary>
	/// Reads a row of the actions query (module_guid, package, name, description and the type columns).
	/// </summary>
	public ActionDescriptor(SqlDataReader reader)
	{
		Guard.ArgumentNotNull(reader, "reader");
		moduleId = reader.GetString("module_guid");
		packageName = reader.GetString("package");
		Name = reader.GetString("name");
		Description = EventDefinition.ReadText(reader, "description");
		type = new EventTypeInfo(reader);
	}

	public ActionDescriptor(XmlAction data)
	{
		Guard.ArgumentNotNull(data, "data");
		moduleId = data.ModuleId;
		packageName = data.PackageName;
		Name = data.Name;
	}

	public string Name { get; private set; }

	public string Description { get; private set; }

	public bool ShowPackName { get; set; }

	public string GetPackageName()
	{
		return packageName;
	}

	public string GetModuleId()
	{
		return moduleId;
	}

	/// <summary>
	/// Null for an action named by a template.
	/// </summary>
	public EventTypeInfo GetDataType()
	{
		return type;
	}
}

/// <summary>
/// A column of an event; "data" columns can be filtered on and are written by name in a predicate.
/// </summary>
internal class ColumnDefinition : IPredicateDeclaration
{
	private readonly string columnType;
	private readonly EventTypeInfo type;

	public ColumnDefinition(SqlDataReader reader)
	{
		Guard.ArgumentNotNull(reader, "reader");
		Name = reader.GetString("name");
		// Interned: the predicate builder compares the column type with the "data" literal by reference.
		columnType = string.Intern(reader.GetString("column_type"));
		Description = EventDefinition.ReadText(reader, "description");
		type = new EventTypeInfo(reader);
	}

	/// <summary>
	/// A filter column of a template or a profiler document.
	/// </summary>
	public ColumnDefinition(XmlEventColumn data)
	{
		Guard.ArgumentNotNull(data, "data");
		Name = data.Name;
		columnType = "data";
		if (data.Type != null)
		{
			type = new EventTypeInfo(data.Type);
		}
	}

	public string Name { get; private set; }

	public string Description { get; private set; }

	public EventTypeInfo GetDataType()
	{
		return type;
	}

	/// <summary>
	/// The column_type of sys.dm_xe_object_columns: "data", "readonly" or "customizable".
	/// </summary>
	public string GetColumnType()
	{
		return columnType;
	}

	void IPredicateDeclaration.ToString(StringBuilder builder)
	{
		builder.Append(Name);
	}
}
