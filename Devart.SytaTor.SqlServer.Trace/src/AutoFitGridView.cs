/*
 * A grid view that keeps best-fit sizing from making the "TextData" column wider than 500, adds a
 * vertical scroll refresh based on the row count, and copies the focused cell's display text to
 * the clipboard.
 */
using System.Windows.Forms;
using Devart.Shell.Common.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

internal class AutoFitGridView : GridView
{
	private readonly int maxTextDataWidth = 500;

	public void RefreshScroll()
	{
		Scroller.OnVScroll(RowCount);
	}

	public void CopyFocusedText()
	{
		string text = this.GetFocusedDisplayText();
		if (!string.IsNullOrEmpty(text))
			MiscUtils.SetDataToClipboard(text, DataFormats.Text);
	}

	/// <summary>
	/// The cap is applied as MaxWidth only while the base fit runs, and the finally block sets it
	/// back to 0 even if fitting throws.
	/// </summary>
	public override void BestFitColumns()
	{
		GridColumn textColumn = this.Columns["TextData"];
		try
		{
			if (textColumn != null)
				textColumn.MaxWidth = maxTextDataWidth;
			base.BestFitColumns();
		}
		finally
		{
			if (textColumn != null)
				textColumn.MaxWidth = 0;
		}
	}

	/// <summary>
	/// This override clamps single-column fits as well: a computed width of 820 for "TextData"
	/// becomes 500, while 300 stays 300.
	/// </summary>
	public override int CalcColumnBestWidth(GridColumn column)
	{
		int width = base.CalcColumnBestWidth(column);
		if (column.FieldName == "TextData" && width > maxTextDataWidth)
			width = maxTextDataWidth;
		return width;
	}
}
