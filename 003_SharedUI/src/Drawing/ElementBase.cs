/*
 * Base for every drawing element in a DesignPaint tree. Layout and appearance are stored as
 * bindable properties, so they can come from XML attributes or bindings. The element caches its
 * size request until InvalidateMeasure clears it, stores the bounds Layout gives it, and paints
 * background then foreground when visible. Any property change calls Design.Invalidate, which
 * marks the whole design for layout again. Subclasses supply MeasureContent and DrawForeground;
 * coordinates are in Xamarin.Forms units.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace SharedUI.Drawing
{
	/// <summary>
	/// 描画要素の基底。位置 (Row, Column …)、大きさ、余白、配置を持ち、レイアウトされた Bounds に描画する。
	/// 座標と大きさは Xamarin.Forms の単位で、描画のときにピクセルへ変換する。
	/// </summary>
	public abstract class ElementBase : BindableObject
	{
		#region Fields:

		public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(ElementBase), null);
		/// <summary>
		/// Row and Column default to 0 and the spans to 1, so an element without them occupies only
		/// the first cell.
		/// </summary>
		public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(ElementBase), 0);
		public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(ElementBase), 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), typeof(ElementBase), 1);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), typeof(ElementBase), 1);
		/// <summary>
		/// The -1 default leaves the size to MeasureContent, through the IsAuto check in
		/// GetSizeRequest.
		/// </summary>
		public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(double), typeof(ElementBase), -1.0);
		public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(double), typeof(ElementBase), -1.0);
		public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(ElementBase), default(Thickness));
		public static readonly BindableProperty HorizontalAlignmentProperty = BindableProperty.Create("HorizontalAlignment", typeof(LayoutAlignment), typeof(ElementBase), LayoutAlignment.Fill);
		public static readonly BindableProperty VerticalAlignmentProperty = BindableProperty.Create("VerticalAlignment", typeof(LayoutAlignment), typeof(ElementBase), LayoutAlignment.Fill);
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(ElementBase), true);
		/// <summary>
		/// Transparent by default, so FillRect skips the background entirely.
		/// </summary>
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(ElementBase), Color.Transparent);

		/// <summary>
		/// サイズリクエストが未計算であることを表す
		/// </summary>
		protected static readonly Size SizeInvalid = new Size(-1, -1);

		/// <summary>
		/// 描画に使う Paint と Rect (描画は UI スレッドだけで行う)
		/// </summary>
		protected static readonly Paint s_Paint = new Paint { AntiAlias = true };
		/// <summary>
		/// s_Paint and s_Rect are shared by every FillRect call across all elements, so drawing
		/// must stay on one thread.
		/// </summary>
		protected static readonly Rect s_Rect = new Rect();

		/// <summary>
		/// Cached result of GetSizeRequest; SizeInvalid means it must be recomputed.
		/// </summary>
		protected Size m_SizeRequest = SizeInvalid;

		#endregion

		protected ElementBase(DesignPaint design, GridElement parent)
		{
			Design = design;
			Parent = parent;
		}

		internal DesignPaint Design { get; }

		public GridElement Parent { get; }

		/// <summary>
		/// レイアウトされた矩形 (Margin の内側)
		/// </summary>
		public Rectangle Bounds { get; private set; }

		#region Properties:

		public string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		public int Row
		{
			get { return (int)GetValue(RowProperty); }
			set { SetValue(RowProperty, value); }
		}

		public int Column
		{
			get { return (int)GetValue(ColumnProperty); }
			set { SetValue(ColumnProperty, value); }
		}

		public int RowSpan
		{
			get { return (int)GetValue(RowSpanProperty); }
			set { SetValue(RowSpanProperty, value); }
		}

		public int ColumnSpan
		{
			get { return (int)GetValue(ColumnSpanProperty); }
			set { SetValue(ColumnSpanProperty, value); }
		}

		/// <summary>
		/// 最後の行
		/// </summary>
		public int RowEnd
		{
			// Example: Row 2 with RowSpan 3 ends at row 4.
			get { return Row + RowSpan - 1; }
		}

		/// <summary>
		/// 最後の列
		/// </summary>
		public int ColumnEnd
		{
			get { return Column + ColumnSpan - 1; }
		}

		/// <summary>
		/// 幅 (負なら内容に合わせる)
		/// </summary>
		public double Width
		{
			get { return (double)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}

		/// <summary>
		/// 高さ (負なら内容に合わせる)
		/// </summary>
		public double Height
		{
			get { return (double)GetValue(HeightProperty); }
			set { SetValue(HeightProperty, value); }
		}

		public Thickness Margin
		{
			get { return (Thickness)GetValue(MarginProperty); }
			set { SetValue(MarginProperty, value); }
		}

		public LayoutAlignment HorizontalAlignment
		{
			get { return (LayoutAlignment)GetValue(HorizontalAlignmentProperty); }
			set { SetValue(HorizontalAlignmentProperty, value); }
		}

		public LayoutAlignment VerticalAlignment
		{
			get { return (LayoutAlignment)GetValue(VerticalAlignmentProperty); }
			set { SetValue(VerticalAlignmentProperty, value); }
		}

		public bool IsVisible
		{
			get { return (bool)GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}

		public Color BackgroundColor
		{
			get { return (Color)GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		#endregion

		public bool ContainsColumn(int c)
		{
			// Inclusive check. Example: Column 1 with ColumnSpan 2 contains 1 and 2 but not 3.
			return Column <= c && c <= ColumnEnd;
		}

		public bool ContainsRow(int r)
		{
			return Row <= r && r <= RowEnd;
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Runs for every bindable property, including values set while parsing and values
			// arriving through bindings, so any of them marks the design for layout again.
			Design.Invalidate();
		}

		#region Parse:

		/// <summary>
		/// 属性を同名のプロパティ (XxxProperty) に設定する。"{Binding パス}" はバインディングにする
		/// </summary>
		public virtual void Parse(XElement ele)
		{
			foreach (var attr in ele.Attributes())
			{
				if (attr.IsNamespaceDeclaration)
				{
					continue;
				}
				// Looks for a public static field named after the attribute plus "Property" on the
				// runtime type and its base types. So BorderColor on a BorderElement finds
				// BorderColorProperty, and Row is found on ElementBase.
				var field = GetType().GetField(attr.Name.LocalName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
				// An unknown attribute, or a field that is not a BindableProperty, aborts parsing
				// with the element's position.
				if (field == null || field.FieldType != typeof(BindableProperty))
				{
					throw new DrawingMarkupException(ele, $"{attr.Name.LocalName} は {ele.Name.LocalName} のプロパティではありません。");
				}
				// The raw attribute text is passed on, so literal values and "{Binding …}" text go
				// through the same call.
				this.SetBindingExpression((BindableProperty)field.GetValue(null), attr.Value, ele);
			}
		}

		#endregion

		#region Layout:

		internal virtual Size GetSizeRequest(double widthConstraint, double heightConstraint)
		{
			// The cache ignores the constraints: a later call with different constraints returns
			// the first result until InvalidateMeasure runs.
			if (m_SizeRequest != SizeInvalid)
			{
				return m_SizeRequest;
			}

			// Content is measured inside the margin. Example: Margin 4 on all sides and a 100-wide
			// constraint measure the content against 92.
			var content = MeasureContent(widthConstraint - Margin.HorizontalThickness, heightConstraint - Margin.VerticalThickness);
			var size = Margin.Size();

			// An explicit Width or Height replaces the content size instead of adding to it; the
			// margin is still included.
			size.Width += Width.IsAuto() ? content.Width : Width;
			size.Height += Height.IsAuto() ? content.Height : Height;

			// The result never exceeds the constraint, margin included. With the infinite
			// constraints DesignPaint.Height passes, nothing is cut.
			size.Width = Math.Min(size.Width, widthConstraint);
			size.Height = Math.Min(size.Height, heightConstraint);

			m_SizeRequest = size;
			return m_SizeRequest;
		}

		/// <summary>
		/// 内容の大きさ (Width, Height が指定なしのときに使う)
		/// </summary>
		protected virtual Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			// With no override and no explicit size, an element's request is only its margin.
			return new Size();
		}

		public virtual void InvalidateMeasure()
		{
			// Clears only this element's own cache.
			m_SizeRequest = SizeInvalid;
		}

		public virtual void Layout(Rectangle bounds)
		{
			// Bounds exclude the margin, so background and foreground are drawn inside it.
			Bounds = bounds.Deflate(Margin);
		}

		#endregion

		#region Draw:

		public virtual void Draw(Canvas canvas)
		{
			// Visibility is checked only here in this class; GetSizeRequest and Layout do not look
			// at it.
			if (!IsVisible)
			{
				return;
			}

			// The background goes first so the foreground paints over it.
			DrawBackground(canvas);
			DrawForeground(canvas);
		}

		protected virtual void DrawBackground(Canvas c)
		{
			FillRect(c, Bounds, BackgroundColor);
		}

		protected virtual void DrawForeground(Canvas c)
		{
		}

		/// <summary>
		/// 矩形 (Xamarin.Forms の単位) を塗りつぶす
		/// </summary>
		protected static void FillRect(Canvas c, Rectangle rect, Color color)
		{
			// Fully transparent colours skip the draw call.
			if (color.A <= 0)
			{
				return;
			}
			s_Paint.SetStyle(Paint.Style.Fill);
			s_Paint.Color = color.ToAndroid();
			// The shared s_Rect is overwritten on each call and passed straight to DrawRect.
			c.DrawRect(s_Rect.SetRect(rect.ToPlatform()), s_Paint);
		}

		#endregion
	}
}
