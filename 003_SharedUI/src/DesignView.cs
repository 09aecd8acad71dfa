/*
 * A BoxView that holds a DesignPaint and raises Invalidated when the Design is replaced or the
 * BindingContext changes, telling its renderer to redraw.
 */
using System;
using SharedUI.Drawing;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// DesignPaint の描画を表示するビュー (描くのは Droid の DesignViewRenderer)。
    /// </summary>
    public class DesignView : BoxView
    {
        private DesignPaint m_Design;

        /// <summary>
        /// 描き直しが必要になったときに発生します。
        /// </summary>
        public event EventHandler<InvalidatedEventArgs> Invalidated;

        /// <summary>
        /// 表示する描画を取得または設定します。
        /// </summary>
        public DesignPaint Design
        {
            get { return this.m_Design; }
            set
            {
                // Assigning the same instance again still raises Invalidated, because there is no
                // equality check.
                this.m_Design = value;
                this.Invalidated?.Invoke(this, new InvalidatedEventArgs());
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.Invalidated?.Invoke(this, new InvalidatedEventArgs());
        }
    }
}
