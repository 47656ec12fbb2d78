using System.Xml;

namespace Devart.SytaTor.SqlServer.Trace.Template
{
	/// <summary>
	/// The connection a profiler project was made with.
	/// </summary>
	public class ConnectionModel
	{
		public string ConnectionString { get; set; }
	}

	/// <summary>
	/// Turns a connection string into a ConnectionModel; the provider's service container serves it.
	/// </summary>
	public interface IConnectionModelBuilder
	{
		void SetConnectionString(string connectionString);

		ConnectionModel Build();
	}

	/// <summary>
	/// The SQL Server provider's IConnectionModelBuilder.
	/// </summary>
	public class ConnectionModelBuilder : IConnectionModelBuilder
	{
		private string connectionString;

		public void SetConnectionString(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public ConnectionModel Build()
		{
			return new ConnectionModel { ConnectionString = connectionString };
		}
	}

	/// <summary>
	/// Writes and reads the "connection" element of a profiler project file: &lt;connection string="..." /&gt;
	/// (the start page reads the server of a recent project from that attribute).
	/// </summary>
	public class ConnectionSerializer
	{
		public ConnectionSerializer()
		{
		}

		public ConnectionSerializer(ConnectionModel model)
		{
			Model = model;
		}

		public ConnectionModel Model { get; private set; }

		/// <summary>
		/// Writes the attributes of the element that the caller has opened.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("string", Model.ConnectionString);
		}

		/// <summary>
		/// Reads the "connection" element the reader is on and moves past its end.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();
			Model = new ConnectionModel { ConnectionString = reader.GetAttribute("string") };
			reader.Skip();
		}
	}
}
