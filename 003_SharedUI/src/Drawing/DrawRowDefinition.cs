/*
 * Row definition for GridElement, mirroring the column type. Height is the requested GridLength,
 * and ActualHeight and MinimumActualHeight are layout results that ResetActual sets back to zero.
 * Changing a bindable property marks the parent's design invalid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
	/// <summary>
	/// GridElement の行 (Xamarin.Forms の RowDefinition にあたる)
	/// </summary>
	public class DrawRowDefinition : BindableObject
	{
		/// <summary>
		/// A row without a Height attribute is a star row.
		/// </summary>
		public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(DrawRowDefinition), GridLength.Star);

		public GridElement Parent { get; set; }

		public GridLength Height
		{
			get { return (GridLength)GetValue(HeightProperty); }
			set { SetValue(HeightProperty, value); }
		}

		/// <summary>
		/// レイアウトで決まった高さ
		/// </summary>
		public double ActualHeight { get; set; }

		/// <summary>
		/// 内容から求めた最小の高さ
		/// </summary>
		public double MinimumActualHeight { get; set; }

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Skipped while Parent is null; only bindable properties come through this override.
			Parent?.Design.Invalidate();
		}
	}

	public class DrawRowDefinitionCollection : List<DrawRowDefinition>
	{
		public void ResetActual()
		{
			foreach (var row in this)
			{
				row.ActualHeight = 0;
				row.MinimumActualHeight = 0;
			}
		}

		/// <summary>
		/// start から end まで (end を含む) の最小の高さの合計
		/// </summary>
		public double MinimumActualHeightInRange(int start, int end)
		{
			// Inclusive range: start 0, end 0 sums one row. A range beyond Count gives a shorter
			// or zero sum.
			return Range(start, end - start + 1).Sum(c => c.MinimumActualHeight);
		}

		public IEnumerable<DrawRowDefinition> Range(int start, int count)
		{
			return this.Skip(start).Take(count);
		}
	}
}
