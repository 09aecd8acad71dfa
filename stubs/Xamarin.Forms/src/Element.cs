// 代役 (stand-in): Xamarin.Forms の Element / NavigableElement / VisualElement / View (親子関係、BindingContext の継承、名前スコープ、配置)。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class Element : BindableObject
	{
		Element _parent;

		public Element Parent
		{
			get => _parent;
			set
			{
				if (_parent == value) return;
				_parent = value;
				SetInheritedBindingContext(this, value?.BindingContext);
			}
		}

		/// <summary>XAML の x:Name を登録する名前スコープ (XAML のルートだけが持つ)。</summary>
		internal NameScope NameScope { get; set; }

		/// <summary>BindingContext を受け継ぐ子。</summary>
		internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

		protected override void OnBindingContextChanged()
		{
			foreach (var child in LogicalChildren.ToList())
			{
				if (child != null) SetInheritedBindingContext(child, BindingContext);
			}
			base.OnBindingContextChanged();
		}
	}

	/// <summary>子要素の親を設定する一覧。</summary>
	class ElementCollection<T> : ObservableCollection<T> where T : Element
	{
		readonly Element _owner;

		public ElementCollection(Element owner) { _owner = owner; }

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			item.Parent = _owner;
		}

		protected override void SetItem(int index, T item)
		{
			this[index].Parent = null;
			base.SetItem(index, item);
			item.Parent = _owner;
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (var item in this) item.Parent = null;
			base.ClearItems();
		}
	}

	public static class NameScopeExtensions
	{
		/// <summary>要素から親へたどり、最初の名前スコープで名前を引く。</summary>
		public static T FindByName<T>(this Element element, string name)
		{
			for (var e = element; e != null; e = e.Parent)
			{
				if (e.NameScope != null) return e.NameScope.FindByName(name) is T found ? found : default;
			}
			return default;
		}
	}

	public class NavigableElement : Element
	{
		/// <summary>この要素の属するページのナビゲーション。</summary>
		public INavigation Navigation => new Navigator(this);
	}

	public class VisualElement : NavigableElement
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);

		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
		public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }

		public Rectangle Bounds { get; private set; } = new Rectangle(0, 0, -1, -1);
		public double X => Bounds.X;
		public double Y => Bounds.Y;
		public double Width => Bounds.Width;
		public double Height => Bounds.Height;
		public bool IsFocused { get; private set; }

		public event EventHandler SizeChanged;

		/// <summary>位置と大きさを決める。大きさが変われば OnSizeAllocated と SizeChanged。</summary>
		public void Layout(Rectangle bounds)
		{
			var old = Bounds;
			Bounds = bounds;
			if (old.Width == bounds.Width && old.Height == bounds.Height) return;
			OnSizeAllocated(bounds.Width, bounds.Height);
			SizeChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnSizeAllocated(double width, double height) { }

		/// <summary>要求された大きさ (無ければ与えられた大きさ)。</summary>
		public SizeRequest Measure(double widthConstraint, double heightConstraint)
			=> new SizeRequest(new Size(WidthRequest >= 0 ? WidthRequest : widthConstraint, HeightRequest >= 0 ? HeightRequest : heightConstraint));

		/// <summary>キーボードの入力先にする (端末が無いので、状態だけ)。</summary>
		public bool Focus() => IsFocused = true;
		public void Unfocus() => IsFocused = false;

		/// <summary>
		/// Both do nothing here, while Xamarin uses them to hold back change processing until the
		/// batch is committed.
		/// </summary>
		public void BatchBegin() { }
		public void BatchCommit() { }
	}

	public class View : VisualElement
	{
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

		public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
		public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

		public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
	}

	public interface IGestureRecognizer { }

	public class TapGestureRecognizer : Element, IGestureRecognizer
	{
		/// <summary>
		/// Nothing in this stub raises Tapped; Xamarin raises it from platform taps and also runs
		/// the recognizer's Command, which this stub lacks.
		/// </summary>
		public event EventHandler Tapped;
	}

	public static class ViewExtensions
	{
		/// <summary>アニメーションなしで位置を移す。</summary>
		public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250)
		{
			// length is ignored, unlike Xamarin, which animates over that many milliseconds; the
			// task is finished with true before it is returned.
			view.Layout(bounds);
			return Task.FromResult(true);
		}
	}
}

namespace Xamarin.Forms.Internals
{
	/// <summary>x:Name → 要素。</summary>
	public class NameScope
	{
		readonly Dictionary<string, object> _names = new Dictionary<string, object>();

		public void RegisterName(string name, object scopedElement) => _names.Add(name, scopedElement);

		public object FindByName(string name) => _names.TryGetValue(name, out var found) ? found : null;
	}
}
