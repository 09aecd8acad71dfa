/*
 * An entry control with a two-way bindable default number and focus-change command that reports
 * whether it still needs a number and lets code ask its view to show the keyboard through an
 * event.
 */
using System;
using Xamarin.Forms;

using SharedUI;

namespace AccApp
{
    public class A010NumEntry : PcaEntry
    {
        public static readonly BindableProperty DefaultNumberProperty =
            BindableProperty.Create("DefaultNumber", typeof(int), typeof(A010NumEntry), 0, BindingMode.TwoWay);
        public static readonly BindableProperty FocusChangedCommandProperty =
            BindableProperty.Create("FocusChangedCommand", typeof(Command), typeof(A010NumEntry), default(Command), BindingMode.TwoWay);

        public int DefaultNumber
        {
            get => (int)GetValue(DefaultNumberProperty);
            set => SetValue(DefaultNumberProperty, value);
        }
        public Command FocusChangedCommand
        {
            get => (Command)GetValue(FocusChangedCommandProperty);
            set => SetValue(FocusChangedCommandProperty, value);
        }
        public bool IsNeedGetNum
        {
            // True only when DefaultNumber is zero and Text is null or empty, so a typed value or
            // any nonzero default makes it false.
            get => DefaultNumber == 0 && string.IsNullOrEmpty(Text);
        }

        public event EventHandler DemandShowKeyboard;
        public void FireDemandShowKeyboard()
        {
            if (DemandShowKeyboard != null) DemandShowKeyboard(this, EventArgs.Empty);
        }
    }
}
