/*
 * Builds a menu page in code: a ListView bound to Items of the BindingContext, with each row
 * showing an icon and title bound to MenuPageItem, and a toolbar item that pushes
 * MenuSettingsPage. The page title is AppInfo.CurrentTitle only when the app context reports a
 * service login. Choosing a row clears the selection and runs the item's OnClicked.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// メニュー画面。BindingContext の MenuPageViewModelBase.Items を一覧にし、選ばれた項目のアクションを実行します。
    /// </summary>
    public class MenuPage : ContentPage
    {
        public MenuPage()
        {
            var context = PcaAppContext.Instance;
            // Read once when the page is built, so a later login does not change the title.
            this.Title = context.IsServiceLoggedIn ? AppInfo.CurrentTitle : string.Empty;

            var list = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var icon = new Image();
                    icon.SetBinding(Image.SourceProperty, new Binding(nameof(MenuPageItem.IconSource)));
                    var title = new Label { VerticalTextAlignment = TextAlignment.Center };
                    title.SetBinding(Label.TextProperty, new Binding(nameof(MenuPageItem.Title)));
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { icon, title } } };
                }),
            };
            list.SetBinding(ListView.ItemsSourceProperty, new Binding(nameof(MenuPageViewModelBase.Items)));
            list.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem is MenuPageItem item)
                {
                    // Clearing the selection lets the same item be chosen again. Setting null
                    // raises ItemSelected once more, and the type pattern skips that null.
                    list.SelectedItem = null;
                    item.OnClicked();
                }
            };
            this.Content = list;

            this.ToolbarItems.Add(new ToolbarItem("設定", null, async () => await this.Navigation.PushAsync(new MenuSettingsPage())));
        }
    }
}
