/*
 * Orders integer ids by where their string form sits in a collection of recently used ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccApp
{
    /// <summary>
    /// 最近使用したIDの並び順でIDを比較するクラス
    /// </summary>
    public class CompareIdByRecentsId : IComparer<int>
    {
        /// <summary>
        /// 最近使用したIDの一覧
        /// </summary>
        private ICollection<string> _recentIds;

        public CompareIdByRecentsId(ICollection<string> recentIds)
        {
            _recentIds = recentIds;
        }

        /// <summary>
        /// 最近使用したID一覧内の位置で比較する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(int x, int y)
        {
            // The collection is copied to a list on every comparison, so later changes to it take
            // effect at once.
            var recentList = _recentIds.ToList();
            // An id absent from the list gets -1 and sorts before all listed ids; with recents
            // ["5","2"], Compare(2, 5) is 1 - 0 = 1, so 5 comes first.
            return recentList.IndexOf(x.ToString()) - recentList.IndexOf(y.ToString());
        }
    }
}
