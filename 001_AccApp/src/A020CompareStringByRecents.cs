/*
 * Orders strings by their position in a given recents collection, so earlier entries come first.
 */
using System.Collections.Generic;
using System.Linq;

namespace AccApp
{
    /// <summary>
    /// 最近の履歴の順に文字列を並べる比較クラス
    /// </summary>
    public class A020CompareStringByRecents : IComparer<string>
    {
        ICollection<string> _recents;

        public A020CompareStringByRecents(ICollection<string> recents)
        {
            _recents = recents;
        }

        public int Compare(string x, string y)
        {
            var list = _recents.ToList();
            // A string not in recents gets index -1, so it sorts before every listed one; position
            // follows the collection's enumeration order.
            return list.IndexOf(x) - list.IndexOf(y);
        }
    }
}
