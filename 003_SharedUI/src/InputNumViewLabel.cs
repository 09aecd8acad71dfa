/*
 * A label that paints through a DesignPaint loaded on first use and signals redraws through its
 * Invalidated event. When its binding context changes, it detaches from the old context, attaches
 * to the new one if that context raises property changes, and raises Invalidated. It holds the old
 * context only through a WeakReference, so the label does not keep that context alive.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using SharedUI.Drawing;

namespace SharedUI
{
    public class InputNumViewLabel
        : Label
    {
        private const string PaintSource = "InputNumViewLabelDesign.xml";
        private DesignPaint _DesignPaint;
        private WeakReference _BindingContext;

        public DesignPaint DesignPaint
        {
            get
            {
                if (this._DesignPaint == null) this._DesignPaint = new DesignPaint(InputNumViewLabel.PaintSource);
                return this._DesignPaint;
            }
            private set
            {
                if (this._DesignPaint == value) return;
                this._DesignPaint = value;
            }
        }

        public event EventHandler<InvalidatedEventArgs> Invalidated;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The previous context is reached through the weak reference so its handler can be
            // removed before a new one is attached, which keeps handlers from piling up.
            var _BindingContextRef = _BindingContext?.Target as INotifyPropertyChanged;
            if (_BindingContextRef != null)
            {
                _BindingContextRef.PropertyChanged -= BindingObject_PropertyChanged;
            }

            _BindingContextRef = this.BindingContext as INotifyPropertyChanged;
            if (_BindingContextRef != null)
            {
                this._BindingContext = new WeakReference(_BindingContextRef);
                _BindingContextRef.PropertyChanged += BindingObject_PropertyChanged;
            }

            this.Fire_Invalidated(new InvalidatedEventArgs());
        }

        public void Fire_Invalidated(InvalidatedEventArgs e)
        {
            this.Invalidated?.Invoke(this, e);
        }

        /// <summary>
        /// Any property change on the context raises Invalidated with Rectangle.Zero, whichever
        /// property changed.
        /// </summary>
        private void BindingObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //測定が不要なものが混じることもあるが、再描画だけさせました

            this.Fire_Invalidated(new InvalidatedEventArgs(Rectangle.Zero));
        }
    }
}
