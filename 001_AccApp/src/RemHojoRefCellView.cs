using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 摘要参照の取引先セルの中身 (RemHojoRefCellViewModel のコード、名称、住所、電話、FAX を描く)
    /// </summary>
    public class RemHojoRefCellView : RefCellContentDesignView
    {
    }
}
