// 代役 (stand-in): Xamarin.Forms のレイアウト (Layout, Layout<T>, ContentView, StackLayout, Grid, RelativeLayout, ScrollView)。
// 配置は簡単にしてある: 子は与えられた領域いっぱい (RelativeLayout だけは制約どおり)。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public interface IViewContainer<T> where T : VisualElement
	{
		IList<T> Children { get; }
	}

	public abstract class Layout : View
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));

		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			UpdateLayout();
		}

		/// <summary>大きさが決まっていれば子を配置し直す。</summary>
		protected void InvalidateLayout() => UpdateLayout();

		/// <summary>
		/// Lays children out synchronously on each size change or invalidation, whereas Xamarin
		/// schedules a measure and layout pass.
		/// </summary>
		void UpdateLayout()
		{
			if (Width < 0 || Height < 0) return;
			var p = Padding;
			LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
		}

		protected virtual void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in LogicalChildren.OfType<VisualElement>())
			{
				child.Layout(new Rectangle(x, y, width, height));
			}
		}
	}

	[ContentProperty("Children")]
	public abstract class Layout<T> : Layout, IViewContainer<T> where T : View
	{
		readonly ElementCollection<T> _children;

		protected Layout() { _children = NewChildren(); }

		internal virtual ElementCollection<T> NewChildren() => new ElementCollection<T>(this);

		public IList<T> Children => _children;

		internal override IEnumerable<Element> LogicalChildren => _children;
	}

	[ContentProperty("Content")]
	public class ContentView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
			propertyChanged: Reparent);

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		internal override IEnumerable<Element> LogicalChildren => new Element[] { Content };

		internal static void Reparent(BindableObject parent, object oldChild, object newChild)
		{
			if (oldChild is Element o) o.Parent = null;
			if (newChild is Element n) n.Parent = (Element)parent;
		}
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout));
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);

		public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
	}

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
		public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
		public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
	}

	public sealed class RowDefinitionCollection : Collection<RowDefinition> { }
	public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);

		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
		public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
		public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
	}

	/// <summary>RelativeLayout の子の位置・大きさの制約。</summary>
	public sealed class Constraint
	{
		Func<RelativeLayout, double> _measure;

		public static Constraint Constant(double size) => new Constraint { _measure = p => size };
		public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { _measure = measure };

		internal double Compute(RelativeLayout parent) => _measure(parent);
	}

	public class RelativeLayout : Layout<View>
	{
		public interface IRelativeList<T> : IList<T> where T : View
		{
			void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
		}

		sealed class RelativeList : ElementCollection<View>, IRelativeList<View>
		{
			public readonly Dictionary<View, Constraint[]> Constraints = new Dictionary<View, Constraint[]>();

			public RelativeList(RelativeLayout owner) : base(owner) { }

			public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
			{
				Constraints[view] = new[] { xConstraint, yConstraint, widthConstraint, heightConstraint };
				base.Add(view);
			}
		}

		internal override ElementCollection<View> NewChildren() => new RelativeList(this);

		public new IRelativeList<View> Children => (RelativeList)base.Children;

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			var list = (RelativeList)base.Children;
			foreach (var child in list)
			{
				list.Constraints.TryGetValue(child, out var c);
				double Get(int i, double otherwise) => c?[i] != null ? c[i].Compute(this) : otherwise;
				var size = child.Measure(width, height).Request;
				child.Layout(new Rectangle(Get(0, 0), Get(1, 0), Get(2, size.Width), Get(3, size.Height)));
			}
		}
	}

	public class ScrolledEventArgs : EventArgs
	{
		/// <summary>
		/// Always 0 in this stub, as nothing sets it.
		/// </summary>
		public double ScrollY { get; }
	}

	[ContentProperty("Content")]
	public class ScrollView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView),
			propertyChanged: ContentView.Reparent);

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		/// <summary>
		/// Always 0 here, and Scrolled is never raised since nothing scrolls; in Xamarin the
		/// platform updates both as the user or ScrollToAsync scrolls.
		/// </summary>
		public double ScrollY { get; }

		public event EventHandler<ScrolledEventArgs> Scrolled;

		internal override IEnumerable<Element> LogicalChildren => new Element[] { Content };
	}
}
