/*
 * Computes a consumption tax amount from a base amount and a rate given as a fraction, then rounds
 * it with Tool.Round in the requested mode. Calculate rejects negative rates and maps TaxRoundType
 * onto FractionRoundType. CalcZei then chooses between no tax, tax added on top, and tax already
 * contained in the amount.
 */
using System;
using PCA.CloudLib;

namespace AccLib
{
    internal static class TaxTool
    {
        public static decimal Calculate(decimal target, decimal taxRate, TaxCalcMode calcMode, TaxRoundType roundType)
        {
            if (taxRate < 0)
            {
                throw new ArgumentOutOfRangeException("taxRate", "消費税率に0未満の値は指定できません。");
            }

            // The Round initializer is overwritten by every valid case, and an unlisted enum value
            // throws instead.
            FractionRoundType round = FractionRoundType.Round; // 四捨五入
            switch (roundType)
            {
                case TaxRoundType.Raundup: // 切り上げ
                    round = FractionRoundType.RoundUp;
                    break;
                case TaxRoundType.Raundown: // 切り捨て
                    round = FractionRoundType.RoundDown;
                    break;
                case TaxRoundType.Round: // 四捨五入
                    round = FractionRoundType.Round;
                    break;
                default:
                    throw new PcaArgumentException("想定外のTaxRoundTypeが渡されました。");
            }

            decimal rawTaxValue = CalcZei(target, taxRate, calcMode);
            // Rounding happens once, on the final tax amount, with 0 passed as the digit argument
            // and the mapped mode.
            decimal taxValue = Tool.Round(rawTaxValue, 0, round);
        
            return taxValue;
        }

        private static decimal CalcZei(decimal target, decimal taxRate, TaxCalcMode calcMode)
        {
            decimal zeiGaku = 0; // かかる税金額
            switch (calcMode)
            {
                case TaxCalcMode.None: // 税計算なし
                    break;
                case TaxCalcMode.External: // 外税
                    // Example: target 1000 and rate 0.08 give 80 before rounding.
                    zeiGaku = target * taxRate;                                            // 税金額 = 対象額 * 税率
                    break;
                case TaxCalcMode.Internal: // 内税
                    // The ×100 factors cancel, leaving target × rate / (1 + rate). Example: target
                    // 1080 and rate 0.08 give 1080 × 8 / 108 = 80; rate 0 gives 0.
                    zeiGaku = target * (taxRate * 100) / ((taxRate + 1) * 100);    // 税金額 = 対象額 * (税率 * 100) / ((税率 + 1) * 100)
                    break;
                default:
                    throw new PcaArgumentException("想定外のTaxCalcModeが渡されました。");
            }

            return zeiGaku;
        }
    }
}
