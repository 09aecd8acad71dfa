/*
 * Loads a design XML resource by name, builds a tree of drawing elements from it, and lays out and
 * paints that tree onto an Android Canvas. Elements call Invalidate whenever a bindable property
 * changes. That marks the cached layout stale and raises Invalidated unless notifications are
 * suspended. Draw reuses the previous layout only when nothing was invalidated and the bounds are
 * the same. Named elements are indexed while parsing so FindElement can look them up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
	/// <summary>
	/// デザイン XML (埋め込みリソース) を読んで描画要素の木を作り、BindingContext の値でレイアウトして Canvas に描く。
	/// 要素: GridElement (GridElement.ColumnDefinitions / GridElement.RowDefinitions と子要素), BorderElement, TextElement, ImageElement。
	/// 属性は要素のプロパティ名で、値か "{Binding パス}" を書く。
	/// </summary>
	public class DesignPaint
	{
		#region Fields:

		public static readonly XName GridElementName = "GridElement";
		public static readonly XName ColumnDefinitionsName = "GridElement.ColumnDefinitions";
		public static readonly XName ColumnDefinitionName = "ColumnDefinition";
		public static readonly XName RowDefinitionsName = "GridElement.RowDefinitions";
		public static readonly XName RowDefinitionName = "RowDefinition";
		public static readonly XName BorderElementName = "BorderElement";
		public static readonly XName TextElementName = "TextElement";
		public static readonly XName ImageElementName = "ImageElement";

		readonly ElementBase m_Root;
		/// <summary>
		/// Filled while parsing; a later element with the same Name replaces an earlier one.
		/// </summary>
		readonly Dictionary<string, ElementBase> m_Names = new Dictionary<string, ElementBase>();

		/// <summary>
		/// Nesting counter. Each SuspendInvalidated needs a matching ResumeInvalidated, and events
		/// are raised again only when the count returns to zero.
		/// </summary>
		int m_SuspendCount;
		/// <summary>
		/// Starts true, so the first Draw always lays out.
		/// </summary>
		bool m_IsInvalid = true;
		Rectangle m_LayoutBounds;

		#endregion

		/// <summary>
		/// source: 読み込まれたアセンブリの埋め込みリソースの名前 (末尾のファイル名、例 "InputNumViewButtonDesign.xml")
		/// </summary>
		public DesignPaint(string source)
		{
			m_Root = CreateElement(Load(source).Root, null);
		}

		/// <summary>
		/// 要素のプロパティ (バインディングの値を含む) が変わったとき。SuspendInvalidated の間は通知しない
		/// </summary>
		public event EventHandler Invalidated;

		public object BindingContext
		{
			get { return m_Root.BindingContext; }
			set { m_Root.BindingContext = value; }
		}

		/// <summary>
		/// 内容が要る高さ (Xamarin.Forms の単位)。一覧の行の高さに使う
		/// </summary>
		public double Height
		{
			get
			{
				// Clears the cached size first so current bound values are measured. The infinite
				// constraints give the natural height, with nothing clipped.
				m_Root.InvalidateMeasure();
				var height = m_Root.GetSizeRequest(double.PositiveInfinity, double.PositiveInfinity).Height;
				// Measuring replaced the size cache, so the next Draw is forced to lay out again.
				m_IsInvalid = true;
				return height;
			}
		}

		public ElementBase FindElement(string name)
		{
			ElementBase element;
			m_Names.TryGetValue(name, out element);
			return element;
		}

		public void SuspendInvalidated()
		{
			m_SuspendCount++;
		}

		public void ResumeInvalidated()
		{
			m_SuspendCount--;
		}

		internal void Invalidate()
		{
			m_IsInvalid = true;

			// While suspended only the flag is set. Changes made during suspension are not
			// announced later on resume.
			if (m_SuspendCount == 0)
			{
				Invalidated?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// bounds (Xamarin.Forms の単位) にレイアウトし、canvas (ピクセル) に描く。変更がなければ前回のレイアウトを使う
		/// </summary>
		public void Draw(Canvas canvas, Rectangle bounds)
		{
			// Example: two draws into the same 320x48 bounds with no change in between lay out
			// once. A different size, or any Invalidate in between, forces a new layout.
			if (m_IsInvalid || bounds != m_LayoutBounds)
			{
				m_Root.InvalidateMeasure();
				m_Root.Layout(bounds);
				m_LayoutBounds = bounds;
				m_IsInvalid = false;
			}
			// Drawing runs on every call, even when the layout was reused.
			m_Root.Draw(canvas);
		}

		#region Parse:

		static XDocument Load(string source)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				// Matches the exact name or any resource name ending in "." + source. The first
				// non-dynamic assembly with a match wins.
				var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == source || n.EndsWith("." + source, StringComparison.Ordinal));
				if (name == null)
				{
					continue;
				}
				using (var stream = assembly.GetManifestResourceStream(name))
				{
					// Line info is kept so DrawingMarkupException can report line and column.
					return XDocument.Load(stream, LoadOptions.SetLineInfo);
				}
			}
			// Thrown only after every loaded assembly has been searched.
			throw new FileNotFoundException("デザインの埋め込みリソースが見つかりません。", source);
		}

		ElementBase CreateElement(XElement ele, GridElement parent)
		{
			ElementBase element;

			if (ele.Name == GridElementName)
			{
				element = new GridElement(this, parent);
			}
			else if (ele.Name == BorderElementName)
			{
				element = new BorderElement(this, parent);
			}
			else if (ele.Name == TextElementName)
			{
				element = new TextElement(this, parent);
			}
			else if (ele.Name == ImageElementName)
			{
				element = new ImageElement(this, parent);
			}
			else
			{
				// Unknown tag names stop the build with the element's position.
				throw new DrawingMarkupException(ele, $"{ele.Name} は描画要素ではありません。");
			}

			// Attributes are applied before any children are created, so Name is known when it is
			// indexed.
			element.Parse(ele);
			if (element.Name != null)
			{
				m_Names[element.Name] = element;
			}

			var grid = element as GridElement;
			foreach (var child in ele.Elements())
			{
				if (grid == null)
				{
					// Only GridElement may hold children; any child element under another element
					// type is an error.
					throw new DrawingMarkupException(child, $"{ele.Name} は子要素を持てません。");
				}
				// Definition blocks are appended in document order and may appear anywhere among
				// the children.
				if (child.Name == ColumnDefinitionsName)
				{
					grid.AppendColumnDefinitions(child);
				}
				else if (child.Name == RowDefinitionsName)
				{
					grid.AppendRowDefinitions(child);
				}
				else
				{
					// Recurses depth first and adds children in document order.
					grid.Children.Add(CreateElement(child, grid));
				}
			}
			return element;
		}

		#endregion
	}
}
