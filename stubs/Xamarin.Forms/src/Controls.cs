// 代役 (stand-in): Xamarin.Forms のコントロール (Button, Label, Entry, Editor, Picker, Switch, Image, BoxView, WebView, ListView, Cell, ToolbarItem, DataTemplate …)。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class Button : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button),
			propertyChanging: (b, o, n) => { if (o is ICommand c) c.CanExecuteChanged -= ((Button)b).OnCanExecuteChanged; },
			propertyChanged: (b, o, n) => { if (n is ICommand c) c.CanExecuteChanged += ((Button)b).OnCanExecuteChanged; ((Button)b).OnCanExecuteChanged(null, null); });
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button),
			propertyChanged: (b, o, n) => ((Button)b).OnCanExecuteChanged(null, null));
		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1.0);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), 14.0);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

		/// <summary>押す (プラットフォームの代わり): 実行できれば Command を実行する。</summary>
		public void SendClicked()
		{
			// Only the Command runs here, and no Clicked or Pressed event is raised, unlike
			// Xamarin, whose click also raises Clicked.
			if (IsEnabled && Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
		}

		void OnCanExecuteChanged(object sender, EventArgs e) => IsEnabled = Command?.CanExecute(CommandParameter) ?? true;
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label));
		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label));
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label));
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Label));
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), 14.0);
		public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Label));

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
		public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
	}

	public class InputView : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), defaultBindingMode: BindingMode.TwoWay);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	}

	public class Entry : InputView
	{
		/// <summary>
		/// A plain property here, not a BindableProperty as in Xamarin, so it cannot be bound or
		/// styled and raises no change notification.
		/// </summary>
		public bool IsPassword { get; set; }
	}

	public class Editor : InputView { }

	/// <summary>Xamarin と同じく、Date は MinimumDate から MaximumDate の範囲に収められる。</summary>
	public class DatePicker : View
	{
		public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), DateTime.Today, BindingMode.TwoWay,
			coerceValue: (b, value) =>
			{
				var picker = (DatePicker)b;
				var date = ((DateTime)value).Date;
				if (date > picker.MaximumDate) date = picker.MaximumDate;
				if (date < picker.MinimumDate) date = picker.MinimumDate;
				return date;
			});
		/// <summary>
		/// This stub only coerces, unlike Xamarin, which also rejects a MinimumDate later than
		/// MaximumDate with an ArgumentException; here such a value is accepted.
		/// </summary>
		public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1),
			coerceValue: (b, value) =>
			{
				var picker = (DatePicker)b;
				var date = ((DateTime)value).Date;
				if (picker.Date < date) picker.Date = date;
				return date;
			});
		public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31),
			coerceValue: (b, value) =>
			{
				var picker = (DatePicker)b;
				var date = ((DateTime)value).Date;
				if (picker.Date > date) picker.Date = date;
				return date;
			});
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DatePicker), Color.Black);

		public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
		public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
		public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	}

	public class TimePicker : View { }

	public class Picker : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker));
		/// <summary>
		/// SelectedIndex is not coerced into the range of ItemsSource as Xamarin does, so any int,
		/// such as 5 on a two-item list, is stored as given.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), Color.Black);

		public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	}

	public class Switch : View
	{
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay);

		public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
	}

	public class BoxView : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView));

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	public abstract class ImageSource : Element
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };
	}

	public sealed class FileImageSource : ImageSource
	{
		public string File { get; set; }
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
		public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image));

		public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
		public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
	}

	public abstract class WebViewSource : BindableObject { }

	public sealed class UrlWebViewSource : WebViewSource
	{
		public string Url { get; set; }
	}

	/// <summary>
	/// Carries no data, unlike Xamarin, whose navigated arguments give the URL, source, navigation
	/// kind and result.
	/// </summary>
	public class WebNavigatedEventArgs : EventArgs { }

	/// <summary>
	/// ブラウザーの代わり: file:///android_asset/… は、読み込まれたアセンブリに AndroidAsset として埋め込んだ "Assets/…" から読む
	/// (無いアセットはエラー)。ネットワークは無いので https などは取りに行かない。表示したページを戻る履歴に持つ。
	/// </summary>
	public class WebView : View
	{
		const string AssetUrl = "file:///android_asset/";

		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
			propertyChanged: (b, o, n) => { if (n is UrlWebViewSource source) ((WebView)b).Navigate(source.Url); });

		readonly Stack<string> _history = new Stack<string>();

		public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

		/// <summary>表示しているページの HTML (画面の代わり)。取りに行かない URL では null。</summary>
		public string Html { get; private set; }

		/// <summary>
		/// Computed from this stub's own history, whereas in Xamarin it is a bindable property the
		/// platform sets.
		/// </summary>
		public bool CanGoBack => _history.Count > 1;

		public event EventHandler<WebNavigatedEventArgs> Navigated;

		/// <summary>履歴の一つ前のページを表示する。</summary>
		public void GoBack()
		{
			if (!CanGoBack) return;
			_history.Pop();
			Html = Load(_history.Peek());
			Navigated?.Invoke(this, new WebNavigatedEventArgs());
		}

		void Navigate(string url)
		{
			Html = Load(url);
			_history.Push(url);
			Navigated?.Invoke(this, new WebNavigatedEventArgs());
		}

		static string Load(string url)
		{
			if (!url.StartsWith(AssetUrl)) return null;
			var name = "Assets/" + url.Substring(AssetUrl.Length);
			var stream = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetManifestResourceStream(name)).FirstOrDefault(s => s != null)
				?? throw new FileNotFoundException("アセットがありません: " + url, name);
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}
	}

	/// <summary>セルやビューを作るテンプレート。</summary>
	public class DataTemplate
	{
		readonly Func<object> _loadTemplate;

		public DataTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate; }
		public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }

		public object CreateContent() => _loadTemplate();
	}

	public abstract class Cell : Element
	{
		/// <summary>セルの高さ (-1: 一覧の行の高さ)。</summary>
		public double Height { get; set; } = -1;

		/// <summary>描く高さ: Height、無ければ親の ListView の RowHeight。</summary>
		public double RenderHeight => Height > 0 ? Height : (Parent as ListView)?.RowHeight ?? -1;

		/// <summary>
		/// No member of this stub calls OnAppearing or OnDisappearing, while in Xamarin the
		/// platform raises them as cells are shown and hidden.
		/// </summary>
		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }
	}

	[ContentProperty("View")]
	public class ViewCell : Cell
	{
		View _view;

		public View View
		{
			get => _view;
			set
			{
				ContentView.Reparent(this, _view, value);
				_view = value;
			}
		}

		internal override IEnumerable<Element> LogicalChildren => new Element[] { _view };
	}

	public sealed class TableSection : List<Cell> { }
	public sealed class TableRoot : List<TableSection> { }

	public class TableView : View
	{
		public TableRoot Root { get; set; }
	}

	public class ItemsView<TVisual> : View where TVisual : BindableObject
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>));

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
	}

	public class SelectedItemChangedEventArgs : EventArgs
	{
		public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
		public object SelectedItem { get; }
	}

	public class ListView : ItemsView<Cell>
	{
		public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
		public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView));
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView),
			defaultBindingMode: BindingMode.OneWayToSource,
			propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));

		public ListView() { }
		/// <summary>
		/// The strategy is ignored here, while Xamarin keeps it as CachingStrategy and uses it to
		/// decide how cells are reused.
		/// </summary>
		public ListView(ListViewCachingStrategy strategy) { }

		public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
		public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
	}

	public class ToolbarItem : Element
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToolbarItem));
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToolbarItem),
			propertyChanging: (b, o, n) => { if (o is ICommand c) c.CanExecuteChanged -= ((ToolbarItem)b).OnCanExecuteChanged; },
			propertyChanged: (b, o, n) => { if (n is ICommand c) c.CanExecuteChanged += ((ToolbarItem)b).OnCanExecuteChanged; ((ToolbarItem)b).OnCanExecuteChanged(null, null); });
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(ToolbarItem), true);

		readonly Action _activated;

		public ToolbarItem() { }

		/// <summary>アイコンはこの端末では描かない。</summary>
		public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
		{
			// Order and priority are dropped too, unlike Xamarin, which stores them, and the
			// action is kept for Activate instead of being attached to a Clicked event.
			Text = name;
			_activated = activated;
		}

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

		/// <summary>選ぶ (プラットフォームの代わり): Command を実行し、作るときに渡された動作を呼ぶ。</summary>
		public void Activate()
		{
			// Xamarin passes CommandParameter to Command and raises Clicked; this stub has neither
			// CommandParameter nor Clicked, so Command always gets null.
			if (!IsEnabled) return;
			Command?.Execute(null);
			_activated?.Invoke();
		}

		void OnCanExecuteChanged(object sender, EventArgs e) => IsEnabled = Command?.CanExecute(null) ?? true;
	}
}
