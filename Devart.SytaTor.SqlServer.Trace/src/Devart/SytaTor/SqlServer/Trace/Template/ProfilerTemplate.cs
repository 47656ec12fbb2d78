using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Devart.SytaTor.SqlServer.Trace.Template
{
	/// <summary>
	/// A trace template: a file in the TraceTemplates folder. ServerVersion is the version number of
	/// the server band the template is made for (1 marks the legacy default template).
	/// </summary>
	[XmlRoot("template")]
	public class ProfilerTemplate
	{
		private static XmlSerializer serializer;

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("group")]
		public string GroupName { get; set; }

		[XmlAttribute("description")]
		public string Description { get; set; }

		[XmlAttribute("serverVersion")]
		public int ServerVersion { get; set; }

		[XmlElement("session")]
		public XmlSession Session { get; set; } = new XmlSession();

		[XmlArray("columns")]
		[XmlArrayItem("column")]
		public List<XmlColumn> Columns { get; set; } = new List<XmlColumn>();

		/// <summary>
		/// Reads a template. Malformed XML throws InvalidOperationException with the XmlException inside.
		/// </summary>
		public static ProfilerTemplate Load(Stream stream)
		{
			if (serializer == null)
				serializer = new XmlSerializer(typeof(ProfilerTemplate));
			return (ProfilerTemplate)serializer.Deserialize(stream);
		}
	}

	/// <summary>
	/// The events (with their filter predicates) and actions of a template or a profiler document.
	/// </summary>
	public class XmlSession
	{
		[XmlArray("events")]
		[XmlArrayItem("event")]
		public List<XmlEvent> Events { get; set; } = new List<XmlEvent>();

		[XmlArray("actions")]
		[XmlArrayItem("action")]
		public List<XmlAction> Actions { get; set; } = new List<XmlAction>();
	}
}
