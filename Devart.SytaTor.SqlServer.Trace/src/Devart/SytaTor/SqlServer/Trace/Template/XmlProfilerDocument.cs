using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Devart.SytaTor.SqlServer.Trace.Template
{
	/// <summary>
	/// The "document" element of a profiler project file (*.ssp). The connection and the file
	/// version are written and read beside it by ProfilerDocumentSerializer.
	/// </summary>
	[XmlRoot("document")]
	public class XmlProfilerDocument
	{
		[XmlIgnore]
		public string Version { get; set; }

		[XmlIgnore]
		public ConnectionSerializer ConnectionModel { get; set; }

		[XmlElement("session")]
		public XmlSession Session { get; set; } = new XmlSession();

		[XmlArray("columns")]
		[XmlArrayItem("column")]
		public List<XmlColumn> Columns { get; set; } = new List<XmlColumn>();

		[XmlElement("sessionSettings")]
		public XmlSessionSettings SessionSettings { get; set; } = new XmlSessionSettings();

		[XmlElement("stopSessionSettings")]
		public XmlStopSessionSettings StopSessionSettings { get; set; } = new XmlStopSessionSettings();

		/// <summary>
		/// Null when the trace is not saved to a file.
		/// </summary>
		[XmlElement("traceFile")]
		public XmlTraceFile TraceFile { get; set; }
	}

	/// <summary>
	/// The event file target settings of the session.
	/// </summary>
	public class XmlSessionSettings
	{
		[XmlAttribute("maxFileSize")]
		public int MaxFileSize { get; set; }

		[XmlAttribute("rolloverFileEnabled")]
		public bool RolloverFileEnabled { get; set; }

		[XmlAttribute("maxRolloverFiles")]
		public int MaxRolloverFiles { get; set; }
	}

	public class XmlStopSessionSettings
	{
		[XmlAttribute("enabled")]
		public bool StopTraceEnabled { get; set; }

		[XmlAttribute("at")]
		public DateTime StopTraceAt { get; set; }
	}

	public class XmlTraceFile
	{
		[XmlAttribute("fileName")]
		public string FileName { get; set; }
	}
}
