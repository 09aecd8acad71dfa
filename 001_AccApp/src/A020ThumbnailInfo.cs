using System;

namespace AccApp
{
    /// <summary>
    /// 領収書写真のサムネイル 1 枚分の情報
    /// </summary>
    public class A020ThumbnailInfo
    {
        public A020ThumbnailInfo(string imageName, Action tapped)
        {
            ImageName = imageName;
            Tapped = tapped;
        }

        /// <summary>
        /// 画像識別名
        /// </summary>
        public string ImageName { get; private set; }

        /// <summary>
        /// サムネイルを押した時の処理
        /// </summary>
        public Action Tapped { get; private set; }
    }
}
