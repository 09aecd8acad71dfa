/*
 * Tablet-only modal overlay: a semi-transparent gray button fills the whole view behind a
 * DialogFormView. Tapping that button forwards to the current content's TapOutsideCommand while
 * the host page is open. PushPopupAsync puts content into the form, computes its bounds and
 * animates it in. DismissAcync collapses the form and asks the host page to pop. Computed bounds
 * are cached in _FormBound and cleared whenever the size or the content changes, so LayoutChildren
 * recomputes them only when needed.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace SharedUI
{
    class DialogBackView : RelativeLayout
    {
        /// <summary>
        /// Held weakly so this view does not keep the host page alive; ParentPage returns null once
        /// the page has been collected.
        /// </summary>
        private WeakReference _ParentPage;
        private Button _BackgroundButton;
        /// <summary>
        /// Cache used by GetFormBounds, where Rectangle.Zero means the bounds must be recomputed.
        /// </summary>
        private Rectangle _FormBound = Rectangle.Zero;
        /// <summary>
        /// True while PushPopupAsync animates; it blocks a second push and stops LayoutChildren
        /// from overriding the animated position.
        /// </summary>
        private bool _Layouting;

        public DialogBackView(DialogHostPage parent)
        {
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                throw new Exception("only for tablet");
            }

            ParentPage = parent;

            this.TapOutsideCommand = new Command(ExecuteTapOutside);

            _BackgroundButton = new Button
            {
                BorderWidth = 0,
                BackgroundColor = Color.Gray.MultiplyAlpha(0.6),
                CornerRadius = 0
            };
            
            FormView = new DialogFormView();

            // The button spans the full width and height, so any tap outside the form lands on it.
            this.Children.Add(
                _BackgroundButton,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent((p) => p.Height)
            );

            
            // The form starts at the origin with width 0 and height 1; its real bounds are applied
            // later by LayoutChildren or PushPopupAsync.
            this.Children.Add(
                FormView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(1)
            );
            _BackgroundButton.Command = this.TapOutsideCommand;
        }
        
        internal DialogHostPage ParentPage
        {
            get
            {
                if (this._ParentPage == null) return null;
                return this._ParentPage.Target as DialogHostPage;
            }
            set
            {
                this._ParentPage = value != null ? new WeakReference(value) : null;
            }
        }
        internal DialogFormView FormView { get; private set; }

        public Command TapOutsideCommand { get; private set; }

        private void ExecuteTapOutside()
        {
            var form = this.FormView;
            if (form == null) return;

            var content = form.MainContent;
            if (content == null) return;

            var parent = ParentPage;
            // Taps are ignored unless the host page still exists and reports itself as opened.
            if (parent == null || !parent.IsOpened) return;

            content.TapOutsideCommand?.Execute(content);
        }

        private Rectangle GetFormBounds()
        {
            if (_FormBound != Rectangle.Zero) return _FormBound;

            double selfW = this.Width;
            double selfH = this.Height;
            var min = Math.Min(selfW, selfH);
            var horMargin = 30;
            var verMargin = 30;
            // The width is the larger of 80% of the shorter side and that side minus 30 on each
            // edge, so 1024x768 gives max(614.4, 708) = 708; the height uses the full height the
            // same way and is also 708.
            var preferedWidth = Math.Max(min * 0.8, min - horMargin * 2);
            var preferedHeight = Math.Max(selfH * 0.8, selfH - verMargin * 2);

            var content = this.FormView.MainContent;

            //calc height.
            //if content height exists, separately calc content height, 
            //and apply it to form height
            if (content != null)
            {
                content.Measure(preferedWidth, preferedHeight);
            }
            var innerSize = this.FormView.Measure(preferedWidth, preferedHeight);
            // When the content asks for VerticalExpand, the full preferred height is used;
            // otherwise the form's requested height is used, capped at the preferred height, so a
            // 400 request gives 708x400.
            var size = new Size(preferedWidth, Math.Min(preferedHeight, (content != null && content.VerticalExpand) ? preferedHeight : innerSize.Request.Height));

            double left = (selfW - size.Width) / 2;

            //top
            double top = Math.Min((selfH - size.Height) / 2, 20);

            // The form is centred horizontally at (1024 - 708) / 2 = 158, but Math.Min caps the
            // top at 20, so the example sits at y 20 rather than the centred 184.
            var bounds = new Rectangle(left, top, size.Width, size.Height);
            _FormBound = bounds;
            return bounds;
        }

        /// <summary>
        /// Push popup dialog
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task PushPopupAsync(DialogContentView content)
        {
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                throw new Exception("only for tablet");
            }

            if (content == null)
                throw new ArgumentNullException("content");

            // A push made while another is still animating returns without showing the new
            // content.
            if (_Layouting) return;

            _Layouting = true;

            var form = FormView;
            // The cache is cleared so the new content gets measured, and the hidden form is parked
            // off-screen at 1x1 before the content is swapped in.
            _FormBound = Rectangle.Zero;
            form.Opacity = 0;
            form.IsVisible = false;
            form.Layout(new Rectangle(-10, -10, 1, 1));
            form.IsVisible = true;
            form.MainContent = content;
            
            var height = Height;
            
            var bounds = GetFormBounds();


            // The view becomes visible but transparent, and the invisible form then moves over 250
            // ms to a rectangle shifted down by height - 2*top (728 for a 768-high view with top
            // 20) before the host page re-lays out its children.
            Opacity = 0;
            IsVisible = true;

            //form layout
            await form.LayoutTo(
                bounds.Offset(0, (height - bounds.Top * 2)),
                250
            );

            ParentPage.UpdateChildrenLayout_Internal();

            // Both views turn opaque, and the form slides up into its final bounds over another
            // 250 ms.
            form.Opacity = 1;
            Opacity = 1;
            await form.LayoutTo(
                bounds,
                250
            );

            // Clearing the flag lets LayoutChildren position the form again.
            _Layouting = false;
        }

        internal async Task DismissAcync()
        {
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                throw new Exception("only for tablet");
            }

            await Task.Run(() =>
            {
            });

            // The cache is cleared and the form collapsed to zero size before the host page pops
            // the dialog.
            this._FormBound = Rectangle.Zero;
            FormView.Layout(Rectangle.Zero);

            var parent = this.ParentPage;
            if (parent != null)
            {
                await parent.PopDialogAsync();
            }
        }

        /// <summary>
        /// Called by DialogFormView after its content changes, so the next layout pass measures the
        /// new content.
        /// </summary>
        internal void OnContentNavigated()
        {
            _FormBound = Rectangle.Zero;
            this.InvalidateLayout();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // A new size invalidates the cached bounds before the base class lays out the
            // children.
            _FormBound = Rectangle.Zero;
            base.OnSizeAllocated(width, height);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // Skipped during a push animation or a content swap, so the form is not snapped into
            // place mid-change.
            if (_Layouting || FormView.IsMainContentChanging) return;

            var bounds = GetFormBounds();
            FormView.Layout(bounds);
        }
    }
}
