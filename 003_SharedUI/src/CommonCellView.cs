/*
 * A Label whose renderer listens to Invalidated. It keeps one subscription to its BindingContext's
 * PropertyChanged and raises Invalidated for any property change and whenever the context is
 * replaced.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// DesignPaint で描く一覧のセルのビュー (描くのは Droid の CommonCellViewRendererBase)。
    /// BindingContext のプロパティが変わると Invalidated を起こします。
    /// </summary>
    public class CommonCellView : Label
    {
        private INotifyPropertyChanged m_Source;

        /// <summary>
        /// 描き直しが必要になったときに発生します。
        /// </summary>
        public event EventHandler<InvalidatedEventArgs> Invalidated;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Unhooks the previous source first, so a replaced context no longer triggers redraws
            // of this view.
            if (this.m_Source != null)
            {
                this.m_Source.PropertyChanged -= this.Source_PropertyChanged;
            }
            // A context without INotifyPropertyChanged yields null and leaves no subscription.
            this.m_Source = this.BindingContext as INotifyPropertyChanged;
            if (this.m_Source != null)
            {
                this.m_Source.PropertyChanged += this.Source_PropertyChanged;
            }
            // Raised even when the new context is null, so the renderer redraws after every
            // context change.
            this.Invalidated?.Invoke(this, new InvalidatedEventArgs());
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Invalidated?.Invoke(this, new InvalidatedEventArgs());
        }
    }
}
