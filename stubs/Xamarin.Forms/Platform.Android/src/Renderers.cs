// 代役 (stand-in): Xamarin.Forms.Platform.Android のレンダラー (Droid のコードが継承する基底クラス) と Platform。
// SetElement で要素を受け取ると OnElementChanged を呼び、要素のプロパティ変更を OnElementPropertyChanged に送る。
// 各コントロールのレンダラーは OnElementChanged でネイティブのビューを作る。画面がないので、それ以上は描かない。
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;
using AButton = Android.Widget.Button;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(Xamarin.Forms.Platform.Android.LabelRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(Xamarin.Forms.Platform.Android.ButtonRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.BoxView), typeof(Xamarin.Forms.Platform.Android.BoxRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(Xamarin.Forms.Platform.Android.EditorRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(Xamarin.Forms.Platform.Android.DatePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(Xamarin.Forms.Platform.Android.PickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(Xamarin.Forms.Platform.Android.NavigationRenderer))]

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		AView View { get; }
		void SetElement(VisualElement element);
	}

	public class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		public VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }

		VisualElement IVisualElementRenderer.Element => Element;
		AView IVisualElementRenderer.View => this;
		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null) element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
	}

	/// <summary>登録されたレンダラーのない要素のレンダラー。</summary>
	public class DefaultRenderer : VisualElementRenderer<VisualElement>
	{
		public DefaultRenderer(Context context) : base(context) { }
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) RemoveView(Control);
			Control = control;
			AddView(control);
		}
	}

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		public LabelRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			// Each renderer here only creates an empty native view, and the same holds for the
			// renderers below; the element's text, colours and fonts are never copied into
			// Control, whereas Xamarin.Forms keeps them in step on every property change.
			if (e.NewElement != null && Control == null) SetNativeControl(new TextView(Context));
			base.OnElementChanged(e);
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, AButton>
	{
		public ButtonRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new AButton(Context));
			base.OnElementChanged(e);
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		public EntryRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class EditorRenderer : ViewRenderer<Editor, EditText>
	{
		public EditorRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
	{
		public DatePickerRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		public PickerRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class BoxRenderer : VisualElementRenderer<BoxView>
	{
		public BoxRenderer(Context context) : base(context) { }
	}

	/// <summary>NavigationPage のレンダラー。ページのスタックは Xamarin.Forms の代役が持つので、押す時に何もしない。</summary>
	public class NavigationRenderer : VisualElementRenderer<NavigationPage>
	{
		public NavigationRenderer(Context context) : base(context) { }

		/// <summary>
		/// This returns true without pushing any native view or fragment, whereas Xamarin.Forms
		/// animates the new page onto the screen.
		/// </summary>
		protected virtual Task<bool> OnPushAsync(Page view, bool animated) => Task.FromResult(true);
	}

	public class CellRenderer
	{
		/// <summary>セルを並べる親 (ListView など)。</summary>
		public View ParentView { get; set; }

		protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new AView(context);
	}

	public class ViewCellRenderer : CellRenderer
	{
		protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
			=> Platform.CreateRendererWithContext(((ViewCell)item).View, context).View;
	}

	public static class Platform
	{
		/// <summary>要素の型 (無ければその基底の型) に ExportRenderer で登録されたレンダラーを作り、要素を渡す。</summary>
		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var exports = AppDomain.CurrentDomain.GetAssemblies()
				.OrderBy(a => a == typeof(Platform).Assembly ? 0 : 1)
				.SelectMany(a => a.GetCustomAttributes(typeof(ExportRendererAttribute), false).Cast<ExportRendererAttribute>())
				.ToList();
			var rendererType = typeof(DefaultRenderer);
			for (var type = element.GetType(); type != null; type = type.BaseType)
			{
				var export = exports.LastOrDefault(x => x.ElementType == type);
				if (export != null)
				{
					rendererType = export.RendererType;
					break;
				}
			}
			var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, context);
			renderer.SetElement(element);
			return renderer;
		}
	}

	public static class ViewExtensions
	{
		public static void RemoveFromParent(this AView view) => (view.Parent as ViewGroup)?.RemoveView(view);
	}
}
