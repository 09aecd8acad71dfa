/*
 * Holds the model of a two-pane scrolling list: sizes, colors, a DesignPaint per part, the
 * sections and the scroll offset. A renderer draws it, and DataSource supplies content and handles
 * taps. Content coordinates start below the header, so bounds for section headers and rows add
 * HeaderHeight, while header and footer bounds are in view coordinates. Sections stores the
 * section and row positions and finds which of them cross a vertical span; VisibleRange and
 * HitTest both use that query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedUI.Drawing;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 左右 2 つのペイン (左は横に動かない) とヘッダー・フッター・セクション見出し・行を DesignPaint で描く一覧 (描くのは Droid の HVListViewRenderer)。
    /// 座標はヘッダーの下端から始まる内容の座標で、行の中身は DataSource に求めます。
    /// </summary>
    public class HVListView : View
    {
        public HVListView()
        {
            // Puts a null entry in for every HVParts value, so reading any part through the
            // indexer never throws KeyNotFoundException. Parts with no painter stay null.
            foreach (HVParts part in Enum.GetValues(typeof(HVParts)))
            {
                this.DicDesignPaint[part] = null;
            }
        }

        /// <summary>
        /// 描き直しが必要になったときに発生します。
        /// </summary>
        public event EventHandler Invalidate;

        /// <summary>
        /// 行などの中身 (BindingContext) とタップを受け持つものを取得または設定します。
        /// </summary>
        public IHVListViewDataSource DataSource { get; set; }

        /// <summary>
        /// 描いているレンダラーを取得または設定します。
        /// </summary>
        public IHVListViewRenderer Renderer { get; set; }

        /// <summary>
        /// 部分ごとの描画 (無い部分は null) を取得します。
        /// </summary>
        public Dictionary<HVParts, DesignPaint> DicDesignPaint { get; } = new Dictionary<HVParts, DesignPaint>();

        public HVListViewSectionCollection Sections { get; } = new HVListViewSectionCollection();

        /// <summary>
        /// The header and footer are fixed strips at the top and bottom of the view, and the
        /// scrolling area lies between them.
        /// </summary>
        public float HeaderHeight { get; set; }

        public float FooterHeight { get; set; }

        /// <summary>
        /// Kept in Sections, not in this class.
        /// </summary>
        public float SectionHeaderHeight
        {
            get { return this.Sections.SectionHeaderHeight; }
            set { this.Sections.SectionHeaderHeight = value; }
        }

        /// <summary>
        /// Kept in Sections, not in this class.
        /// </summary>
        public float RowHeight
        {
            get { return this.Sections.RowHeight; }
            set { this.Sections.RowHeight = value; }
        }

        /// <summary>
        /// 左ペイン (横に動かない) の幅を取得または設定します。
        /// </summary>
        public float LeftPaneWidth { get; set; }

        public float RightPaneWidth { get; set; }

        public float HeaderBorderWidth { get; set; }

        public float FooterBorderWidth { get; set; }

        public float SectionHeaderBorderWidth { get; set; }

        public float RowBorderWidth { get; set; }

        public float PaneBorderWidth { get; set; }

        public Color HeaderBackgroundColor { get; set; } = Color.White;

        public Color FooterBackgroundColor { get; set; } = Color.White;

        public Color SectionHeaderBackgroundColor { get; set; } = Color.White;

        public Color RowBackgroundColor { get; set; } = Color.White;

        public Color PartBorderColor { get; set; } = Color.Gray;

        /// <summary>
        /// 行をタップで選べる (押した行を強調する) かを取得または設定します。
        /// </summary>
        public bool CanSelection { get; set; } = true;

        /// <summary>
        /// スクロール位置を取得または設定します。
        /// </summary>
        public Point ContentOffset { get; set; }

        /// <summary>
        /// 内容全体の大きさ (幅は両ペイン、高さはすべてのセクション) を取得します。
        /// </summary>
        public Size ContentSize
        {
            // The height is the Bottom of the last section, which assumes the last section ends
            // lowest; with no sections it is 0. Panes of 100 and 300 give a width of 400.
            get { return new Size(this.GetPaneWidth(HVPane.Both), this.Sections.Count == 0 ? 0 : this.Sections[this.Sections.Count - 1].Bottom); }
        }

        /// <summary>
        /// いま見えている行を取得します。
        /// </summary>
        public IEnumerable<HVIndexPath> VisibleRange
        {
            get
            {
                // The visible height is the view height minus the header and footer, kept at 0 or
                // more so a very short view gives no rows instead of a negative span.
                var height = (float)Math.Max(0, this.Height - this.HeaderHeight - this.FooterHeight);
                var top = (float)this.ContentOffset.Y;
                // Finds the sections that cross the span first, then the rows in each one. ToList
                // copies the result, so later scrolling does not change what the caller
                // enumerates.
                return this.Sections.GetIntersectsSections(top, height)
                    .SelectMany(section => section.GetIntersectsRows(top, height))
                    .Select(row => row.IndexPath)
                    .ToList();
            }
        }

        public float GetPaneWidth(HVPane pane)
        {
            switch (pane)
            {
                case HVPane.Left: return this.LeftPaneWidth;
                case HVPane.Right: return this.RightPaneWidth;
                // Both, and any other value, give the sum of the two widths.
                default: return this.LeftPaneWidth + this.RightPaneWidth;
            }
        }

        /// <summary>
        /// ヘッダーかフッターのペインの範囲 (ビューの座標) を返します。
        /// </summary>
        public Rectangle ComputeBounds(HVParts part, HVPane pane)
        {
            // Any part other than Header is treated as the footer, whose strip starts at Height -
            // FooterHeight.
            return part == HVParts.Header
                ? this.PaneBounds(pane, 0, this.HeaderHeight)
                : this.PaneBounds(pane, this.Height - this.FooterHeight, this.FooterHeight);
        }

        /// <summary>
        /// セクション見出しのペインの範囲 (内容の座標、ヘッダーの下から) を返します。
        /// </summary>
        public Rectangle ComputeBounds(HVParts part, HVPane pane, int section)
        {
            var sec = this.Sections[section];
            // HeaderHeight moves the section's content Top down below the header: HeaderHeight 40
            // and Top 120 give y 160.
            return this.PaneBounds(pane, this.HeaderHeight + sec.Top, sec.HeaderHeight);
        }

        /// <summary>
        /// 行のペインの範囲 (内容の座標、ヘッダーの下から) を返します。
        /// </summary>
        public Rectangle ComputeBounds(HVParts part, HVPane pane, HVIndexPath indexPath)
        {
            var row = this.Sections[indexPath.Section].Rows[indexPath.Row];
            // As with section headers, the row's content Top is moved down by HeaderHeight; the
            // width comes from the pane.
            return this.PaneBounds(pane, this.HeaderHeight + row.Top, row.Height);
        }

        /// <summary>
        /// 内容の座標の点にある部分を返します。
        /// </summary>
        public bool HitTest(double x, double y, out HVPane pane, out HVParts part, out HVIndexPath indexPath)
        {
            // viewY removes the scroll offset so the header and footer tests use the fixed strips
            // at the top and bottom of the view.
            var viewY = y - this.ContentOffset.Y;
            // The pane is worked out first, so a header or footer hit also reports its pane.
            pane = x - this.ContentOffset.X < this.LeftPaneWidth ? HVPane.Left : HVPane.Right;
            part = HVParts.Row;
            indexPath = HVIndexPath.Empty;
            if (viewY < this.HeaderHeight)
            {
                part = HVParts.Header;
                return true;
            }
            if (viewY >= this.Height - this.FooterHeight)
            {
                part = HVParts.Footer;
                return true;
            }
            // A zero-height span asks for only the section and rows that contain this y.
            var top = (float)(y - this.HeaderHeight);
            foreach (var section in this.Sections.GetIntersectsSections(top, 0))
            {
                // In each section the header band comes first. With Top 100 and HeaderHeight 24, y
                // from 100 up to 124 hits the section header.
                if (top < section.Top + section.HeaderHeight)
                {
                    part = HVParts.SectionHeader;
                    indexPath = HVIndexPath.FromSection(section.Section);
                    return true;
                }
                // The first row that crosses the point is returned at once.
                foreach (var row in section.GetIntersectsRows(top, 0))
                {
                    indexPath = row.IndexPath;
                    return true;
                }
            }
            // False when y falls past every row, for example in empty space below short content.
            return false;
        }

        /// <summary>
        /// ヘッダーかフッターの中身を DataSource に求めます。
        /// </summary>
        public object RequestBindingContext(HVParts part)
        {
            // Header and footer requests pass -1 for section and row; with no DataSource the
            // result is null.
            return this.DataSource?.RequestBindingContext(this, part, -1, -1);
        }

        public object RequestBindingContext(HVParts part, int section)
        {
            // Section headers pass row -1, matching HVIndexPath.FromSection.
            return this.DataSource?.RequestBindingContext(this, part, section, -1);
        }

        public object RequestBindingContext(HVParts part, HVIndexPath indexPath)
        {
            return this.DataSource?.RequestBindingContext(this, part, indexPath.Section, indexPath.Row);
        }

        /// <summary>
        /// タップを DataSource に知らせます。
        /// </summary>
        public void Fire_Tapped(HVParts part, HVPane pane, HVIndexPath indexPath)
        {
            // With no DataSource the tap is dropped.
            this.DataSource?.OnTapped(part, pane, indexPath);
        }

        private Rectangle PaneBounds(HVPane pane, double top, double height)
        {
            // The right pane starts where the left pane ends. Left and Both start at 0, and Both
            // spans the two widths together.
            var left = pane == HVPane.Right ? this.LeftPaneWidth : 0;
            return new Rectangle(left, top, this.GetPaneWidth(pane), height);
        }
    }
}
