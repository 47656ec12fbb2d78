/*
 * Lays out children as a two-column table in which even-indexed children fill the left column and
 * odd-indexed ones the right, each pair forming a row. The left column is at least 40% of the
 * panel width, widened to its widest child, and right-column items start at that column's edge.
 */
namespace Devart.SytaTor.StartPage
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	internal class ActionsPanel : WrapPanel
	{
		private const double ResponseLayoutRatio = 0.4;

		protected override Size ArrangeOverride(Size finalSize)
		{
			double col1Width = finalSize.Width * ResponseLayoutRatio;
			double col1ContentWidth = 0;
			double col2ContentWidth = 0;

			UIElementCollection children = InternalChildren;
			for (int i = 0; i < children.Count; i++)
			{
				// For example, a width of 500 gives col1Width 200; a left child desiring 250
				// raises it to 250, so right items are placed at x = 250.
				if (i % 2 == 0)
				{
					col1Width = Math.Max(children[i].DesiredSize.Width, col1Width);
					col1ContentWidth = Math.Max(children[i].DesiredSize.Width, col1ContentWidth);
				}
				else
					col2ContentWidth = Math.Max(children[i].DesiredSize.Width, col2ContentWidth);
			}

			double y = 0;
			for (int i = 0; i < children.Count; i += 2)
			{
				UIElement leftElement = children[i];
				UIElement rightElement = null;
				if (i + 1 < children.Count)
					rightElement = children[i + 1];

				// Left items get the widest left child's width rather than the column width, and
				// each row is as tall as the taller item of its pair.
				var leftRect = new Rect(0, y, col1ContentWidth, leftElement.DesiredSize.Height);
				leftElement.Arrange(leftRect);

				if (rightElement != null)
				{
					var rightRect = new Rect(col1Width, y, col2ContentWidth, rightElement.DesiredSize.Height);
					rightElement.Arrange(rightRect);
				}

				if (rightElement != null)
					y += Math.Max(leftElement.DesiredSize.Height, rightElement.DesiredSize.Height);
			}
			return finalSize;
		}
	} ;
}
