using System;
using System.IO;
using System.Linq;
using System.Text;
using Ahkm;
using Devart.Shell;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Template;
using Xunit;

namespace SytaTor.Tests
{
	public class ProfilerDocumentSerializerTests
	{
		private static XmlProfilerDocument CreateDocument()
		{
			var document = new XmlProfilerDocument();
			document.ConnectionModel = new ConnectionSerializer(new ConnectionModel { ConnectionString = "Data Source=srv;Initial Catalog=db" });
			var xmlEvent = new XmlEvent { Name = "sql_batch_completed", Package = new XmlPackage { Name = "sqlserver", Id = Guid.NewGuid(), ModuleId = "m1" } };
			xmlEvent.Predicates.Add(new XmlPredicate
			{
				Source = new XmlEventColumn { Name = "duration", Type = new XmlType { Name = "uint64", PackageName = "package0" } },
				Comparator = new XmlPredicateComparator { Name = ">" },
				Pattern = "1000"
			});
			xmlEvent.Predicates.Add(new XmlPredicateOperator { Name = "And" });
			xmlEvent.Predicates.Add(new XmlPredicate
			{
				Source = new XmlPredicateSource { Name = "database_name", PackageName = "sqlserver", ModuleId = "m1", Type = new XmlType { Name = "unicode_string", PackageName = "package0" } },
				Comparator = new XmlPredicateComparator { Name = "equal_unicode_string", PackageName = "package0", ModuleId = "m0" },
				Pattern = "db"
			});
			document.Session.Events.Add(xmlEvent);
			document.Session.Actions.Add(new XmlAction { Name = "sql_text", PackageName = "sqlserver", ModuleId = "m1" });
			document.Columns.Add(new XmlColumn { Name = "TextData", TypeName = typeof(string).FullName });
			document.SessionSettings = new XmlSessionSettings { MaxFileSize = 5, RolloverFileEnabled = true, MaxRolloverFiles = 3 };
			document.StopSessionSettings = new XmlStopSessionSettings { StopTraceEnabled = true, StopTraceAt = new DateTime(2030, 1, 2, 3, 4, 5) };
			document.TraceFile = new XmlTraceFile { FileName = "trace.pdtf" };
			return document;
		}

		private static MemoryStream Save(XmlProfilerDocument document)
		{
			var stream = new MemoryStream();
			ProfilerDocumentSerializer.Instance.Save(stream, document);
			return new MemoryStream(stream.ToArray());
		}

		[Fact]
		public void SaveThenLoadKeepsTheDocument()
		{
			var loaded = ProfilerDocumentSerializer.Instance.Load(Save(CreateDocument()));

			var xmlEvent = loaded.Session.Events.Single();
			Assert.Equal("sql_batch_completed", xmlEvent.Name);
			Assert.Equal("sqlserver", xmlEvent.Package.Name);
			Assert.Equal(new[] { typeof(XmlPredicate), typeof(XmlPredicateOperator), typeof(XmlPredicate) }, xmlEvent.Predicates.Select(p => p.GetType()));
			var first = (XmlPredicate)xmlEvent.Predicates[0];
			Assert.Equal("duration", Assert.IsType<XmlEventColumn>(first.Source).Name);
			Assert.Equal("1000", first.Pattern);
			var last = (XmlPredicate)xmlEvent.Predicates[2];
			Assert.Equal("unicode_string", Assert.IsType<XmlPredicateSource>(last.Source).Type.Name);
			Assert.Equal("m0", last.Comparator.ModuleId);
			Assert.Equal("sql_text", loaded.Session.Actions.Single().Name);
			Assert.Equal("System.String", loaded.Columns.Single().TypeName);
			Assert.Equal(3, loaded.SessionSettings.MaxRolloverFiles);
			Assert.True(loaded.StopSessionSettings.StopTraceEnabled);
			Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5), loaded.StopSessionSettings.StopTraceAt);
			Assert.Equal("trace.pdtf", loaded.TraceFile.FileName);
		}

		[Fact]
		public void SaveWritesTheVersionAndTheConnection()
		{
			var loaded = ProfilerDocumentSerializer.Instance.Load(Save(CreateDocument()));

			Assert.Equal("1.0", loaded.Version);
			Assert.Equal("Data Source=srv;Initial Catalog=db", loaded.ConnectionModel.Model.ConnectionString);
		}

		[Fact]
		public void FileWithoutVersionIsReadWithTheLegacyConnectionReader()
		{
			RegisterConnectionModelBuilder();
			// The legacy reader finds the connection wherever it is, here inside the document.
			var xml = "<SerializationModel><document><connection string=\"Data Source=old;Initial Catalog=db\" />"
				+ "<session><events /><actions /></session></document></SerializationModel>";

			var loaded = ProfilerDocumentSerializer.Instance.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

			Assert.True(string.IsNullOrEmpty(loaded.Version));
			Assert.Equal("Data Source=old;Initial Catalog=db", loaded.ConnectionModel.Model.ConnectionString);
			Assert.Empty(loaded.Session.Events);
			Assert.Null(loaded.TraceFile);
		}

		private static void RegisterConnectionModelBuilder()
		{
			ServiceManager.GetContainer(Constants.SqlProviderId).Register<IConnectionModelBuilder>(new ConnectionModelBuilder());
		}
	}
}
