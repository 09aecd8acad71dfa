/*
 * Arranges child drawing elements in rows and columns, sizes the grid from its children, and draws
 * them on an Android canvas. Column and row definitions come from markup through the two Append
 * methods, and each takes its width or height from a binding expression. GetSizeRequest copies the
 * definitions into the internal Columns and Rows lists, adds Auto entries for cells that children
 * use beyond them, and caches the resulting request. Layout then calls LayoutChildren, which runs
 * Measure to share the spare space among star entries and places each child in its cell span. Draw
 * paints the background, then the children in list order, then the foreground.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Graphics;
using Xamarin.Forms;
using System.Xml.Linq;

namespace SharedUI.Drawing
{
	[DebuggerDisplay("GridElement: Name = {Name}, ActualBounds = [{X}, {Y}, {ActualWidth}, {ActualHeight}], Children = {Children}")]
	public class GridElement : BorderElement
	{
		#region Fields:

		/// <summary>
		/// Bindable so that binding-context changes reach each definition; the constructor puts an
		/// empty collection here.
		/// </summary>
		public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(DrawColumnDefinitionCollection), typeof(GridElement), default(DrawColumnDefinitionCollection));
		public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(DrawRowDefinitionCollection), typeof(GridElement), default(DrawRowDefinitionCollection));

		/// <summary>
		/// Created on first use, so Children is never null.
		/// </summary>
		List<ElementBase> m_Children;

		/// <summary>
		/// Working copies rebuilt by GetSizeRequest: the declared definitions plus generated Auto
		/// entries. They are kept apart from ColumnDefinitions and RowDefinitions so generated
		/// entries never enter the markup collections.
		/// </summary>
		DrawColumnDefinitionCollection m_Columns;
		DrawRowDefinitionCollection m_Rows;

		#endregion

		public GridElement(DesignPaint design, GridElement parent)
			: base(design, parent)
		{
			// Starting with empty collections keeps the Any() checks in the Append methods and the
			// enumeration in OnBindingContextChanged from meeting null.
			ColumnDefinitions = new DrawColumnDefinitionCollection();
			RowDefinitions = new DrawRowDefinitionCollection();
		}

		public List<ElementBase> Children
		{
			get
			{
				if (m_Children == null)
				{
					m_Children = new List<ElementBase>();
				}
				return m_Children;
			}
		}

		public DrawColumnDefinitionCollection ColumnDefinitions
		{
			get { return (DrawColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); }
			set { SetValue(ColumnDefinitionsProperty, value); }
		}

		public DrawRowDefinitionCollection RowDefinitions
		{
			get { return (DrawRowDefinitionCollection)GetValue(RowDefinitionsProperty); }
			set { SetValue(RowDefinitionsProperty, value); }
		}

		internal DrawColumnDefinitionCollection Columns
		{
			get
			{
				if (m_Columns == null)
				{
					m_Columns = new DrawColumnDefinitionCollection();
				}
				return m_Columns;
			}
		}

		internal DrawRowDefinitionCollection Rows
		{
			get
			{
				if (m_Rows == null)
				{
					m_Rows = new DrawRowDefinitionCollection();
				}
				return m_Rows;
			}
		}

		/// <summary>
		/// Pushes the new context to children, columns and rows before the base handler runs, so
		/// bindings made by SetBindingExpression resolve against the grid's context. Auto entries
		/// generated into Columns and Rows are not bound here.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			// チルドレンのバインド
			foreach (var child in Children)
			{
				BindableObject.SetInheritedBindingContext(child, BindingContext);
			}

			// コラムのバインド
			foreach (var column in ColumnDefinitions)
			{
				BindableObject.SetInheritedBindingContext(column, BindingContext);
			}

			// ロウのバインド
			foreach (var row in RowDefinitions)
			{
				BindableObject.SetInheritedBindingContext(row, BindingContext);
			}

			base.OnBindingContextChanged();
		}

		#region Parse:

		public override void Parse(XElement ele)
		{
			if (ele == null)
			{
				throw new ArgumentNullException("ele");
			}
			// Only the grid's own attributes go through base.Parse; column and row definitions are
			// read by AppendColumnDefinitions and AppendRowDefinitions.
			if (ele.Name != DesignPaint.GridElementName)
			{
				throw new ArgumentException("ele は GridElement ではありません。");
			}

			// まず基底からの解析
			base.Parse(ele);
		}

		public void AppendColumnDefinitions(XElement ele)
		{
			if (ele == null)
			{
				throw new ArgumentNullException("ele");
			}
			if (ele.Name != DesignPaint.ColumnDefinitionsName)
			{
				throw new ArgumentException("ele は GridElement.ColumnDefinitions ではありません。");
			}
			// A grid accepts a single ColumnDefinitions block; a second block with content already
			// loaded raises a markup error that points at the element.
			if (ColumnDefinitions.Any())
			{
				throw new DrawingMarkupException(ele, "1つ以上の GridElement.ColumnDefinitions は指定できません。");
			}
			try
			{
				// ColumnDefinitions をパース
				foreach (var conEle in ele.Elements())
				{
					// Child elements with other names are skipped without an error.
					if (conEle.Name == DesignPaint.ColumnDefinitionName)
					{
						string width;

						if ((width = conEle.GetAttrValue("Width")) == null)
						{
							throw new DrawingMarkupException(conEle, "ColumnDefinition は Width が必要です。");
						}
						var newCon = new DrawColumnDefinition
						{
							Parent = this
						};
						// The Width text becomes a binding expression rather than a fixed value,
						// so it is resolved against the binding context.
						newCon.SetBindingExpression(DrawColumnDefinition.WidthProperty, width, conEle);

						ColumnDefinitions.Add(newCon);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void AppendRowDefinitions(XElement ele)
		{
			if (ele == null)
			{
				throw new ArgumentNullException("ele");
			}
			if (ele.Name != DesignPaint.RowDefinitionsName)
			{
				throw new ArgumentException("ele は GridElement.RowDefinitions ではありません。");
			}
			// Same rule as for columns: one RowDefinitions block per grid, and each RowDefinition
			// needs Height.
			if (RowDefinitions.Any())
			{
				throw new DrawingMarkupException(ele, "1つ以上の GridElement.RowDefinitions は指定できません。");
			}
			try
			{
				// RowDefinitions をパース
				foreach (var conEle in ele.Elements())
				{
					if (conEle.Name == DesignPaint.RowDefinitionName)
					{
						string height;

						if ((height = conEle.GetAttrValue("Height")) == null)
						{
							throw new DrawingMarkupException(conEle, "RowDefinition は Height が必要です。");
						}
						var newCon = new DrawRowDefinition
						{
							Parent = this
						};
						newCon.SetBindingExpression(DrawRowDefinition.HeightProperty, height, conEle);

						RowDefinitions.Add(newCon);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion

		internal override Size GetSizeRequest(double widthConstraint, double heightConstraint)
		{
			/*
			 * サイズリクエストの計算
			 * 
			 * 
			 */

			// 計算済みなら計算済みを返す

			if (m_SizeRequest != SizeInvalid)
			{
				return m_SizeRequest;
			}

			// 持っておくカラム・ロウ情報

			var columns = Columns;
			var rows = Rows;

			columns.Clear();
			rows.Clear();

			// 自分が持っている ColumnRowDefinition を持ってくる

			columns.AddRange(ColumnDefinitions ?? new DrawColumnDefinitionCollection());
			rows.AddRange(RowDefinitions ?? new DrawRowDefinitionCollection());

			// 子供の数だけ、足りなかったら幅・高さは Auto の CR を生成する

			int numCols = Math.Max(Children.Select(w => w.Column + w.ColumnSpan).MaxOrDefault(), ColumnDefinitions.Count());
			int numRows = Math.Max(Children.Select(w => w.Row + w.RowSpan).MaxOrDefault(), RowDefinitions.Count());

			while (columns.Count < numCols)
			{
				columns.Add(new DrawColumnDefinition
				{
					Width = GridLength.Auto
				});
			}
			while (rows.Count < numRows)
			{
				rows.Add(new DrawRowDefinition
				{
					Height = GridLength.Auto
				});
			}

			// ディメンション情報を更新

			columns.ResetActual();
			rows.ResetActual();

			// innerWidthConstraint, innerHeightConstraint に

			double innerWidthConstraint = widthConstraint - (Margin.HorizontalThickness + Padding.HorizontalThickness);
			double innerHeightConstraint = heightConstraint - (Margin.VerticalThickness + Padding.VerticalThickness);

			// サイズリクエストを計算

			var childrenWithBoundsRequest = Children.Select(child => new
			{
				Element = child,
				Size = child.GetSizeRequest(innerWidthConstraint, innerHeightConstraint)
			});

			// Columns are handled left to right, so columns before i already hold their minimums
			// when an Auto column subtracts them from a child's requested width.
			for (int i = 0; i < columns.Count; i++)
			{
				var column = columns[i];

				if (column.Width.IsAbsolute)
				{
					// 絶対サイズなら、その通りに
					column.MinimumActualWidth = column.Width.Value;
					continue;
				}
				if (column.Width.IsStar)
				{
					// * サイズなら、0
					column.MinimumActualWidth = 0;
					continue;
				}
				if (column.Width.IsAuto)
				{
					// Auto サイズなら内容を考慮

					// その【内部要素】中で、自分が終端の幅の最大値を求める

					double wMax =
						childrenWithBoundsRequest
						.Select(c => new
						{
							childSize = c,
							ele = c.Element
						})
						.Where(c => c.ele.ColumnEnd == i)
						.Select(c => new { c, w = c.childSize.Size.Width - columns.MinimumActualWidthInRange(c.ele.Column, i - 1) })
						.Where(c => c.w > 0)
						.Select(c => c.w)
						.MaxOrDefault();

					wMax = Math.Max(wMax, 0);

					// その矩形それぞれで、終端までの列数で分けたときの最大値を求める

					double s = childrenWithBoundsRequest
						.Select(c => new
						{
							childSize = c,
							ele = c.Element
						})
						.Where(c => c.ele.ContainsColumn(i) && c.ele.ColumnEnd > i)
						.Select(c => new { c, w = c.childSize.Size.Width - columns.MinimumActualWidthInRange(c.ele.Column, i - 1) })
						.Select(c => new { c, dw = Math.Ceiling((c.w - wMax) / ((c.c.ele.Column + c.c.ele.ColumnSpan) - i)) })
						.Select(c => c.dw)
						.MaxOrDefault();
					s = Math.Max(s, 0);

					column.MinimumActualWidth = wMax + s;
					continue;
				}
			}
			for (int i = 0; i < rows.Count; i++)
			{
				var row = rows[i];

				if (row.Height.IsAbsolute)
				{
					row.MinimumActualHeight = row.Height.Value;
					continue;
				}
				if (row.Height.IsStar)
				{
					row.MinimumActualHeight = 0;
					continue;
				}
				// Same rules as for columns, with heights.
				if (row.Height.IsAuto)
				{
					var hMax =
						childrenWithBoundsRequest
						.Select(c => new
						{
							childSize = c,
							ele = c.Element
						})
						.Where(c => c.ele.RowEnd == i)
						.Select(c => new { c, h = c.childSize.Size.Height - rows.MinimumActualHeightInRange(c.ele.Row, i - 1) })
						.Where(c => c.h > 0)
						.Select(c => c.h)
						.MaxOrDefault();

					hMax = Math.Max(hMax, 0);

					double s = childrenWithBoundsRequest
						.Select(c => new
						{
							childSize = c,
							ele = c.Element
						})
						.Where(c => c.ele.ContainsRow(i) && c.ele.RowEnd > i)
						.Select(c => new { c, h = c.childSize.Size.Height - rows.MinimumActualHeightInRange(c.ele.Row, i - 1) })
						.Select(c => new { c, dh = Math.Ceiling((c.h - hMax) / ((c.c.ele.Row + c.c.ele.RowSpan) - i)) })
						.Select(c => c.dh)
						.MaxOrDefault();
					s = Math.Max(s, 0);

					row.MinimumActualHeight = hMax + s;
					continue;
				}
			}

			// Margin is always added. Content size plus Padding is used only when Width or Height
			// is Auto; otherwise the explicit value is used. Columns of 50 and 70 with Padding 20
			// and Margin 10 give 150, and the result is then capped at the constraint.
			var size = Margin.Size();

			size.Width += ((Width.IsAuto()) ? columns.Sum(c => c.MinimumActualWidth) + Padding.HorizontalThickness : Width);
			size.Height += ((Height.IsAuto()) ? rows.Sum(r => r.MinimumActualHeight) + Padding.VerticalThickness : Height);

			size.Width = Math.Min(size.Width, widthConstraint);
			size.Height = Math.Min(size.Height, heightConstraint);

			m_SizeRequest = size;
			return m_SizeRequest;
		}

		void Measure(double widthConstraint, double heightConstraint)
		{
			var sizeRequest = GetSizeRequest(widthConstraint, heightConstraint);

			// 以下の制約の通りに、Children の幅・高さを決めていく

			var columns = Columns;
			var rows = Rows;

			// With Fill alignment the grid uses the full constraint instead of its own request.
			double width = HorizontalAlignment == LayoutAlignment.Fill ? widthConstraint : sizeRequest.Width;

			double innerWidth = width - (Margin.HorizontalThickness + Padding.HorizontalThickness);
			double innerHeight = (VerticalAlignment == LayoutAlignment.Fill ? heightConstraint : sizeRequest.Height) - (Margin.VerticalThickness + Padding.VerticalThickness);

			Size starSizeSum = new Size
			{
				Width = Columns.Where(c => c.Width.IsStar).Sum(c => c.Width.Value),
				Height = Rows.Where(r => r.Height.IsStar).Sum(r => r.Height.Value)
			};

			#region X 方向

			// Every column first gets its minimum; star columns have a minimum of 0, so they start
			// empty.
			var residualWidth = innerWidth;

			for (int i = 0; i < columns.Count(); i++)
			{
				var column = columns[i];

				column.ActualWidth = column.MinimumActualWidth;
				residualWidth -= column.ActualWidth;
			}
			if (starSizeSum.Width > 0)
			{
				// Each star column gets its share of what is left, rounded up and capped at the
				// remainder. With 200 left and stars 1 and 2, the first gets ceil(66.67) = 67 and
				// the second gets min(134, 133) = 133.
				var magnificationWidth = residualWidth / starSizeSum.Width;

				foreach (var column in Columns.Where(c => c.Width.IsStar))
				{
					double dw = column.Width.Value * magnificationWidth;

					dw = Math.Ceiling(dw);
					column.ActualWidth = Math.Min(dw, Math.Max(residualWidth, 0));

					residualWidth -= column.ActualWidth;
				}
			}
			else if (HorizontalAlignment == LayoutAlignment.Fill)
			{
				// With no star columns, a Fill grid gives all leftover width, positive or
				// negative, to the last column.
				columns.Last().ActualWidth += residualWidth;
			}

			#endregion

			#region Y 方向

			var residualHeight = innerHeight;

			for (int i = 0; i < rows.Count; i++)
			{
				var row = rows[i];

				row.ActualHeight = row.MinimumActualHeight;
				residualHeight -= row.ActualHeight;
			}
			// Row heights are shared out the same way as column widths.
			if (starSizeSum.Height > 0)
			{
				var magnificationHeight = residualHeight / starSizeSum.Height;

				foreach (var row in Rows.Where(c => c.Height.IsStar))
				{
					double dh = row.Height.Value * magnificationHeight;

					dh = Math.Ceiling(dh);
					row.ActualHeight = Math.Min(dh, Math.Max(residualHeight, 0));

					residualHeight -= row.ActualHeight;
				}
			}
			else if (VerticalAlignment == LayoutAlignment.Fill)
			{
				rows.Last().ActualHeight += residualHeight;
			}

			#endregion
		}

		public override void InvalidateMeasure()
		{
			base.InvalidateMeasure();

			// A grid's request depends on its children's requests, so invalidation is passed down
			// to every child.
			foreach (var child in Children)
			{
				child.InvalidateMeasure();
			}
		}

		public override void Layout(Rectangle bounds)
		{
			base.Layout(bounds);

			LayoutChildren();
		}

		protected virtual void LayoutChildren()
		{
			if (!Children.Any())
			{
				return;
			}
			var region = Bounds;
			// Margin is added back because Measure subtracts Margin and Padding, which leaves
			// Bounds minus Padding. That matches the area from Deflate(Padding) used for
			// placement.
			Measure(region.Width + Margin.HorizontalThickness, region.Height + Margin.VerticalThickness);

			var columns = Columns;
			var rows = Rows;

			var bounds = region.Deflate(Padding);

			foreach (var child in Children)
			{
				int column = child.Column;
				int row = child.Row;
				int columnSpan = child.ColumnSpan;
				int rowSpan = child.RowSpan;

				// The cell origin is the sum of the sizes before the child's column and row; its
				// size is the sum over its span. With column widths 50, 70 and 80, a child at
				// column 1 with span 2 gets X = left + 50 and Width = 150.
				LayoutChildIntoBoundingRegion(child, new Rectangle
				{
					X = bounds.Left + columns.Range(0, column).Sum(c => c.ActualWidth),
					Y = bounds.Top + rows.Range(0, row).Sum(c => c.ActualHeight),
					Width = columns.Range(column, columnSpan).Sum(c => c.ActualWidth),
					Height = rows.Range(row, rowSpan).Sum(c => c.ActualHeight)
				});
			}
		}

		static void LayoutChildIntoBoundingRegion(ElementBase child, Rectangle bounds)
		{
			if (child == null)
			{
				throw new ArgumentNullException("child");
			}
			if (child.HorizontalAlignment != LayoutAlignment.Fill)
			{
				var size = child.GetSizeRequest(bounds.Width, bounds.Height);
				var totalMarginWidth = Math.Max(0, bounds.Width - size.Width);
				bounds.X += totalMarginWidth * child.HorizontalAlignment.ToDouble();
				bounds.Width = bounds.Width - totalMarginWidth;
			}
			if (child.VerticalAlignment != LayoutAlignment.Fill)
			{
				var size = child.GetSizeRequest(bounds.Width, bounds.Height);
				var totalMarginHeight = Math.Max(0, bounds.Height - size.Height);
				bounds.Y += totalMarginHeight * child.VerticalAlignment.ToDouble();
				bounds.Height = bounds.Height - totalMarginHeight;
			}

			child.Layout(bounds);
		}

		public override void Draw(Canvas canvas)
		{
			if (!IsVisible)
			{
				return;
			}

			DrawBackground(canvas);

			// 矩形の描画

			foreach (var child in Children)
			{
				child.Draw(canvas);
			}

			DrawForeground(canvas);
		}
	}
}
