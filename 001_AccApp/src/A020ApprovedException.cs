/*
 * Business exception meaning the server-side journal is already approved and cannot be changed.
 */
using PCA.CloudLib;

namespace AccApp
{
    /// <summary>
    /// サーバーの仕訳が承認済みのため変更できないことを表す例外
    /// </summary>
    public class A020ApprovedException : PcaBusinessException
    {
        public A020ApprovedException(string message)
            : base(message)
        {
        }
    }
}
