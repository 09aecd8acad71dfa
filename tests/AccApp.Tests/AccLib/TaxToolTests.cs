/*
 * Checks TaxTool.Calculate for tax-exclusive, tax-inclusive and no-tax modes with each rounding
 * type, and that it rejects a negative rate and an unset rounding type.
 */
using System;
using AccLib;
using PCA.CloudLib;
using Xunit;

namespace AccApp.Tests.AccLibTests
{
	/// <summary>
	/// 消費税額の計算 (TaxTool.Calculate): 外税は 対象額×税率、内税は 対象額×税率/(1+税率) を端数処理する。
	/// </summary>
	public class TaxToolTests
	{
		/// <summary>
		/// 1234 × 0.1 = 123.4 rounds down to 123; 123.5 rounds to 124; 123.1 rounds up to 124;
		/// inclusive 1000 × 0.08 / 1.08 ≈ 74.07 gives 74, 74, 75; -1231 rounded up gives -124; None
		/// gives 0.
		/// </summary>
		[Theory]
		[InlineData(1234, 0.1, TaxCalcMode.External, TaxRoundType.Raundown, 123)]
		[InlineData(1235, 0.1, TaxCalcMode.External, TaxRoundType.Round, 124)]
		[InlineData(1231, 0.1, TaxCalcMode.External, TaxRoundType.Raundup, 124)]
		[InlineData(1000, 0.08, TaxCalcMode.Internal, TaxRoundType.Raundown, 74)]
		[InlineData(1000, 0.08, TaxCalcMode.Internal, TaxRoundType.Round, 74)]
		[InlineData(1000, 0.08, TaxCalcMode.Internal, TaxRoundType.Raundup, 75)]
		[InlineData(-1231, 0.1, TaxCalcMode.External, TaxRoundType.Raundup, -124)]
		[InlineData(1234, 0.1, TaxCalcMode.None, TaxRoundType.Round, 0)]
		public void 税込と税抜の税額を端数処理ごとに計算する(int target, double rate, TaxCalcMode calcMode, TaxRoundType roundType, int expected)
		{
			// The rate arrives as double because attribute arguments cannot be decimal, and is
			// converted here.
			Assert.Equal(expected, TaxTool.Calculate(target, (decimal)rate, calcMode, roundType));
		}

		[Fact]
		public void 負の税率と指定なしの端数処理は受け付けない()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => TaxTool.Calculate(1000, -0.1m, TaxCalcMode.External, TaxRoundType.Round));
			Assert.Throws<PcaArgumentException>(() => TaxTool.Calculate(1000, 0.1m, TaxCalcMode.External, TaxRoundType.None));
		}
	}
}
