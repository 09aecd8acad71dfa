/*
 * Holds one slip line: a debit side and a credit side, each with its own journal ID, tax
 * calculation mode, department, account, 補助, tax class, amount, tax amount and automatically
 * calculated tax amount, plus a summary ID, summary text and update time. Validate runs twenty-two
 * field checks in a fixed order, each through a static helper that hands its EntityValidator calls
 * to ValidateHelper with the caller's throwOnError. The two sides are checked independently; no
 * check compares the debit amount with the credit amount. InputSlip.Validate calls this with
 * throwOnError true for every line in its list.
 */
using System;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 伝票明細
    /// </summary>
    [Serializable]
    public class InputSlipData : ICloneable
    {
        /// <summary>
        /// Line identity: Validate hands Id and LineNumber to CheckGreater with a bound of 0, and
        /// both start at 0 on a new instance, the same value used as the bound.
        /// </summary>
        private int m_Id;
        private int m_LineNumber;

        /// <summary>
        /// Debit-side fields. Unlike Hojo, the TaxCalcMode field has no initializer, so it starts
        /// at the enum's default value; ValidateDrTaxCalcMode runs CheckEnum on it and rejects
        /// NoneSpecified.
        /// </summary>
        private int m_DrId;
        private TaxCalcMode m_DrTaxCalcMode;
        private int m_DrBuId;
        private int m_DrKmkId;
        private int m_DrHojoId;
        private int m_DrTaxClassId;
        private decimal m_DrMoney;
        private decimal m_DrTaxMoney;
        private decimal m_DrTaxOrgMoney;

        /// <summary>
        /// Credit-side fields, one for each debit-side field with the same type; the credit helpers
        /// use the same bounds, with labels prefixed 貸方 instead of 借方.
        /// </summary>
        private int m_CrId;
        private TaxCalcMode m_CrTaxCalcMode;
        private int m_CrBuId;
        private int m_CrKmkId;
        private int m_CrHojoId;
        private int m_CrTaxClassId;
        private decimal m_CrMoney;
        private decimal m_CrTaxMoney;
        private decimal m_CrTaxOrgMoney;

        /// <summary>
        /// m_Summary starts as string.Empty, so an unset summary is an empty string, not null.
        /// </summary>
        private int m_RemId;
        private string m_Summary = string.Empty;

        /// <summary>
        /// UpdateTime is carried with the line but is not among the values Validate checks.
        /// </summary>
        private DateTime m_UpdateTime;

        /// <summary>
        /// 入力内容からデータを検証します。
        /// </summary>
        /// <param name="throwOnError">エラーのときに例外を発生させる場合はtrue。発生させない場合はfalse。</param>
        /// <returns>有効な場合はtrue。無効な場合はthrowOnEroorによって返り値またはPcaExceptionをthrowします。</returns>
        public bool Validate(bool throwOnError)
        {
            // Checks run in field order: Id, LineNumber, the nine debit fields, the nine credit
            // fields, RemId, then Summary. The first helper that returns false makes Validate
            // return false at once, so later fields are not examined and only the first problem is
            // reported; a PcaException from any step is rethrown unchanged.
            try
            {
                if (!ValidateId(this.Id, throwOnError))
                {
                    return false;
                }
                if (!ValidateLineNumber(this.LineNumber, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrId(this.DrId, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrTaxCalcMode(this.DrTaxCalcMode, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrBuId(this.DrBuId, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrKmkId(this.DrKmkId, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrHojoId(this.DrHojoId, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrTaxClassId(this.DrTaxClassId, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrMoney(this.DrMoney, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrTaxMoney(this.DrTaxMoney, throwOnError))
                {
                    return false;
                }
                if (!ValidateDrTaxOrgMoney(this.DrTaxOrgMoney, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrId(this.CrId, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrTaxCalcMode(this.CrTaxCalcMode, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrBuId(this.CrBuId, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrKmkId(this.CrKmkId, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrHojoId(this.CrHojoId, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrTaxClassId(this.CrTaxClassId, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrMoney(this.CrMoney, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrTaxMoney(this.CrTaxMoney, throwOnError))
                {
                    return false;
                }
                if (!ValidateCrTaxOrgMoney(this.CrTaxOrgMoney, throwOnError))
                {
                    return false;
                }
                if (!ValidateRemId(this.RemId, throwOnError))
                {
                    return false;
                }
                if (!ValidateSummary(this.Summary, throwOnError))
                {
                    return false;
                }

                return true;
            }
            catch (PcaException)
            {
                throw;
            }
        }

        private static bool ValidateId(int id, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(id, 0, "伝票ヘッダーID");
            });
        }

        private static bool ValidateLineNumber(int lineNumber, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(lineNumber, 0, "行番号");
            });
        }

        /// <summary>
        /// Each debit ID helper (journal, department, account, 補助, tax class) passes its value to
        /// CheckGreater with 0 as the bound and a 借方 label naming the field.
        /// </summary>
        private static bool ValidateDrId(int drId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drId, 0, "借方仕訳ID");
            });

        }

        /// <summary>
        /// After CheckEnum on the value, NoneSpecified is rejected explicitly by throwing
        /// PcaException inside the lambda, so a defined enum member can still fail here; that throw
        /// reaches ValidateHelper like any other check failure.
        /// </summary>
        private static bool ValidateDrTaxCalcMode(TaxCalcMode taxCalcMode, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckEnum(taxCalcMode, typeof(TaxCalcMode), "借方税計算モード");

                if (taxCalcMode == TaxCalcMode.NoneSpecified)
                {
                    throw new PcaException("借方税計算モードにTaxClacMode.NoneSpecified(指定なし)を設定することはできません。");
                }

            });
        }

        private static bool ValidateDrBuId(int drBuId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drBuId, 0, "借方部門ID");
            });
        }

        private static bool ValidateDrKmkId(int drKmkId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drKmkId, 0, "借方科目ID");
            });
        }


        private static bool ValidateDrHojoId(int drHojoId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drHojoId, 0, "借方補助ID");
            });
        }

        private static bool ValidateDrTaxClassId(int drTaxClassId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drTaxClassId, 0, "借方税区分ID");
            });
        }

        /// <summary>
        /// Amount range: the lower bound handed to CheckGreater is −99,999,999,999 (eleven digits)
        /// and the upper bound handed to CheckLessThan is 999,999,999,999 (twelve digits), so the
        /// range is not symmetric: −500,000,000,000 lies below the lower bound while
        /// +500,000,000,000 lies below the upper one. CheckZeroEnd is then called with 0 as its
        /// second argument.
        /// </summary>
        private static bool ValidateDrMoney(decimal drMoney, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drMoney, -99999999999M, "借方金額");
                EntityValidator.CheckLessThan(drMoney, 999999999999M, "借方金額");
                EntityValidator.CheckZeroEnd(drMoney, 0, "借方金額");
            });
        }

        /// <summary>
        /// Tax amounts use bounds ten times smaller than the line amount: −9,999,999,999 (ten
        /// digits) below and 99,999,999,999 (eleven digits) above, again one digit wider on the
        /// positive side, followed by the same CheckZeroEnd call with 0.
        /// </summary>
        private static bool ValidateDrTaxMoney(decimal drTaxMoney, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drTaxMoney, -9999999999M, "借方税額");
                EntityValidator.CheckLessThan(drTaxMoney, 99999999999M, "借方税額");
                EntityValidator.CheckZeroEnd(drTaxMoney, 0, "借方税額");
            });
        }

        /// <summary>
        /// The automatically calculated tax amount gets exactly the same bounds and CheckZeroEnd
        /// call as DrTaxMoney, so both tax figures share one allowed range.
        /// </summary>
        private static bool ValidateDrTaxOrgMoney(decimal drTaxOrgMoney, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(drTaxOrgMoney, -9999999999M, "借方自動計算消費税額");
                EntityValidator.CheckLessThan(drTaxOrgMoney, 99999999999M, "借方自動計算消費税額");
                EntityValidator.CheckZeroEnd(drTaxOrgMoney, 0, "借方自動計算消費税額");
            });
        }

        private static bool ValidateCrId(int crId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crId, 0, "貸方仕訳ID");
            });
        }

        /// <summary>
        /// Same rule as the debit side: CheckEnum first, then NoneSpecified is rejected with a
        /// PcaException thrown inside the lambda.
        /// </summary>
        private static bool ValidateCrTaxCalcMode(TaxCalcMode taxCalcMode, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckEnum(taxCalcMode, typeof(TaxCalcMode), "貸方税計算モード");

                if (taxCalcMode == TaxCalcMode.NoneSpecified)
                {
                    throw new PcaException("貸方税計算モードにTaxClacMode.NoneSpecified(指定なし)を設定することはできません。");
                }

            });
        }

        private static bool ValidateCrBuId(int crBuId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crBuId, 0, "貸方部門ID");
            });
        }

        private static bool ValidateCrKmkId(int crKmkId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crKmkId, 0, "貸方科目ID");
            });
        }


        private static bool ValidateCrHojoId(int crHojoId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crHojoId, 0, "貸方補助ID");
            });
        }

        private static bool ValidateCrTaxClassId(int crTaxClassId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crTaxClassId, 0, "貸方税区分ID");
            });
        }

        /// <summary>
        /// Credit amounts use the same asymmetric bounds as DrMoney, −99,999,999,999 and
        /// 999,999,999,999; nothing here relates CrMoney to DrMoney, so this check does not require
        /// a line to balance.
        /// </summary>
        private static bool ValidateCrMoney(decimal crMoney, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crMoney, -99999999999M, "貸方金額");
                EntityValidator.CheckLessThan(crMoney, 999999999999M, "貸方金額");
                EntityValidator.CheckZeroEnd(crMoney, 0, "貸方金額");
            });
        }

        /// <summary>
        /// Same bounds as the debit tax amount, −9,999,999,999 and 99,999,999,999, and the same
        /// CheckZeroEnd call.
        /// </summary>
        private static bool ValidateCrTaxMoney(decimal crTaxMoney, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crTaxMoney, -9999999999M, "貸方税額");
                EntityValidator.CheckLessThan(crTaxMoney, 99999999999M, "貸方税額");
                EntityValidator.CheckZeroEnd(crTaxMoney, 0, "貸方税額");
            });
        }

        private static bool ValidateCrTaxOrgMoney(decimal crTaxOrgMoney, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(crTaxOrgMoney, -9999999999M, "貸方自動計算消費税額");
                EntityValidator.CheckLessThan(crTaxOrgMoney, 99999999999M, "貸方自動計算消費税額");
                EntityValidator.CheckZeroEnd(crTaxOrgMoney, 0, "貸方自動計算消費税額");
            });
        }

        /// <summary>
        /// RemId is held to the 0 bound like every other ID and is checked separately from Summary;
        /// the two are never compared.
        /// </summary>
        private static bool ValidateRemId(int remId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(remId, 0, "仕訳摘要ID");
            });

        }

        /// <summary>
        /// Summary gets only a CheckLength call with 256; unlike InputSlipHeader's module name
        /// there is no CheckNull or CheckEmpty step, so an empty summary reaches only the length
        /// check.
        /// </summary>
        private static bool ValidateSummary(string summary, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckLength(summary, 256, "仕訳摘要文字列");
            });
        }

        /// <summary>
        /// 伝票明細ID
        /// </summary>
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// 行番号
        /// </summary>
        public int LineNumber
        {
            get { return m_LineNumber; }
            set { m_LineNumber = value; }
        }

        /// <summary>
        /// 借方仕訳ID
        /// </summary>
        public int DrId
        {
            get { return m_DrId; }
            set { m_DrId = value; }
        }

        /// <summary>
        /// 借方税計算モード
        /// </summary>
        public TaxCalcMode DrTaxCalcMode
        {
            get { return m_DrTaxCalcMode; }
            set { m_DrTaxCalcMode = value; }
        }

        /// <summary>
        /// 借方部門ID
        /// </summary>
        public int DrBuId
        {
            get { return m_DrBuId; }
            set { m_DrBuId = value; }
        }

        /// <summary>
        /// 借方科目ID
        /// </summary>
        public int DrKmkId
        {
            get { return m_DrKmkId; }
            set { m_DrKmkId = value; }
        }

        /// <summary>
        /// 借方補助ID
        /// </summary>
        public int DrHojoId
        {
            get { return m_DrHojoId; }
            set { m_DrHojoId = value; }
        }

        /// <summary>
        /// 借方税区分ID
        /// </summary>
        public int DrTaxClassId
        {
            get { return m_DrTaxClassId; }
            set { m_DrTaxClassId = value; }
        }

        /// <summary>
        /// 借方金額
        /// </summary>
        public decimal DrMoney
        {
            get { return m_DrMoney; }
            set { m_DrMoney = value; }
        }

        /// <summary>
        /// 借方税額
        /// </summary>
        public decimal DrTaxMoney
        {
            get { return m_DrTaxMoney; }
            set { m_DrTaxMoney = value; }
        }

        /// <summary>
        /// 借方自動計算消費税額
        /// </summary>
        public decimal DrTaxOrgMoney
        {
            get { return m_DrTaxOrgMoney; }
            set { m_DrTaxOrgMoney = value; }
        }

        /// <summary>
        /// 貸方仕訳ID
        /// </summary>
        public int CrId
        {
            get { return m_CrId; }
            set { m_CrId = value; }
        }

        /// <summary>
        /// 貸方税計算モード
        /// </summary>
        public TaxCalcMode CrTaxCalcMode
        {
            get { return m_CrTaxCalcMode; }
            set { m_CrTaxCalcMode = value; }
        }

        /// <summary>
        /// 貸方部門ID
        /// </summary>
        public int CrBuId
        {
            get { return m_CrBuId; }
            set { m_CrBuId = value; }
        }

        /// <summary>
        /// 貸方科目ID
        /// </summary>
        public int CrKmkId
        {
            get { return m_CrKmkId; }
            set { m_CrKmkId = value; }
        }

        /// <summary>
        /// 貸方補助ID
        /// </summary>
        public int CrHojoId
        {
            get { return m_CrHojoId; }
            set { m_CrHojoId = value; }
        }

        /// <summary>
        /// 貸方税区分ID
        /// </summary>
        public int CrTaxClassId
        {
            get { return m_CrTaxClassId; }
            set { m_CrTaxClassId = value; }
        }

        /// <summary>
        /// 貸方金額
        /// </summary>
        public decimal CrMoney
        {
            get { return m_CrMoney; }
            set { m_CrMoney = value; }
        }

        /// <summary>
        /// 貸方税額
        /// </summary>
        public decimal CrTaxMoney
        {
            get { return m_CrTaxMoney; }
            set { m_CrTaxMoney = value; }
        }

        /// <summary>
        /// 貸方自動計算消費税額
        /// </summary>
        public decimal CrTaxOrgMoney
        {
            get { return m_CrTaxOrgMoney; }
            set { m_CrTaxOrgMoney = value; }
        }

        /// <summary>
        /// 仕訳摘要ID
        /// </summary>
        public int RemId
        {
            get { return m_RemId; }
            set { m_RemId = value; }
        }

        /// <summary>
        /// 仕訳摘要文字列
        /// </summary>
        public string Summary
        {
            // The setter accepts null; m_Summary only defaults to string.Empty.
            get { return m_Summary; }
            set { m_Summary = value; }
        }

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime UpdateTime
        {
            get { return m_UpdateTime; }
            set { m_UpdateTime = value; }
        }

        /// <summary>
        /// Returns the CloneBySerializer result for this instance as object; callers cast it back
        /// to InputSlipData.
        /// </summary>
        public object Clone()
        {
            return this.CloneBySerializer();
        }
    }
}
