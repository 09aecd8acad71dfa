/*
 * Column definition for GridElement plus a list type used during layout. Width holds the requested
 * GridLength, while ActualWidth and MinimumActualWidth are working values that layout writes and
 * ResetActual clears. Changing a bindable property invalidates the owning design.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
	/// <summary>
	/// GridElement の列 (Xamarin.Forms の ColumnDefinition にあたる)
	/// </summary>
	public class DrawColumnDefinition : BindableObject
	{
		/// <summary>
		/// A column without a Width attribute is a star column.
		/// </summary>
		public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(DrawColumnDefinition), GridLength.Star);

		public GridElement Parent { get; set; }

		public GridLength Width
		{
			get { return (GridLength)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}

		/// <summary>
		/// レイアウトで決まった幅
		/// </summary>
		public double ActualWidth { get; set; }

		/// <summary>
		/// 内容から求めた最小の幅
		/// </summary>
		public double MinimumActualWidth { get; set; }

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Does nothing until Parent is set; the plain ActualWidth properties never reach here.
			Parent?.Design.Invalidate();
		}
	}

	public class DrawColumnDefinitionCollection : List<DrawColumnDefinition>
	{
		public void ResetActual()
		{
			foreach (var column in this)
			{
				column.ActualWidth = 0;
				column.MinimumActualWidth = 0;
			}
		}

		/// <summary>
		/// start から end まで (end を含む) の最小幅の合計
		/// </summary>
		public double MinimumActualWidthInRange(int start, int end)
		{
			// Example: start 1, end 2 sums columns 1 and 2. Indices past the end are skipped by
			// Skip and Take instead of throwing.
			return Range(start, end - start + 1).Sum(c => c.MinimumActualWidth);
		}

		public IEnumerable<DrawColumnDefinition> Range(int start, int count)
		{
			return this.Skip(start).Take(count);
		}
	}
}
