using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Devart.SytaTor.SqlServer.Trace;
using Devart;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Template;
using EventColumns;
using SqlServerXEvents;

namespace ProfilerPresentation
{
	/// <summary>
	/// The Columns page model: the columns the trace shows, chosen among the columns of the checked
	/// events and the checked actions (read on a background worker).
	/// </summary>
	internal class ColumnSelection : PageLoader
	{
		private readonly List<ColumnInfo> columns;
		private readonly IList<EventColumnItem> columnItems;
		private bool itemsLoaded;

		public ColumnSelection(TraceWizardController presenter)
			: base(presenter)
		{
			columns = new List<ColumnInfo>();
			columnItems = new BindingList<EventColumnItem>();
		}

		/// <summary>
		/// The selected columns, in the order the trace shows them.
		/// </summary>
		public List<ColumnInfo> GetColumns()
		{
			return columns;
		}

		/// <summary>
		/// The columns that can be selected.
		/// </summary>
		public IList<EventColumnItem> GetColumnItems()
		{
			return columnItems;
		}

		/// <summary>
		/// Columns count as chosen only once the Columns page was visited.
		/// </summary>
		public bool HasSelectedColumns()
		{
			return presenter.GetWizard().IsPageVisited("Columns") && columns.Count > 0;
		}

		/// <summary>
		/// Selects the columns a template names.
		/// </summary>
		public void LoadColumns(List<XmlColumn> templateColumns)
		{
			Guard.ArgumentNotNull(templateColumns, "templateColumns");
			columns.Clear();
			foreach (XmlColumn column in templateColumns)
			{
				columns.Add(new ColumnInfo(column.Name, presenter.GetItemFactory()));
			}
		}

		public void UncheckAll()
		{
			columns.Clear();
		}

		/// <summary>
		/// Before execution: once the page listed the available columns, selected columns no longer
		/// available are dropped, and with none left all available columns are taken.
		/// </summary>
		public void ExecutePreCollectColumns()
		{
			if (!itemsLoaded)
			{
				return;
			}
			List<ColumnInfo> available = columnItems.Select(item => (ColumnInfo)item).GroupBy(c => c.GetName()).Select(g => g.First()).ToList();
			columns.RemoveAll(c => !available.Any(a => a.GetName() == c.GetName()));
			if (columns.Count == 0)
			{
				columns.AddRange(available);
			}
		}

		/// <summary>
		/// Reads the columns of the checked events; the checked actions are added as global fields.
		/// </summary>
		public void StartLoading()
		{
			EventDefinition[] events = presenter.GetEventSelection().Events.Where(e => e.Checked).Select(e => (EventDefinition)e).ToArray();
			ActionDescriptor[] actions = presenter.GetActionSelection().Actions.Where(a => a.Checked).Select(a => (ActionDescriptor)a).ToArray();
			RunWorker(Tuple.Create(events, actions));
		}

		protected override object Load(IDataConnection connection, object argument)
		{
			Tuple<EventDefinition[], ActionDescriptor[]> checkedItems = (Tuple<EventDefinition[], ActionDescriptor[]>)argument;
			XEventsMetadataReader reader = new XEventsMetadataReader(connection.ConnectionSupport);
			List<EventColumnItem> items = new List<EventColumnItem>();
			foreach (EventDefinition definition in checkedItems.Item1)
			{
				if (definition.Columns == null)
				{
					reader.LoadColumns(definition);
				}
				items.AddRange(definition.Columns.Where(c => c.GetColumnType() == "data").Select(c => new EventColumnItem(definition, c, presenter.GetItemFactory())));
			}
			items.AddRange(checkedItems.Item2.Select(a => new EventColumnItem(a, presenter.GetItemFactory())));
			return items;
		}

		protected override void OnLoaded(object result)
		{
			columnItems.Clear();
			foreach (EventColumnItem item in (List<EventColumnItem>)result)
			{
				columnItems.Add(item);
			}
			itemsLoaded = true;
		}
	}
}
