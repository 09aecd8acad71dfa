/*
 * Android helpers for Xamarin.Forms pages: enabling and dimming toolbar menu items, walking a
 * page's visual tree, showing native alert dialogs and action sheets, and searching sorted lists.
 * The toolbar helpers act only when the page is the topmost one and the activity exposes its menu
 * through IAndroidMenuProxy. Both dialog helpers return tasks that are completed from button and
 * cancel callbacks. Each dialog is also recorded as a weak reference in a shared list.
 * CancelAllPopups cancels and empties that list, then calls CloseKeyboard, which uses GetChildren
 * to find the focused input control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.App;
using Android.Content;
using SharedUI.Drawing;
using SharedUI.Droid;
using Java.IO;

using Xamarin.Essentials;
using Xamarin.Forms;
using PlatformResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;

namespace SharedUI
{
    public static class SharedExtentions
    {
        /// <summary>
        /// Matches items by their displayed title text, scanning in menu order, and returns the
        /// first match, or null when nothing matches.
        /// </summary>
        private static IMenuItem GetItem(this IMenu menu, string name)
        {
            if (menu == null) { throw new ArgumentNullException("menu"); }

            for (int i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                // A null item ends the search at once, so items after it are never examined.
                if (item == null) { return null; }

                if (item.TitleFormatted.ToString() == name)
                {
                    return item;
                }
            }

            return null;
        }

        public static bool SetToolbarItemEnabled(this Page page, string name, bool isEnabled)
        {
            if (page == null) { throw new ArgumentNullException("page"); }

            // The activity menu belongs to the topmost page, so a call made for any other page is
            // refused instead of changing the wrong toolbar.
            if (Tools.GetTopmostPage() != page) { return false; }

            var activity = Xamarin.Essentials.Platform.CurrentActivity as IAndroidMenuProxy;
            if (activity == null || activity.Menu == null) return false;

            var menu = activity.Menu;

            try
            {
                var item = menu.GetItem(name);
                if (item == null) { return false; }

                item.SetEnabled(isEnabled);

                // アイコンの色設定
                var icon = item.Icon;
                if (icon != null)
                {
                    // Mutate gives this drawable its own state, so the color filter does not
                    // spread to other uses of the same icon resource.
                    icon.Mutate();
                    if (isEnabled)
                    {
                        icon.ClearColorFilter();
                    }
                    else
                    {
                        // The disabled look multiplies the icon by white with alpha 64 out of 255,
                        // which keeps its colors but scales its opacity to about a quarter.
                        var color = Android.Graphics.Color.White;
                        color.A = 64;
                        // BlendModeColorFilter and BlendMode exist only from API 29 (Q), so older
                        // systems use the PorterDuff overload, which gives the same multiply
                        // result.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                        {
                            icon.SetColorFilter(new BlendModeColorFilter(color, BlendMode.Modulate));
                        }
                        else
                        {
                            icon.SetColorFilter(color, PorterDuff.Mode.Multiply);
                        }
                    }

                    // True only when the item has an icon; an item without one is still enabled or
                    // disabled, but the call reports false.
                    return true;
                }

                return false;
            }
            catch (System.Exception ex)
            {
                var message = ex.Message; // debug info
                throw;
            }
        }

        /// <summary>
        /// ツールバーのアイコンを変更する。
        /// </summary>
        [Obsolete("アイコンの変更は ToolbarItem の Iconプロパティ をバインドして行って下さい。")]
        public static bool SetToolbarItemIcon(this Page page, string name, string resourceName)
        {
            if (page == null) { throw new ArgumentNullException("page"); }

            if (Tools.GetTopmostPage() != page) { return false; }

            // Unlike SetToolbarItemEnabled, this method finds the activity through Forms.Context.
            var activity = Xamarin.Forms.Forms.Context as IAndroidMenuProxy;
            if (activity == null || activity.Menu == null) return false;

            var menu = activity.Menu;

            try
            {
                var item = menu.GetItem(name);
                if (item == null) { return false; }

                var drawable = PlatformResourceManager.GetDrawable(Forms.Context.Resources, resourceName);
                // A missing drawable throws instead of returning false; the catch block below
                // rethrows it.
                if (drawable == null) { throw new FileNotFoundException(string.Format("リソース {0} は存在しません。", resourceName)); }
                drawable.Mutate();
                // The new icon gets the same dimming as SetToolbarItemEnabled when the item is
                // disabled, so swapping icons keeps the disabled look.
                if (item.IsEnabled)
                {
                    drawable.ClearColorFilter();
                }
                else
                {
                    var color = Android.Graphics.Color.White;
                    color.A = 64;
                    drawable.SetColorFilter(color, PorterDuff.Mode.Multiply);
                }

                item.SetIcon(drawable);

                return true;
            }
            catch (System.Exception ex)
            {
                var message = ex.Message; // debug info
                throw;
            }
        }

        //-----------------------------------------------------------------------------------------------
        public static IEnumerable<VisualElement> GetChildren(this VisualElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            var result = new List<VisualElement>();

            // The results are in depth-first pre-order (each element before its children), and the
            // starting element itself is left out.
            GetChildrenInternal(element, result, ignoreSelf:true);

            return result;
        }

        /// <summary>
        /// Only content pages, content views, scroll views, layouts with a Children list and table
        /// views are descended into; any other element is added but its insides are not walked.
        /// </summary>
        private static void GetChildrenInternal(VisualElement element, List<VisualElement> results, bool ignoreSelf=false)
        {
            if (!ignoreSelf) { results.Add(element); }

            if (element is ContentPage)
            {
                var page = (ContentPage)element;
                if (page.Content == null) return;
                GetChildrenInternal(page.Content, results);
            }
            else if (element is ContentView)
            {
                var view = (ContentView)element;
                if (view.Content == null) return;
                GetChildrenInternal(view.Content, results);
            }
            else if (element is ScrollView)
            {
                var scrollView = (ScrollView)element;
                if (scrollView.Content == null) return;
                GetChildrenInternal(scrollView.Content, results);
            }
            else if (element is IViewContainer<Xamarin.Forms.View>)
            {
                var container = element as IViewContainer<Xamarin.Forms.View>;
                if (container == null) return;
                foreach(var child in container.Children)
                {
                    GetChildrenInternal(child, results);
                }
            }
            else if (element is TableView)
            {
                var view = (TableView)element;
                if (view.Root == null) { return; }

                // Flattens every section's cells and keeps only ViewCell instances, so text,
                // switch and other built-in cells add nothing to the results.
                var cells = view.Root.Cast<TableSection>().SelectMany(section => section.Cast<Cell>(), (section, cell) => new { section, cell }).Where(c => c.cell is ViewCell).Select(c => c.cell as ViewCell);
                foreach(var cell in cells)
                {
                    if (cell.View == null) { continue; }

                    GetChildrenInternal(cell.View, results);
                }
            }
        }

        /// <summary>
        /// 画面解像度から論理座標を求める
        /// </summary>
        public static Size GetDisplaySize()
        {
            var metric = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            // Taking min and max removes whatever orientation the display info reports; the
            // current orientation then decides the order, so 1080x1920 in landscape becomes 1920
            // wide and 1080 high.
            var physWidth = Math.Min(metric.Width, metric.Height);
            var physHeight = Math.Max(metric.Width, metric.Height);
            var portrait = DeviceHelper.IsPortrait;

            var physSize = new Size(portrait ? physWidth : physHeight,
                                    (portrait) ? physHeight : physWidth);

            return physSize.ToXamarinForms();
        }

        public static Task DisplayAlertExt(this Page page, string title, string message, string cancel)
        {
            // Passes no accept text, so only the negative button is shown and the task completes
            // with false when it is dismissed.
            return DisplayAlertExt(page, title, message, null, cancel);
        }

        public static Task<bool> DisplayAlertExt(this Page page, string title, string message, string accept, string cancel)
        {
            if (page == null) { throw new ArgumentNullException("page"); }
            // The negative button is always added, so a missing or empty cancel text is rejected.
            if (String.IsNullOrEmpty(cancel)) { throw new ArgumentNullException("cancel"); }

            var result = new TaskCompletionSource<bool>();

            EventHandler onCanceled = null;
            // The handler detaches itself when called with the dialog as sender. TrySetResult
            // ignores any later completion, so a positive press followed by a cancel cannot fault
            // the task.
            onCanceled = (sender2, e2) =>
            {
                var dialog = sender2 as AlertDialog;
                if (dialog != null)
                {
                    dialog.CancelEvent -= onCanceled;
                }
                result.TrySetResult(false);
            };

            var builder = new AlertDialog.Builder(Xamarin.Essentials.Platform.CurrentActivity);

            var alert = builder.Create();
            alert.SetTitle(title);
            alert.SetMessage(message);

            if (!String.IsNullOrEmpty(accept))
            {
                alert.SetButton((int)DialogButtonType.Positive, accept, (o, args) =>
                {
                    result.TrySetResult(true);
                });
            }

            // The negative button goes through onCanceled, so pressing it and dismissing the
            // dialog both give false.
            alert.SetButton((int)DialogButtonType.Negative, cancel, (o, args) => {
                onCanceled(null, null);
            });

            alert.CancelEvent += onCanceled;
            alert.Show();

            // Weak references let dismissed dialogs be collected. Dead entries are pruned on each
            // add so the list stays small, and the lock guards the shared static list.
            lock (s_alertDialogs)
            {
                s_alertDialogs.Add(new WeakReference(alert));
                s_alertDialogs.RemoveAll(w => !w.IsAlive);
            }

            return result.Task;
        }

        public static Task<string> DisplayActionSheetExt(this Page page, string title, string cancel, string destruction, params string[] buttons)
        {
            // An empty cancel text counts as none, so no cancel button is added.
            if (String.IsNullOrEmpty(cancel)) { cancel = null; }

            var result = new TaskCompletionSource<string>();
            var builder = new AlertDialog.Builder(Xamarin.Essentials.Platform.CurrentActivity);
            builder.SetTitle(title);
            builder.SetItems(buttons,
                (sender, args) =>
                {
                    // args.Which is the index of the tapped entry in buttons, so the result is
                    // that entry's text.
                    result.TrySetResult(buttons[args.Which]);
                });
            if (!String.IsNullOrEmpty(cancel))
            {
                // The cancel text uses the positive button slot and destruction uses the negative
                // one. Each completes the task with its own text.
                builder.SetPositiveButton(cancel,
                    (sender, args) =>
                    {
                        result.TrySetResult(cancel);
                    }
                );
            }

            if (!String.IsNullOrEmpty(destruction))
            {
                builder.SetNegativeButton(destruction,
                    (sender, args) =>
                    {
                        result.TrySetResult(destruction);
                    });
            }

            var alert = builder.Create();
            builder.Dispose();
            // Tapping outside the dialog raises CancelEvent, which completes the task with null,
            // so null means dismissed without a choice.
            alert.SetCanceledOnTouchOutside(true);
            alert.CancelEvent += (sender, e) =>
            {
                result.TrySetResult(null);
            };

            alert.Show();

            lock (s_alertDialogs)
            {
                s_alertDialogs.Add(new WeakReference(alert));
                s_alertDialogs.RemoveAll(w => !w.IsAlive);
            }

            return result.Task;
        }

        /// <summary>
        /// 表示しているダイアログ類を全て閉じる
        /// </summary>
        public static void CancelAllPopups()
        {
            lock (s_alertDialogs)
            {
                foreach (var weak in s_alertDialogs)
                {
                    var alert = weak.Target as AlertDialog;
                    if (alert == null) continue;

                    // A zero handle means the underlying Java object is gone, and calling
                    // IsShowing on it would fail.
                    if (alert.Handle == System.IntPtr.Zero) continue; // disposed

                    if (alert.IsShowing)
                    {
                        alert.Cancel();
                    }
                }
                // Every entry is dropped, including dialogs that were not showing.
                s_alertDialogs.Clear();
            }

            CloseKeyboard(Tools.GetTopmostPage());
        }

        static readonly List<WeakReference> s_alertDialogs = new List<WeakReference>();

        public static void CloseKeyboard(this VisualElement parent)
        {
            if (parent == null) return;

            // Only the first focused input control found (picker, date or time picker, entry or
            // editor) is unfocused, so its keyboard or picker closes.
            var v = parent.GetChildren()
                .Where(e => e.IsFocused)
                .Where(e => e is Picker || e is DatePicker || e is TimePicker || e is Entry || e is Editor)
                .FirstOrDefault();

            if (v != null)
            {
                v.Unfocus();
            }
        }

        //-------------------------------------------------------------------

        public static float MaxIfNotZero(this float source, float value)
        {
            // Zero passes through unchanged. With value 5: a source of 0 returns 0, 3 returns 5,
            // and -2 returns 5.
            if (source != 0f)
            {
                return Math.Max(source, value);
            }

            return source;
        }

        public static double MaxIfNotZero(this double source, double value)
        {
            if (source != 0)
            {
                return Math.Max(source, value);
            }

            return source;
        }

        /// <summary>
        /// The list must be sorted ascending by keySelector under comparer. An exact match returns
        /// its index; otherwise option chooses a neighbor or throws.
        /// </summary>
        public static int IndexOfBinarySearchNearly<T, TKey>(this IList<T> list, Func<T, TKey> keySelector, TKey key, Func<TKey, TKey, int> comparer, BinarySearchOption option)
        {
            int min = 0;
            int max = list.Count;
            while (min < max)
            {
                var mid = (max + min) / 2;
                var item = list[mid];
                var midKey = keySelector(item);
                var ret = comparer(midKey, key);
                if (ret < 0)
                {
                    min = mid + 1;
                }
                else if (ret > 0)
                {
                    // The upper bound moves below mid, so the loop can end with min equal to max
                    // on an index that was never compared.
                    max = mid - 1;
                }
                else
                {
                    return mid;
                }
            }

            // Checks that last uncompared index for an exact match.
            if (min == max && min < list.Count && comparer(keySelector(list[min]), key) == 0)
            {
                return min;
            }

            // Example with keys 10, 20, 30, 40 and key 25: mid 2 (30) sets max to 1, then mid 0
            // (10) sets min to 1. List[1] is 20, not 25, so PreferSmaller returns 1 and
            // PreferLarger returns 2.
            switch (option)
            {
                case BinarySearchOption.PreferSmaller:
                    {
                        // Scans down from the larger bound, clamped into the list, for the first
                        // key strictly below the target. If none is smaller it returns 0, so key 5
                        // in the example gives index 0, even though that key (10) is larger.
                        for (int i = System.Math.Min(System.Math.Max(System.Math.Max(min, max), 0), list.Count - 1); 0 <= i; i--)
                        {
                            var item = list[i];
                            var itemKey = keySelector(item);
                            if (comparer(itemKey, key) < 0)
                            {
                                return i;
                            }
                        }
                        return 0;
                    }

                case BinarySearchOption.PreferLarger:
                    {
                        // Scans up from the smaller bound for the first key strictly above the
                        // target. If none is larger it returns the last index.
                        for (int i = System.Math.Min(System.Math.Max(System.Math.Min(min, max), 0), list.Count - 1); i < list.Count; i++)
                        {
                            var item = list[i];
                            var itemKey = keySelector(item);
                            if (comparer(itemKey, key) > 0)
                            {
                                return i;
                            }
                        }
                        return list.Count - 1;
                    }

                case BinarySearchOption.ExceptionNotFound:
                default:
                    // With no exact match, ExceptionNotFound and any unlisted option value throw.
                    throw new InvalidOperationException($"Item not found");
            }
        }

        public static T BinarySearchNearly<T, TKey>(this IList<T> list, Func<T, TKey> keySelector, TKey key, Func<TKey, TKey, int> comparer, BinarySearchOption option)
        {
            // Has the same sortedness rule and options, but returns the element instead of its
            // index.
            var index = IndexOfBinarySearchNearly(list, keySelector, key, comparer, option);
            return list[index];
        }
    }
}
