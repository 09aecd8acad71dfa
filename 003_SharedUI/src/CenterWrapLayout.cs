/*
 * Places visible children in rows from left to right. Each child is measured against the whole
 * area, and a new row starts when the next child would pass the width. Each finished row goes to
 * LayoutRow with a left offset that centres it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 子を左から右へ並べ、幅を超えたら折り返し、各行を中央に寄せるレイアウト。
    /// </summary>
    public class CenterWrapLayout : Layout<View>
    {
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var row = new List<KeyValuePair<View, Size>>();
            double rowWidth = 0;
            double rowHeight = 0;
            foreach (var child in this.Children)
            {
                // Hidden children take no space and do not affect row breaks.
                if (!child.IsVisible)
                {
                    continue;
                }
                var size = child.Measure(width, height).Request;
                // A child always goes onto an empty row, so a child wider than the area gets a row
                // to itself with a negative offset. Example: width 300 and three children 120
                // wide: the third would make 360 > 300, so the first row is 240 wide and starts at
                // x + 30.
                if (row.Count > 0 && rowWidth + size.Width > width)
                {
                    LayoutRow(row, x + (width - rowWidth) / 2, y);
                    // The next row starts below the tallest child of the row just placed.
                    y += rowHeight;
                    row.Clear();
                    rowWidth = 0;
                    rowHeight = 0;
                }
                row.Add(new KeyValuePair<View, Size>(child, size));
                rowWidth += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            // Flushes the last row. With no visible children the row is empty and nothing is
            // placed.
            LayoutRow(row, x + (width - rowWidth) / 2, y);
        }

        private static void LayoutRow(List<KeyValuePair<View, Size>> row, double x, double y)
        {
            foreach (var pair in row)
            {
                // Each child keeps its measured size, and children in a row are aligned to the
                // row's top.
                pair.Key.Layout(new Rectangle(x, y, pair.Value.Width, pair.Value.Height));
                x += pair.Value.Width;
            }
        }
    }
}
