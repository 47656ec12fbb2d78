// Stand-in for DevExpress (grid views, splash form, MVVM view model base): small replacements on WinForms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraGrid
{
	/// <summary>The grid control a view shows its rows in.</summary>
	public class GridControl : DataGridView
	{
		public GridControl()
		{
			AllowUserToAddRows = false;
			ReadOnly = true;
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public class ViewScroller
	{
		private readonly GridControl grid;

		public ViewScroller(GridControl grid)
		{
			this.grid = grid;
		}

		/// <summary>Scrolls so the given row is the first shown (clamped to the rows there are).</summary>
		public void OnVScroll(int row)
		{
			if (grid.RowCount > 0)
			{
				grid.FirstDisplayedScrollingRowIndex = Math.Max(0, Math.Min(row, grid.RowCount - 1));
			}
		}
	}

	public class BaseView
	{
		public BaseView()
		{
			GridControl = new GridControl();
			Scroller = new ViewScroller(GridControl);
		}

		public GridControl GridControl { get; private set; }
		public ViewScroller Scroller { get; private set; }

		public int RowCount
		{
			get { return GridControl.RowCount; }
		}

		public string GetFocusedDisplayText()
		{
			DataGridViewCell cell = GridControl.CurrentCell;
			return cell == null || cell.FormattedValue == null ? null : cell.FormattedValue.ToString();
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class GridColumn
	{
		public GridColumn(DataGridViewColumn column)
		{
			Column = column;
		}

		public DataGridViewColumn Column { get; private set; }

		public string FieldName
		{
			get { return string.IsNullOrEmpty(Column.DataPropertyName) ? Column.Name : Column.DataPropertyName; }
		}

		/// <summary>Upper limit of the width best fit gives; 0 means no limit.</summary>
		public int MaxWidth { get; set; }
	}

	public class GridColumnCollection : IEnumerable<GridColumn>
	{
		private readonly DataGridView grid;
		private readonly Dictionary<DataGridViewColumn, GridColumn> columns = new Dictionary<DataGridViewColumn, GridColumn>();

		public GridColumnCollection(DataGridView grid)
		{
			this.grid = grid;
		}

		/// <summary>The column with the given field name, or null.</summary>
		public GridColumn this[string fieldName]
		{
			get { return this.FirstOrDefault(c => c.FieldName == fieldName); }
		}

		public IEnumerator<GridColumn> GetEnumerator()
		{
			foreach (DataGridViewColumn column in grid.Columns)
			{
				GridColumn gridColumn;
				if (!columns.TryGetValue(column, out gridColumn))
				{
					gridColumn = new GridColumn(column);
					columns.Add(column, gridColumn);
				}
				yield return gridColumn;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	using DevExpress.XtraGrid.Columns;

	public class GridView : DevExpress.XtraGrid.Views.Base.BaseView
	{
		public GridView()
		{
			Columns = new GridColumnCollection(GridControl);
		}

		public GridColumnCollection Columns { get; private set; }

		/// <summary>Sets every column to its best width, kept within its MaxWidth.</summary>
		public virtual void BestFitColumns()
		{
			foreach (GridColumn column in Columns)
			{
				int width = CalcColumnBestWidth(column);
				if (column.MaxWidth > 0 && width > column.MaxWidth)
				{
					width = column.MaxWidth;
				}
				column.Column.Width = Math.Max(width, column.Column.MinimumWidth);
			}
		}

		public virtual int CalcColumnBestWidth(GridColumn column)
		{
			DataGridView grid = column.Column.DataGridView;
			int width = TextRenderer.MeasureText(column.Column.HeaderText ?? string.Empty, grid.Font).Width;
			foreach (DataGridViewRow row in grid.Rows)
			{
				object value = row.Cells[column.Column.Index].FormattedValue;
				width = Math.Max(width, TextRenderer.MeasureText(Convert.ToString(value), grid.Font).Width);
			}
			return width + 8;
		}
	}
}

namespace DevExpress.XtraSplashScreen
{
	/// <summary>A borderless splash form centred on the screen.</summary>
	public class SplashScreen : Form
	{
		public SplashScreen()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
		}
	}
}

namespace DevExpress.Xpf.Mvvm
{
	/// <summary>Base of view models; the start page's view model raises no change.</summary>
	public class ViewModelBase
	{
	}
}
