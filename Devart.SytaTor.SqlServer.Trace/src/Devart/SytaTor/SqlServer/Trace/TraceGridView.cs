/*
 * Trace grid view that can scroll to the row count, copy the focused display text to the clipboard
 * as plain text, and never best-fit after layout changes.
 */
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using Devart.Shell.Controls;
using Devart.Shell.Common.Utils;

namespace Devart.SytaTor.SqlServer.Trace
{
	internal class TraceGridView : CustomGridView
	{
		public void ScrollToBottom()
		{
			Scroller.OnVScroll(RowCount);
		}

		public void CopyFocusedText()
		{
			string text = GetFocusedDisplayText();
			// Null or empty text leaves the clipboard unchanged.
			if (!string.IsNullOrEmpty(text))
			{
				ClipboardUtils.SetDataToClipboard(text, DataFormats.Text);
			}
		}

		protected override bool CanBestFitAfterLayoutChanged()
		{
			return false;
		}
	}
}
