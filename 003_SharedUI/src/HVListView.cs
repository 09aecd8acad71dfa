/*
 * Lays out a sectioned list vertically and finds which sections and rows overlap a given vertical
 * range. Sections are held in order by the collection, and each section holds its rows in order.
 * Adding a section or rows calls the collection's UpdateLayout, which assigns Top and Height from
 * the collection's header and row heights and restacks every later section. Lookups by range use a
 * binary search over Top and then walk forward, so they rely on UpdateLayout having kept Tops
 * ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace SharedUI
{
    /// <summary>
    /// One row's position inside the laid-out list; its Top and Height are written only by the
    /// layout code in this assembly.
    /// </summary>
    [DebuggerDisplay("IndexPath = {IndexPathText}, Top = {Top}, Bottom = {Bottom}, Height = {Height}")]
    public class HVListViewRow : IComparable, IEquatable<HVListViewRow>
    {
        public HVListViewRow(HVListViewSection parent, int rowInSection)
        {
            this.Parent = parent;
            this.IndexPath = HVIndexPath.FromSectionRow(parent.Section, rowInSection);

            // A Top of -1 marks a row that has no position yet; the owning collection's
            // UpdateLayout gives it a real Top.
            this.Top = -1;
            this.Height = 0;
        }

        public HVListViewSection Parent { get; private set; }
        public HVIndexPath IndexPath { get; private set; }

        public float Top
        {
            get;
            internal set;    //独自実装で更新する
        }

        public float Bottom
        {
            get
            {
                return this.Top + this.Height;
            }
        }

        public float Height
        {
            get;
            internal set;    //独自実装で更新する
        }

        /// <summary>その行用ユーザーデータ</summary>
        public object Tag { get; set; }

        private string IndexPathText
        {
            get
            {
                return string.Format("[{0}, {1}]", this.IndexPath.Section, this.IndexPath.Row);
            }
        }

        /// <summary>
        /// Both ends count as overlapping: a row spanning 30 to 74 intersects a range with top 74,
        /// because 30 &lt;= 74 + height and 74 &lt;= 74.
        /// </summary>
        public bool IntersectsWith(float top, float height)
        {
            return this.Top <= (top + height) && top <= this.Bottom;
        }

        public void OffsetLayout(float offsety)
        {
            this.Top += offsety;
        }

        /// <summary>
        /// Rows sort by Top alone, so two rows at the same Top compare as 0; an argument that is
        /// not a row makes the cast throw.
        /// </summary>
        public int CompareTo(object obj)
        {
            var row = (HVListViewRow)obj;
            if (this.Top == row.Top) return 0;
            if (this.Top > row.Top) return 1;
            return -1;
        }

        /// <summary>
        /// Equality goes by index path only, so Top and Height play no part.
        /// </summary>
        public bool Equals(HVListViewRow other)
        {
            return this.IndexPath.Equals(other.IndexPath);
        }
    }

    /// <summary>
    /// A section's header plus its rows, with Top, HeaderHeight and Height written by the
    /// collection's UpdateLayout.
    /// </summary>
    [DebuggerDisplay("Section = {Section}, HeaderHeight = {HeaderHeight}, Top = {Top}, Bottom = {Bottom}, Height = {Height}, Rows = {Rows.Count}")]
    public class HVListViewSection
    {
        private List<HVListViewRow> _Rows;

        public HVListViewSection(int section, HVListViewSectionCollection parent)
        {
            this.Section = section;
            this.Parent = parent;
            this.HeaderHeight = 0;
            this.Top = -1;
            this.Height = 0;
        }

        public int Section { get; private set; }

        public float HeaderHeight
        {
            get;
            internal set;    //独自実装で更新する
        }

        public float Top
        {
            get;
            internal set;    //独自実装で更新する
        }

        public float Bottom
        {
            get
            {
                return this.Top + this.Height;
            }
        }

        public float Height
        {
            get;
            internal set;    //独自実装で更新する
        }

        /// <summary>そのセクションのテキスト</summary>
        public string Text { get; set; }

        /// <summary>そのセクション用ユーザーデータ</summary>
        public object Tag { get; set; }

        /// <summary>
        /// Creates the backing list on first use; each call wraps the live list in a new read-only
        /// view, so later adds show through existing views.
        /// </summary>
        public ReadOnlyCollection<HVListViewRow> Rows
        {
            get
            {
                if (this._Rows == null) this._Rows = new List<HVListViewRow>();
                return new ReadOnlyCollection<HVListViewRow>(this._Rows);
            }
        }

        public HVListViewSectionCollection Parent { get; private set; }

        public HVListViewRow Add()
        {
            var rows = this.AddRange(1);
            return rows.First();
        }

        /// <summary>
        /// New rows are numbered from the current count, so a section with 3 rows given a count of
        /// 2 gets rows 3 and 4.
        /// </summary>
        public HVListViewRow[] AddRange(int count)
        {
            var tmpheight = this.Height;
            // Reading Rows here also creates _Rows if it is still null, which the Add calls below
            // need.
            var top = this.Rows.Count;

            var rows = new List<HVListViewRow>();
            for (int i = 0; i < count; ++i)
            {
                var row = new HVListViewRow(this, top + i);
                this._Rows.Add(row);
                rows.Add(row);
            }

            //関連するセクションが再レイアウトされる前にいったんサイズを戻して
            //感触を悪くしないように対処
            this.Height = tmpheight;

            // Relayout starts at the first new row, so earlier rows keep their positions while the
            // new rows and all later sections are restacked.
            this.Parent.UpdateLayout(this.Section, top);

            return rows.ToArray();
        }

        /// <summary>
        /// Shifts the section and each of its rows by the same amount, keeping their spacing
        /// unchanged.
        /// </summary>
        public void OffsetLayout(float offsety)
        {
            this.Top += offsety;
            foreach (var row in this.Rows)
                row.OffsetLayout(offsety);
        }

        public bool IntersectsWith(float top, float height)
        {
            return this.Top <= (top + height) && top <= this.Bottom;
        }

        /// <summary>
        /// Finds the first overlapping row, then adds rows until the first one that no longer
        /// overlaps; this works because rows are stacked in ascending Top order.
        /// </summary>
        public ReadOnlyCollection<HVListViewRow> GetIntersectsRows(float top, float height)
        {
            int startRow = this.SearchNearlyRowIndex(top);
            if (startRow < 0) return new ReadOnlyCollection<HVListViewRow>(new HVListViewRow[0]);

            var rows = new List<HVListViewRow>();

            int count = this.Rows.Count;
            for (int i = startRow; i < count; ++i)
            {
                var row = this.Rows[i];
                if (!row.IntersectsWith(top, height)) break;
                rows.Add(row);
            }

            return new ReadOnlyCollection<HVListViewRow>(rows);
        }

        /// <summary>
        /// Returns the index of the row containing top, 0 when top falls on or above the header, or
        /// -1 when top lies below the section or in no row.
        /// </summary>
        private int SearchNearlyRowIndex(float top)
        {
            //Headerを掴んでいるか？
            if (top <= (this.Top + this.HeaderHeight)) return 0;

            //範囲より下にある場合は該当行なし
            if (this.Bottom < top) return -1;

            Debug.Assert(0 < this.Rows.Count);

            //行は昇順にソートされてるものとして二分探索する

            var right = this.Rows.Count - 1;
            var left = 0;
            while (left < right)
            {
                // Example: with rows of height 44 at Tops 30, 74, 118 and 162 and a top of 100,
                // the first midpoint is 1, and row 1 spans 74 to 118, so 1 is returned.
                var current = (right + left) >> 1;
                var currentRow = this.Rows[current];

                if (currentRow.Top <= top && top <= currentRow.Bottom) return current;
                else
                if (currentRow.Top > top)     //current以降の行は全て範囲外
                {
                    right = current - 1;
                }
                else
                if (currentRow.Top < top)   //current以前の行は全て範囲外
                {
                    left = current + 1;
                }
                else throw new Exception("exception throw by SearchNearlyRowIndex");
            }

            // After the loop, left is still a valid index, so checking that last candidate row is
            // safe.
            var row = this.Rows[left];
            if (row.Top <= top && top <= row.Bottom) return left;

            return -1;
        }
    }

    /// <summary>
    /// Holds the sections in order and keeps their vertical layout in step as sections and rows are
    /// added.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class HVListViewSectionCollection : IEnumerable<HVListViewSection>
    {
        float m_SectionHeight;
        float m_RowHeight;

        private List<HVListViewSection> _sections = new List<HVListViewSection>();

        public int Count
        {
            get { return this._sections.Count; }
        }

        public HVListViewSection this[int section]
        {
            get { return this._sections[section]; }
        }

        /// <summary>
        /// The setters only store the value; existing sections and rows take a new height only when
        /// UpdateLayout next runs over them.
        /// </summary>
        public float SectionHeaderHeight
        {
            get
            {
                return this.m_SectionHeight;
            }
            set
            {
                if (this.m_SectionHeight == value) return;

                this.m_SectionHeight = value;
            }
        }

        public float RowHeight
        {
            get
            {
                return this.m_RowHeight;
            }
            set
            {
                if (this.m_RowHeight == value) return;

                this.m_RowHeight = value;
            }
        }

        /// <summary>
        /// The new section gets the next index and is laid out from its header, so its Top is the
        /// previous section's Bottom, or 0 for the first.
        /// </summary>
        public HVListViewSection AddSection()
        {
            var section = this._sections.Count;
            var sec = new HVListViewSection(section, this);
            this._sections.Add(sec);

            this.UpdateLayout(section, 0);

            return sec;
        }

        /// <summary>
        /// Only empties the list; it does not reset the header height or row height.
        /// </summary>
        public void Clear()
        {
            this._sections.Clear();
        }


        /// <summary>
        /// Same scan as for rows, one level up: start at the section containing top and stop at the
        /// first section that does not overlap.
        /// </summary>
        public HVListViewSectionReadOnlyCollection GetIntersectsSections(float top, float height)
        {
            int startSection = this.SearchNearlyRowIndex(top);
            if (startSection < 0) return new HVListViewSectionReadOnlyCollection(new HVListViewSection[0]);

            var sections = new List<HVListViewSection>();

            int count = this._sections.Count;
            for (int i = startSection; i < count; ++i)
            {
                var section = this._sections[i];
                if (!section.IntersectsWith(top, height)) break;
                sections.Add(section);
            }

            return new HVListViewSectionReadOnlyCollection(sections);
        }

        private int SearchNearlyRowIndex(float top)
        {
            if (this._sections.Count == 0) return -1;

            // Any top at or above 0 starts from the first section.
            if (top <= 0) return 0;

            if (this._sections[this._sections.Count - 1].Bottom < top) return -1;


            //行は昇順にソートされてるものとして二分探索する

            var right = this._sections.Count - 1;
            var left = 0;
            while (left < right)
            {
                var current = (right + left) >> 1;
                var currentRow = this._sections[current];

                if (currentRow.Top <= top && top <= currentRow.Bottom) return current;
                else
                if (currentRow.Top > top)     //current以降の行は全て範囲外
                {
                    right = current - 1;
                }
                else
                if (currentRow.Top < top)   //current以前の行は全て範囲外
                {
                    left = current + 1;
                }
                else throw new Exception("exception throw by SearchNearlyRowIndex");
            }

            var row = this._sections[left];
            if (row.Top <= top && top <= row.Bottom) return left;

            return -1;
        }

        /// <summary>
        /// Restacks from one row of one section down to the end of the list; startSection must be
        /// an existing section and startRow must not be negative.
        /// </summary>
        internal void UpdateLayout(int startSection, int startRow)
        {
            if (startSection < 0 || this._sections.Count <= startSection) throw new ArgumentOutOfRangeException("startSection");
            if (startRow < 0) throw new ArgumentOutOfRangeException("startRow");

            float y = 0;
            for (int i = startSection; i < this._sections.Count; ++i)
            {
                var sec = this._sections[i];

                if (startRow == 0)
                {
                    // A section laid out from its header starts at the previous section's Bottom,
                    // and its Height is reset to the header alone before its rows are added.
                    sec.Top = i > 0 ? this._sections[i - 1].Bottom : 0;
                    sec.HeaderHeight = this.SectionHeaderHeight;
                    sec.Height = sec.HeaderHeight;
                    y = sec.Bottom;
                }
                else
                {
                    // A partial relayout keeps the section's Top and header and continues below
                    // the row just before startRow.
                    y = sec.Rows[startRow - 1].Bottom;
                }

                foreach (var row in sec.Rows.Skip(startRow))
                {
                    row.Top = y;
                    row.Height = this.RowHeight;
                    // Example: Top 0, header 30, row height 44, two rows: the rows sit at 30 and
                    // 74, and Height becomes 30 + 118 - 30 = 118. With no rows, Height stays equal
                    // to the header height.
                    sec.Height = sec.HeaderHeight + row.Bottom - sec.Rows.First().Top;
                    y = row.Bottom;
                }

                // Only the first section resumes mid-way; every later section is relaid from its
                // header so it follows the changed Bottom.
                startRow = 0;
            }
        }

        #region IEnumerableの実装

        public IEnumerator<HVListViewSection> GetEnumerator()
        {
            return this._sections.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._sections.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// A read-only wrapper that keeps the given sequence and answers Count and the indexer through
    /// LINQ over that sequence on each call.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class HVListViewSectionReadOnlyCollection : IEnumerable<HVListViewSection>
    {
        private IEnumerable<HVListViewSection> _sections;

        public HVListViewSectionReadOnlyCollection(IEnumerable<HVListViewSection> sections)
        {
            this._sections = sections;
        }

        public int Count { get { return this._sections.Count(); } }
        public HVListViewSection this[int section] { get { return this._sections.ElementAt(section); } }

        public IEnumerator<HVListViewSection> GetEnumerator()
        {
            return this._sections.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._sections.GetEnumerator();
        }
    }
}
