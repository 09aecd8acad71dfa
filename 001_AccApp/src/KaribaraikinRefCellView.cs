using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 仮払金参照セルの中身 (KaribaraikinRefCellViewModel を 2 行で描く)
    /// </summary>
    public class KaribaraikinRefCellView : RefCellContentDesignView
    {
    }
}
