/*
 * A scroll view with a two-way bindable FileName string that defaults to empty and has no other
 * behavior.
 */
using Xamarin.Forms;

namespace AccApp
{
    public class PhotoScrollView : ScrollView
    {
        public static readonly BindableProperty FileNameProperty =
            BindableProperty.Create("FileName", typeof(string), typeof(PhotoImage), string.Empty, BindingMode.TwoWay);

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }
    }
}
