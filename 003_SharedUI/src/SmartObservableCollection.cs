/*
 * Groups many additions into one change notification. While m_IsSuspended is set, the two
 * overrides swallow every CollectionChanged and PropertyChanged event the base collection raises.
 * ResumeCollectionChangeNotification then raises Count, Item[] and a single Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SharedUI
{
    /// <summary>
    /// まとめて追加するあいだ変更通知を止め、最後に 1 回だけ Reset を通知する ObservableCollection。
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// 変更通知を止めているか。
        /// </summary>
        private bool m_IsSuspended;

        /// <summary>
        /// 要素をまとめて追加します。
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            this.m_IsSuspended = true;
            foreach (var item in items)
            {
                this.Add(item);
            }
            // This runs even when items is empty, so listeners still get a Reset. If enumerating
            // items throws, m_IsSuspended stays true and notifications stay off until this method
            // is called.
            this.ResumeCollectionChangeNotification();
        }

        /// <summary>
        /// すべての要素を削除してから、要素をまとめて追加します。
        /// </summary>
        public void ClearAddRange(IEnumerable<T> items)
        {
            // Suspending before Clear keeps Clear's own Reset from going out, so listeners see
            // only the final Reset that AddRange raises.
            this.m_IsSuspended = true;
            this.Clear();
            this.AddRange(items);
        }

        /// <summary>
        /// 変更通知を再開し、内容が変わったこと (Reset) を通知します。
        /// </summary>
        public void ResumeCollectionChangeNotification()
        {
            this.m_IsSuspended = false;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!this.m_IsSuspended)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.m_IsSuspended)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
