using System;
using System.IO;
using System.Linq;
using System.Text;
using Devart.SytaTor.SqlServer.Trace;
using Devart.Shell;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer;
using Devart.SytaTor.SqlServer.Trace.Template;
using TraceProfiler.Wizard;
using Xunit;

namespace SytaTor.Tests
{
	public class ProfilerProjectTests
	{
		private static XmlProfilerDocument CreateDocument(DateTime stopAt)
		{
			XmlProfilerDocument document = new XmlProfilerDocument();
			document.ConnectionModel = new ConnectionSerializer(new ConnectionModel { ConnectionString = "Data Source=ProjectTests;Initial Catalog=master" });
			XmlEvent xmlEvent = new XmlEvent { Name = "sql_batch_completed", Package = new XmlPackage { Name = "sqlserver", Id = Guid.NewGuid(), ModuleId = "m1" } };
			xmlEvent.Predicates.Add(new XmlPredicate
			{
				Source = new XmlEventColumn { Name = "duration", Type = new XmlType { Name = "uint64", PackageName = "package0" } },
				Comparator = new XmlPredicateComparator { Name = ">" },
				Pattern = "1000"
			});
			xmlEvent.Predicates.Add(new XmlPredicateOperator { Name = "AndNot" });
			xmlEvent.Predicates.Add(new XmlPredicate
			{
				Source = new XmlPredicateSource { Name = "database_name", PackageName = "sqlserver", ModuleId = "m1", Type = new XmlType { Name = "unicode_string", PackageName = "package0" } },
				Comparator = new XmlPredicateComparator { Name = "equal_unicode_string", PackageName = "package0", ModuleId = "m0" },
				Pattern = "tempdb"
			});
			document.Session.Events.Add(xmlEvent);
			document.Session.Actions.Add(new XmlAction { Name = "sql_text", PackageName = "sqlserver", ModuleId = "m1" });
			document.Columns.Add(new XmlColumn { Name = "duration", TypeName = typeof(long).FullName });
			document.SessionSettings = new XmlSessionSettings { MaxFileSize = 7, RolloverFileEnabled = true, MaxRolloverFiles = 4 };
			document.StopSessionSettings = new XmlStopSessionSettings { StopTraceEnabled = true, StopTraceAt = stopAt };
			document.TraceFile = new XmlTraceFile { FileName = "trace.pdtf" };
			return document;
		}

		private static MemoryStream Save(XmlProfilerDocument document)
		{
			MemoryStream stream = new MemoryStream();
			ProfilerDocumentSerializer.Instance.Save(stream, document);
			return new MemoryStream(stream.ToArray());
		}

		private static TraceLaunchArgs Open(XmlProfilerDocument document)
		{
			return TraceDocument.OpenProject(Save(document));
		}

		[Fact]
		public void SavedProjectOpensWithTheSameSessionAndSettings()
		{
			DateTime stopAt = DateTime.Now.AddDays(1);
			TraceLaunchArgs first = Open(CreateDocument(stopAt));

			TraceLaunchArgs second = Open(TraceDocument.CreateProject(first.GetSession(), first));

			EventDefinition eventDefinition = second.GetSession().Events.Single();
			Assert.Equal("sqlserver.sql_batch_completed", eventDefinition.GetPackage().Name + "." + eventDefinition.Name);
			Assert.Equal("(duration > (1000) AND NOT [m0].package0.equal_unicode_string([m1].sqlserver.database_name,N'tempdb'))", eventDefinition.GetPredicates().ToString());
			Assert.Equal("sql_text", second.GetSession().Actions.Single().Name);
			Assert.Equal(typeof(long), second.GetColumns()["duration"]);
			Assert.Equal(new[] { 7, 4 }, new[] { second.SessionSettings.MaxFileSize, second.SessionSettings.MaxRolloverFiles });
			Assert.True(second.SessionSettings.RolloverFileEnabled);
			Assert.True(second.StopTraceEnabled);
			Assert.Equal(stopAt, second.StopTraceAt);
			Assert.Equal("trace.pdtf", second.GetTraceFileName());
			Assert.Equal("Data Source=ProjectTests;Initial Catalog=master", second.GetSession().GetConnection().ConnectionString);
		}

		[Fact]
		public void SaveWritesTheVersion()
		{
			XmlProfilerDocument loaded = ProfilerDocumentSerializer.Instance.Load(Save(CreateDocument(DateTime.Now)));

			Assert.Equal("1.0", loaded.Version);
		}

		[Fact]
		public void FileWithoutVersionIsReadWithTheLegacyConnectionReader()
		{
			ServiceManager.GetContainer(Constants.SqlProviderId).Register<IConnectionModelBuilder>(new ConnectionModelBuilder());
			// The legacy reader finds the connection wherever it is, here inside the document.
			string xml = "<SerializationModel><document><connection string=\"Data Source=old;Initial Catalog=db\" />"
				+ "<session><events /><actions /></session></document></SerializationModel>";

			XmlProfilerDocument loaded = ProfilerDocumentSerializer.Instance.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

			Assert.True(string.IsNullOrEmpty(loaded.Version));
			Assert.Equal("Data Source=old;Initial Catalog=db", loaded.ConnectionModel.Model.ConnectionString);
			Assert.Empty(loaded.Session.Events);
			Assert.Null(loaded.TraceFile);
		}

		[Fact]
		public void StopTimeInThePastTurnsStopOff()
		{
			TraceLaunchArgs model = Open(CreateDocument(DateTime.Now.AddDays(-1)));

			Assert.False(model.StopTraceEnabled);
		}

		[Fact]
		public void ShellOpenFileReopensTheProjectAsItsTraceDocument()
		{
			ServiceManager.Reset();
			ServiceManager.Features.Available.Add("EventsProfiler");
			SytaTorProduct.Load();
			string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ssp");
			File.WriteAllBytes(fileName, Save(CreateDocument(DateTime.Now.AddDays(1))).ToArray());
			try
			{
				ServiceManager.UIShell.OpenEditor(fileName, null, Guid.Empty, null, null, null, true);

				TraceDocument document = Assert.IsType<TraceDocument>(ServiceManager.Documents.ActiveDocument);
				Assert.Equal(fileName, document.Moniker);
				Assert.False(document.IsNew);
				Assert.Equal("sql_batch_completed", document.GetSettings().GetSession().Events.Single().Name);
				Assert.Null(document.ViewControl);
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		[Fact]
		public void WizardReopensFromTheProject()
		{
			TraceLaunchArgs model = Open(CreateDocument(DateTime.Now.AddDays(1)));
			TraceProfilerWizard wizard = new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId), null, model);

			wizard.Data.LoadFromModel(model);

			Assert.Equal("ProjectTests", wizard.Data.GetDataConnection().ConnectionSupport.ConnectionString.Split(';')[0].Split('=')[1]);
			Assert.True(wizard.Data.GetEventSelection().Events.Single().Checked);
			var rows = wizard.Data.GetFilterSelection().GetFilterRows();
			Assert.Equal(2, rows.Count);
			Assert.Equal("AND NOT", rows[1].Operator.ToString());
			Assert.Equal("tempdb", rows[1].Pattern);
			Assert.True(wizard.Data.GetActionSelection().Actions.Single().Checked);
			Assert.Equal("trace.pdtf", wizard.Data.GetTraceSettings().TraceFileName);
			Assert.Equal(4, wizard.Data.GetTraceSettings().MaxRolloverFiles);
			Assert.True(wizard.Data.GetEventSelection().ShowOnlyCheckedEvents);
		}
	}
}
