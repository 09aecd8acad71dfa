/*
 * An address of a section and row in HVListView, with -1 meaning none: Empty is (-1, -1) and a
 * section header is (section, -1). As a record struct it compares both numbers for equality.
 */
namespace SharedUI
{
    /// <summary>
    /// HVListView のセクションと行の位置。
    /// </summary>
    public readonly record struct HVIndexPath(int Section, int Row)
    {
        /// <summary>
        /// 位置がないことを表します。
        /// </summary>
        public static HVIndexPath Empty { get; } = new HVIndexPath(-1, -1);

        public static HVIndexPath FromSectionRow(int section, int row)
        {
            return new HVIndexPath(section, row);
        }

        /// <summary>
        /// セクション (の見出し) の位置を返します。
        /// </summary>
        public static HVIndexPath FromSection(int section)
        {
            return new HVIndexPath(section, -1);
        }
    }
}
