namespace SharedUI
{
    /// <summary>
    /// 戻るボタンが押されたことを "BackPreview" メッセージで知らせる通知。受け取った側は Cancel で戻る操作を取り消せます。
    /// </summary>
    public class BackPreviewNotify
    {
        /// <summary>
        /// 戻る操作が取り消されたかを取得します。
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// 戻る操作を取り消します。
        /// </summary>
        public void Cancel()
        {
            this.IsCanceled = true;
        }
    }
}
