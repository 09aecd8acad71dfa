/*
 * List view using element recycling that rebuilds its cells whenever the row height changes, by
 * assigning a fresh JournalCell template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AccApp
{
    /// <summary>
    /// 一般マスター用のリストビュー要素
    /// </summary>
    public class A010ListView : ListView
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010ListView()
            : base(ListViewCachingStrategy.RecycleElement)
        {
        }

        /// <summary>
        /// 各プロパティが変更された時のイベント
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // セルの高さが変わった時にテンプレートを設定し直してセルを作り直す
            if (propertyName == ListView.RowHeightProperty.PropertyName)
            {
                // The template swap is posted to the main thread instead of running inside this
                // property-change callback.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A brand-new DataTemplate is assigned, not the existing one reused, so every
                    // row is built again with JournalCell.
                    ItemTemplate = new DataTemplate(() => new JournalCell());
                });
            }
        }


    }
}
