/*
 * Base class for the screens that ActivationPage swaps in and out. Each one has a title and the
 * host view it sits in. It also keeps a weak back-reference to its page, so a view that something
 * else holds on to does not keep the page alive. ActivationPage calls WillChangeViewType on the
 * outgoing view just before it replaces it.
 */
using System;
using Xamarin.Forms;

namespace SharedUI
{
    public abstract class ActivationContentView : ContentView, ISlidableContentView
    {
        /// <summary>
        /// ActivationPage への弱参照を定義する内部プロパティ。
        /// </summary>
        private WeakReference _ActivationPage;

        /// <summary>
        /// コンテンツビューのタイトルを取得する。
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// コンテンツビューをホストしているビューを取得および設定する。
        /// </summary>
        public SlidableContentView HostView { get; set; }

        /// <summary>
        /// ActivationPage への弱参照を取得および設定する。
        /// </summary>
        public ActivationPage ActivationPage
        {
            get
            {
                if (this._ActivationPage == null)
                {
                    return null;
                }

                // Target becomes null once the page has been collected, so callers must check for
                // null even after the page was set.
                return this._ActivationPage.Target as ActivationPage;
            }

            set
            {
                this._ActivationPage = value != null ? new WeakReference(value) : null;
            }
        }

        /// <summary>
        /// ビュータイプが変更される前に呼ばれる。
        /// </summary>
        public virtual void WillChangeViewType()
        {
        }
    }
}
