using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Devart.SytaTor.SqlServer.Trace.Template
{
	/// <summary>
	/// Base of the items of a predicate list (predicates and operators) and of predicate sources.
	/// </summary>
	public abstract class XmlBase
	{
	}

	public class XmlPackage
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("id")]
		public Guid Id { get; set; }

		[XmlAttribute("moduleId")]
		public string ModuleId { get; set; }
	}

	/// <summary>
	/// An Extended Events data type, such as package0.uint64.
	/// </summary>
	public class XmlType
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("package")]
		public string PackageName { get; set; }
	}

	/// <summary>
	/// An event with its filter: predicates joined by operators, in the order they are written.
	/// </summary>
	public class XmlEvent
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlElement("package")]
		public XmlPackage Package { get; set; }

		[XmlArray("predicates")]
		[XmlArrayItem("predicate", typeof(XmlPredicate))]
		[XmlArrayItem("operator", typeof(XmlPredicateOperator))]
		public List<XmlBase> Predicates { get; set; } = new List<XmlBase>();
	}

	public class XmlAction
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("package")]
		public string PackageName { get; set; }

		[XmlAttribute("moduleId")]
		public string ModuleId { get; set; }
	}

	/// <summary>
	/// A trace grid column; TypeName is the CLR type name of its values (for Type.GetType).
	/// </summary>
	public class XmlColumn
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("type")]
		public string TypeName { get; set; }
	}

	/// <summary>
	/// A predicate source that is a column of the event.
	/// </summary>
	public class XmlEventColumn : XmlBase
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlElement("type")]
		public XmlType Type { get; set; }
	}

	/// <summary>
	/// A global predicate source (pred_source), such as sqlserver.database_name.
	/// </summary>
	public class XmlPredicateSource : XmlBase
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("package")]
		public string PackageName { get; set; }

		[XmlAttribute("moduleId")]
		public string ModuleId { get; set; }

		[XmlElement("type")]
		public XmlType Type { get; set; }
	}

	/// <summary>
	/// A comparator: a built-in operator (no module id, no type) or a pred_compare of a package.
	/// </summary>
	public class XmlPredicateComparator
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("package")]
		public string PackageName { get; set; }

		[XmlAttribute("moduleId")]
		public string ModuleId { get; set; }

		[XmlElement("type")]
		public XmlType Type { get; set; }
	}

	/// <summary>
	/// "Source Comparator Pattern", for example duration &gt; 1000.
	/// </summary>
	public class XmlPredicate : XmlBase
	{
		[XmlElement("column", typeof(XmlEventColumn))]
		[XmlElement("source", typeof(XmlPredicateSource))]
		public XmlBase Source { get; set; }

		[XmlElement("comparator")]
		public XmlPredicateComparator Comparator { get; set; }

		[XmlElement("pattern")]
		public string Pattern { get; set; }
	}

	/// <summary>
	/// An operator between predicates; Name is a PredicateOperatorName member name (And, Or, Not, AndNot, OrNot).
	/// </summary>
	public class XmlPredicateOperator : XmlBase
	{
		[XmlAttribute("name")]
		public string Name { get; set; }
	}
}
