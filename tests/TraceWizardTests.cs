using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Devart.SytaTor.SqlServer.Trace;
using Devart.Shell;
using Devart.SytaTor;
using Devart.SytaTor.Common.SqlServer;
using Devart.SytaTor.SqlServer;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.SytaTor.SqlServer.Trace.Views;
using EventLog;
using ProfilerPresentation;
using SqlServerXEvents;
using TraceProfiler.Wizard;
using Xunit;

namespace SytaTor.Tests
{
	/// <summary>
	/// The trace wizard's pages behind the licence check: the wizard is built (its licence check
	/// refuses) and its pages and controller are driven without showing or executing it.
	/// </summary>
	public class TraceWizardTests
	{
		private const string ConnectionString = "Data Source=WizardTests;Initial Catalog=master;Application Name=WizardTests";

		private FilterSourceItem source;

		private ComparatorItem comparator;

		private static IDataConnection Connect()
		{
			return SytaTorUtils.CreateConnection(Constants.SqlProviderId, Guid.NewGuid(), "WizardTests", null, ConnectionString, null,
				ConnectionCreationOptions.SuppressConnectionEvents, true);
		}

		private static TraceProfilerWizard CreateWizard(bool open = true)
		{
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			IDataConnection connection = Connect();
			if (open)
			{
				connection.ConnectionSupport.Open();
			}
			return new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId), connection, null);
		}

		/// <summary>
		/// Shows a page and pumps the messages until its model has loaded.
		/// </summary>
		private static void Enter(TraceProfilerWizard wizard, string pageId)
		{
			wizard.ShowPage(pageId, true);
			Wait(() => !wizard.Data.HasUnsavedChanges());
		}

		private static void Wait(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Application.DoEvents();
			Assert.True(done());
		}

		/// <summary>
		/// A wizard (not opened) whose event list holds the given catalog events, checked, and the
		/// source and comparator of "sqlserver.database_name = pattern" rows.
		/// </summary>
		private TraceProfilerWizard FilterWizard(params string[] names)
		{
			TraceProfilerWizard wizard = CreateWizard(false);
			XEventsMetadataReader reader = new XEventsMetadataReader(Connect().ConnectionSupport);
			foreach (string name in names)
			{
				EventItem item = new EventItem(reader.GetEvents().First(e => e.Name == name), wizard.Data.GetItemFactory());
				item.Checked = true;
				wizard.Data.GetEventSelection().Events.Add(item);
			}
			source = new FilterSourceItem(reader.GetPredicateSources().First(p => p.Name == "database_name"), wizard.Data.GetItemFactory());
			comparator = new ComparatorItem(reader.GetPredicateComparers().First(c => c.Name == "="), wizard.Data.GetItemFactory());
			return wizard;
		}

		private EventFilter AddRow(TraceProfilerWizard wizard, EventItem item, FilterOperator filterOperator, string pattern)
		{
			EventFilter row = new EventFilter { Event = item, Operator = filterOperator, Source = source, Comparator = comparator, Pattern = pattern };
			wizard.Data.GetFilterSelection().GetFilterRows().Add(row);
			return row;
		}

		private static string Predicate(EventItem item)
		{
			PredicateExpression predicate = ((EventDefinition)item).GetPredicates();
			return predicate == null ? null : predicate.ToString();
		}

		private static string DatabaseIs(string pattern)
		{
			return "sqlserver.database_name = N'" + pattern + "'";
		}

		private static ProfilerTemplate Template(TraceProfilerWizard wizard, string name)
		{
			return (ProfilerTemplate)wizard.Data.GetTraceSettings().GetTraceTemplates().First(t => t.Name == name && t.GetServerVersionNumber() >= 13000000);
		}

		/// <summary>
		/// The grid of a page's view, the view's and the grid's handles created as when the wizard shows them.
		/// </summary>
		private static DataGridView Grid(TraceProfilerWizard wizard, string pageId)
		{
			Control view = (Control)wizard.GetPageView(pageId);
			IntPtr handle = view.Handle;
			DataGridView grid = view.Controls.OfType<DataGridView>().Single();
			handle = grid.Handle;
			return grid;
		}

		[Fact]
		public void LicenceRefusalKeepsTheWizardFromShowingAndExecuting()
		{
			TraceProfilerWizard wizard = CreateWizard(false);

			Assert.False(wizard.IsLicensed);
			Assert.Equal(DialogResult.Cancel, wizard.ShowWizard());
			Assert.False(wizard.Execute());
			Assert.Equal(MessageBoxIcon.Warning, ServiceManager.Messages.LastIcon);
		}

		[Fact]
		public void GeneralPageListsTheTemplatesOfTheServerBandAndLoadsTheLegacyTemplate()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");

			var templates = wizard.Data.GetTraceSettings().GetTemplatesForCurrentServer();
			Assert.NotEmpty(templates);
			Assert.All(templates, t => Assert.InRange(t.GetServerVersionNumber(), 13000000, 13999999));
			Assert.Equal(1, wizard.Data.GetTraceSettings().GetLegacyTemplate().ServerVersion);
			// Without a launch model the legacy template's events are put in the (not yet loaded) list, checked.
			Assert.NotEmpty(wizard.Data.GetEventSelection().Events);
			Assert.All(wizard.Data.GetEventSelection().Events, e => Assert.True(e.Checked));

			// An open server without Extended Events has no version band: no template is applied.
			var settings = wizard.Data.GetTraceSettings();
			settings.SetConnection(new StudioTests.OldServer());
			settings.UseTemplate = true;
			settings.SetSelectedTemplate(templates[0]);
			settings.ApplySelectedTemplate();
			Assert.Same(templates[0], settings.GetSelectedTemplate());
		}

		[Fact]
		public void GeneralPageChecksTheTraceFileOneProblemAtATime()
		{
			TraceProfilerWizard wizard = CreateWizard(false);
			var settings = wizard.Data.GetTraceSettings();
			string folder = Path.Combine(Path.GetTempPath(), "WizardTests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "taken.pdtf"));
			try
			{
				Action<string, string> check = (file, expected) =>
				{
					settings.TraceFileName = file;
					settings.ValidateTraceFile();
					Assert.Equal(expected, settings.TraceFileErrorText);
				};
				check(" ", SqlTraceSR.ChooseTraceFile);
				check("trace\0.txt", SqlTraceSR.WarningTextInvalidChars);
				check(Path.Combine(folder, "trace.txt"), string.Format(SqlTraceSR.WarningTextSpecifyName, ".pdtf"));
				check(Path.Combine(folder, "missing", "trace.pdtf"), SqlTraceSR.WarningTextDirectoryNotExists);
				// A folder already holds the name, so no file can be made there.
				check(Path.Combine(folder, "taken.pdtf"), SqlTraceSR.NoPermissionToWriteCreateFile);
				check(Path.Combine(folder, "trace.pdtf"), string.Empty);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void EventsPageLoadsTheCatalogKeepsTicksAndShowsOnlyCheckedOnes()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Events");
			EventSelection selection = wizard.Data.GetEventSelection();

			Assert.True(selection.IsLoaded());
			Assert.Contains(selection.Events, e => e.SystemName == "wait_info");
			// The legacy template's events stay checked after the catalog replaced the list.
			Assert.True(selection.HasSelectedEvents());
			selection.UncheckAll();
			selection.Events.First(e => e.SystemName == "wait_info").Checked = true;
			EventsView view = (EventsView)selection.GetView();
			view.Controls.OfType<CheckBox>().Single().Checked = true;
			DataGridView grid = view.Controls.OfType<DataGridView>().Single();
			Assert.Equal(new[] { "wait_info" }, ((System.Collections.IEnumerable)grid.DataSource).Cast<EventItem>().Select(e => e.SystemName));
		}

		[Fact]
		public void ActionsPageKeepsTicksAcrossAReloadAndSyncsWithTheTemplate()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Actions");
			var actions = wizard.Data.GetActionSelection();
			Assert.NotEmpty(actions.Actions);
			actions.UncheckAll();
			actions.Actions.First(a => a.GetActionName() == "sql_text").Checked = true;

			IDataConnection other = Connect();
			wizard.Data.GetTraceSettings().SetConnection(other);
			Assert.True(actions.NeedsReload());
			Enter(wizard, "Actions");
			Assert.Equal(new[] { "sql_text" }, actions.Actions.Where(a => a.Checked).Select(a => a.GetActionName()));

			var settings = wizard.Data.GetTraceSettings();
			settings.UseTemplate = true;
			settings.SetSelectedTemplate(settings.GetTraceTemplates().First(t => t.Name == "Standard" && t.GetServerVersionNumber() >= 13000000));
			actions.SyncCheckedActions();
			Assert.Equal(((ProfilerTemplate)settings.GetSelectedTemplate()).Session.Actions.Select(a => a.Name).OrderBy(n => n), actions.Actions.Where(a => a.Checked).Select(a => a.GetActionName()).OrderBy(n => n));
		}

		[Fact]
		public void LoadFromTemplateReportsAnActionTheServerLacks()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Events");
			Enter(wizard, "Actions");
			ProfilerTemplate template = Template(wizard, "Standard");
			template.Session.Actions[0].Name = "no_such_action";

			InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => wizard.Data.LoadFromTemplate(template));
			Assert.Contains("no_such_action", error.Message);
		}

		[Fact]
		public void FiltersPageBuildsTemplateRowsAndValidatesFirstAndLaterRows()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Events");
			wizard.Data.LoadFromTemplate(Template(wizard, "Standard"));
			var filters = wizard.Data.GetFilterSelection();
			EventFilter row = filters.GetFilterRows().Single();
			Assert.Equal("sql_batch_completed", row.Event.SystemName);
			Assert.Equal("tempdb", row.Pattern);
			Enter(wizard, "Filters");
			string caption;
			string text;
			Assert.True(filters.TryValidateFilter(row, out caption, out text));

			// A first row may carry only NOT.
			row.Operator = new FilterOperator(PredicateOperatorName.And);
			Assert.False(filters.TryValidateFilter(row, out caption, out text));
			Assert.Equal("Operator", caption);
			row.Operator = FilterOperator.Empty;
			// A later row of the same event needs an operator joining it to the one before.
			EventFilter later = new EventFilter { Event = row.Event, Operator = FilterOperator.Empty, Source = row.Source, Comparator = row.Comparator, Pattern = "master" };
			filters.GetFilterRows().Add(later);
			Assert.False(filters.TryValidateFilter(later, out caption, out text));
			Assert.False(filters.AreFiltersValid());
			later.Operator = new FilterOperator(PredicateOperatorName.Or);
			Assert.True(filters.TryValidateFilter(later, out caption, out text));
			// An all-events row after an event's row is not the first row of the grid.
			EventFilter all = new EventFilter { Event = EventItem.AnyEvent, Operator = FilterOperator.Empty, Source = row.Source, Comparator = row.Comparator, Pattern = "x" };
			filters.GetFilterRows().Add(all);
			Assert.False(filters.TryValidateFilter(all, out caption, out text));

			// Another connection reloads the page's lists, and the rows, the all-events one too, are bound to them.
			wizard.Data.GetTraceSettings().SetConnection(Connect());
			Enter(wizard, "Filters");
			Assert.Equal(new[] { row, later, all }, filters.GetFilterRows());
			Assert.Contains(all.Source, filters.GetSourceItems());
		}

		[Fact]
		public void FiltersPageLoadsATemplatesRowsWithItsViewCreated()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Grid(wizard, "Filters");
			Enter(wizard, "General");
			Enter(wizard, "Events");
			Enter(wizard, "Filters");
			Enter(wizard, "General");
			var settings = wizard.Data.GetTraceSettings();
			settings.UseTemplate = true;
			settings.SetSelectedTemplate(settings.GetTraceTemplates().Single(t => t.Name == "Long Queries"));
			// Leaving the General page applies the template while the Filters grid is bound.
			Enter(wizard, "Filters");

			Assert.Equal(new[] { "sql_batch_completed", "rpc_completed" }, wizard.Data.GetFilterSelection().GetFilterRows().Select(r => r.Event.SystemName));
			Assert.Equal(3, wizard.Data.GetActionSelection().Actions.Count(a => a.Checked));
			Assert.Equal(6, wizard.Data.GetColumnSelection().GetColumns().Count);
			Assert.False(wizard.Data.IsMonitorActive());
		}

		[Fact]
		public void FiltersPageRowFieldListOffersTheEventsColumns()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Events");
			wizard.Data.LoadFromTemplate(Template(wizard, "Long Queries"));
			DataGridView grid = Grid(wizard, "Filters");
			Enter(wizard, "Filters");
			var filters = wizard.Data.GetFilterSelection();
			EventFilter row = filters.GetFilterRows()[0];
			// The first row's Field cell opens its list.
			grid.CurrentCell = grid[2, 0];
			grid.BeginEdit(false);
			FilterSourceItem[] fields = ((System.Collections.IEnumerable)((ComboBox)grid.EditingControl).DataSource).Cast<FilterSourceItem>().ToArray();

			// The template's event field and the predicate sources are listed.
			Assert.Contains(fields, f => f.Name == row.Source.Name);
			Assert.Contains(fields, f => (PredicateSource)f != null && f.Name == "Database Name");
			row.Source = fields.Single(f => f.Name == "Duration");
			row.Comparator = filters.GetComparatorItems().Single(c => c.Name == ">=");
			row.Pattern = "1000";
			wizard.Data.BuildModel();
			Assert.Equal("(duration >= (1000))", Predicate(row.Event));
		}

		[Fact]
		public void FiltersPageChecksTheRowsAgainAfterADelete()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Events");
			wizard.Data.LoadFromTemplate(Template(wizard, "Standard"));
			var filters = wizard.Data.GetFilterSelection();
			EventFilter first = filters.GetFilterRows().Single();
			EventFilter later = new EventFilter { Event = first.Event, Operator = new FilterOperator(PredicateOperatorName.And), Source = first.Source, Comparator = first.Comparator, Pattern = "master" };
			filters.GetFilterRows().Add(later);
			DataGridView grid = Grid(wizard, "Filters");
			Enter(wizard, "Filters");
			string caption;
			string text;
			Assert.True(filters.TryValidateFilter(later, out caption, out text));

			// The grid's Delete key removes the row through its binding.
			grid.BindingContext[grid.DataSource].RemoveAt(0);
			Assert.Equal(new[] { later }, filters.GetFilterRows());
			Assert.False(filters.AreFiltersValid());
			Assert.False(wizard.MoveNext());
		}

		[Fact]
		public void BuildModelWithoutAnAllEventsRowGivesEachEventOnlyItsOwnRows()
		{
			TraceProfilerWizard wizard = FilterWizard("sql_batch_starting", "sql_batch_completed", "wait_info");
			EventItem[] events = wizard.Data.GetEventSelection().Events.ToArray();
			events[2].Checked = false;
			AddRow(wizard, events[0], null, "a");
			AddRow(wizard, events[0], new FilterOperator(PredicateOperatorName.And), "b");
			AddRow(wizard, events[2], null, "c");

			TraceLoadResult result = wizard.Data.BuildModel();
			Assert.Equal(new[] { "sql_batch_starting", "sql_batch_completed" }, result.Events.Select(e => e.Name));
			Assert.Equal("(" + DatabaseIs("a") + " AND " + DatabaseIs("b") + ")", Predicate(events[0]));
			Assert.Null(Predicate(events[1]));
			// The unchecked event's rows still set its filter, though it is left out of the session.
			Assert.Equal("(" + DatabaseIs("c") + ")", Predicate(events[2]));
		}

		[Fact]
		public void BuildModelGivesEveryCheckedEventItsOwnCopyOfTheAllEventsRows()
		{
			TraceProfilerWizard wizard = FilterWizard("sql_batch_starting", "sql_batch_completed", "wait_info");
			EventItem[] events = wizard.Data.GetEventSelection().Events.ToArray();
			events[2].Checked = false;
			AddRow(wizard, EventItem.AnyEvent, null, "x");
			AddRow(wizard, EventItem.AnyEvent, new FilterOperator(PredicateOperatorName.Or), "y");

			wizard.Data.BuildModel();
			Assert.Equal("(" + DatabaseIs("x") + " OR " + DatabaseIs("y") + ")", Predicate(events[0]));
			Assert.Equal(Predicate(events[0]), Predicate(events[1]));
			Assert.NotSame(((EventDefinition)events[0]).GetPredicates(), ((EventDefinition)events[1]).GetPredicates());
			Assert.Null(Predicate(events[2]));
		}

		[Fact]
		public void BuildModelJoinsTheAllEventsRowsWithEachEventsOwnRows()
		{
			TraceProfilerWizard wizard = FilterWizard("sql_batch_starting", "sql_batch_completed");
			EventItem[] events = wizard.Data.GetEventSelection().Events.ToArray();
			// The all-events row leads without an operator (the empty one of the grid): it goes first,
			// and the event's own row joins it with its operator.
			AddRow(wizard, EventItem.AnyEvent, FilterOperator.Empty, "x");
			AddRow(wizard, events[0], new FilterOperator(PredicateOperatorName.And), "a");
			wizard.Data.BuildModel();
			Assert.Equal("(" + DatabaseIs("x") + " AND " + DatabaseIs("a") + ")", Predicate(events[0]));
			// A checked event without rows of its own gets the all-events rows alone.
			Assert.Equal("(" + DatabaseIs("x") + ")", Predicate(events[1]));

			// After an event's row the all-events row carries the operator: the event's rows go first.
			// The event without rows gets a valid copy, and the row keeps its operator for the next build.
			wizard.Data.GetFilterSelection().GetFilterRows().Clear();
			AddRow(wizard, events[0], null, "a");
			EventFilter common = AddRow(wizard, EventItem.AnyEvent, new FilterOperator(PredicateOperatorName.Or), "x");
			wizard.Data.BuildModel();
			wizard.Data.BuildModel();
			Assert.Equal("(" + DatabaseIs("a") + " OR " + DatabaseIs("x") + ")", Predicate(events[0]));
			Assert.Equal("(" + DatabaseIs("x") + ")", Predicate(events[1]));
			Assert.True(FilterOperator.IsSet(common.Operator));
		}

		[Fact]
		public void FilterRowOperatorsLeadWithNotOnlyAndComeBackFromTheSession()
		{
			TraceProfilerWizard wizard = FilterWizard("sql_batch_completed");
			EventItem item = wizard.Data.GetEventSelection().Events.Single();
			var filters = wizard.Data.GetFilterSelection();
			string caption;
			string text;
			EventFilter first = AddRow(wizard, item, new FilterOperator(PredicateOperatorName.Not), "a");
			EventFilter later = AddRow(wizard, item, new FilterOperator(PredicateOperatorName.Not), "b");
			Assert.True(filters.TryValidateFilter(first, out caption, out text));
			// NOT alone does not join a row to the one before.
			Assert.False(filters.TryValidateFilter(later, out caption, out text));
			Assert.Equal("Operator", caption);
			later.Operator = new FilterOperator(PredicateOperatorName.AndNot);
			Assert.True(filters.TryValidateFilter(later, out caption, out text));

			TraceLoadResult result = wizard.Data.BuildModel();
			Assert.Equal("(NOT " + DatabaseIs("a") + " AND NOT " + DatabaseIs("b") + ")", Predicate(item));
			// Reopened on the session, each operator is put back on the row it leads.
			result.SetConnection(new ConnectionModel { ConnectionString = ConnectionString });
			TraceProfilerWizard reopened = CreateWizard(false);
			reopened.Data.LoadFromModel(new TraceLaunchArgs(result, wizard.Data));
			Assert.Equal(new[] { "NOT a", "AND NOT b" }, reopened.Data.GetFilterSelection().GetFilterRows().Select(r => r.Operator + " " + r.Pattern));

			// Behind an all-events row the event's first row is a later row and needs a joining operator.
			filters.GetFilterRows().Insert(0, new EventFilter { Event = EventItem.AnyEvent, Source = source, Comparator = comparator, Pattern = "x" });
			Assert.False(filters.TryValidateFilter(first, out caption, out text));
			Assert.True(filters.TryValidateFilter(filters.GetFilterRows()[0], out caption, out text));
		}

		[Fact]
		public void ColumnsPageListsTheCheckedEventsColumnsAndGlobalFields()
		{
			TraceProfilerWizard wizard = CreateWizard();
			Enter(wizard, "General");
			Enter(wizard, "Events");
			Enter(wizard, "Actions");
			wizard.Data.LoadFromTemplate(Template(wizard, "Standard"));
			Enter(wizard, "Columns");
			ColumnSelection columns = wizard.Data.GetColumnSelection();

			Assert.Contains(columns.GetColumnItems(), c => !c.IsActionSource() && c.GetName() == "batch_text");
			Assert.Contains(columns.GetColumnItems(), c => c.IsActionSource() && c.GetName() == "session_id");
			// The template's columns are the selected ones, ticked in the view's list.
			Assert.True(columns.HasSelectedColumns());
			CheckedListBox list = ((ColumnsView)columns.GetView()).Controls.OfType<CheckedListBox>().Single();
			Assert.Contains(list.CheckedItems.Cast<EventColumns.EventColumnItem>(), c => c.GetName() == "batch_text");
			Assert.Contains("Sql Batch Completed: Batch Text", list.Items.Cast<object>().Select(list.GetItemText));
			Assert.Contains("Session Id (global field)", list.Items.Cast<object>().Select(list.GetItemText));
		}
	}
}
