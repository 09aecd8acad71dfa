/*
 * Builds the reference dialog in code: a search entry, a row of scope buttons and a candidate
 * list, each bound by name to view model properties. Two private bindable properties connect to
 * the view model. SearchScope is written back when a scope button is pressed, and a change in
 * SegmentInfos rebuilds the buttons. When the binding context changes, the page takes its title
 * and loads the saved search settings. Tapping outside the dialog closes it.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 参照画面 (一覧から項目を選ぶダイアログ)。BindingContext は RefViewModelBase です:
    /// 検索文字列、検索範囲のボタン、候補の一覧を表示し、選んだ行を ViewModel の SelectedItem に渡します。
    /// </summary>
    public class RefPage : DialogContentView
    {
        /// <summary>
        /// 検索範囲 (ViewModel の SearchScope と双方向)。
        /// </summary>
        private static readonly BindableProperty SearchScopeProperty = BindableProperty.Create("SearchScope", typeof(int), typeof(RefPage), 0, BindingMode.TwoWay);

        /// <summary>
        /// 検索範囲のボタンの情報 (ViewModel の SegmentInfos)。
        /// </summary>
        private static readonly BindableProperty SegmentInfosProperty = BindableProperty.Create("SegmentInfos", typeof(IList<SegmentInfo>), typeof(RefPage),
            propertyChanged: (bindable, oldValue, newValue) => ((RefPage)bindable).CreateScopeButtons((IList<SegmentInfo>)newValue));

        /// <summary>
        /// Holds one column per scope button; CreateScopeButtons rebuilds its contents as a whole.
        /// </summary>
        private readonly Grid m_ScopeButtons;

        public RefPage()
        {
            this.SetBinding(SearchScopeProperty, new Binding("SearchScope", BindingMode.TwoWay));

            var search = new PcaEntry();
            search.SetBinding(Entry.TextProperty, new Binding("SearchString", BindingMode.TwoWay));
            this.m_ScopeButtons = new Grid { ColumnSpacing = 0 };
            this.m_ScopeButtons.SetBinding(IsVisibleProperty, new Binding("ScopeButtonVisible"));
            var list = new ListView();
            list.SetBinding(ListView.ItemsSourceProperty, new Binding("Items"));
            list.SetBinding(ListView.ItemTemplateProperty, new Binding("CellTemplate"));
            list.SetBinding(ListView.RowHeightProperty, new Binding("RowHeight"));
            // Two-way, so tapping a row writes the chosen item back to the view model.
            list.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            this.Content = new StackLayout { Spacing = 0, Children = { search, this.m_ScopeButtons, list } };
            // This property's change callback fills m_ScopeButtons, so it is bound only after the
            // grid exists.
            this.SetBinding(SegmentInfosProperty, new Binding("SegmentInfos"));

            this.TapOutsideCommand = new Command<DialogContentView>(async view => await view.PopAsync());
        }

        /// <summary>
        /// ViewModel が決まったら、タイトルを設定し、保存された検索条件を読み込ませます。
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.Title = (this.BindingContext as IRefViewModel)?.Title;
            if (this.BindingContext is IRefLoadProfile profile)
            {
                // LoadProfile runs before OnProfileLoaded, and both run again each time the
                // binding context changes to such a view model.
                profile.LoadProfile();
                profile.OnProfileLoaded();
            }
        }

        /// <summary>
        /// 検索範囲のボタンを並べます。押すと ViewModel の SearchScope をそのボタンの番号にします。
        /// </summary>
        private void CreateScopeButtons(IList<SegmentInfo> infos)
        {
            // Children and columns are cleared together so that no old buttons remain. A null list
            // leaves the row empty.
            this.m_ScopeButtons.Children.Clear();
            this.m_ScopeButtons.ColumnDefinitions.Clear();
            for (int i = 0; infos != null && i < infos.Count; i++)
            {
                // Copied on each iteration so that each button's command captures its own index
                // rather than the shared loop variable.
                var scope = i;
                var button = new SegmentButton
                {
                    Text = infos[i].Text,
                    IsRadioButton = true,
                    SegmentType = i == 0 ? SegmentButton.SegmentTypes.Left : i == infos.Count - 1 ? SegmentButton.SegmentTypes.Right : SegmentButton.SegmentTypes.Center,
                    Command = new Command(() => this.SetValue(SearchScopeProperty, scope)),
                };
                button.SetValue(Grid.ColumnProperty, i);
                this.m_ScopeButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = infos[i].Width });
                this.m_ScopeButtons.Children.Add(button);
            }
        }
    }
}
