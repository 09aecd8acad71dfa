/*
 * Represents a slip as one InputSlipHeader plus a list of InputSlipData lines, a LocalId and a
 * DefaultNumber. Validate checks these four parts in order through static helpers, each wrapping
 * its checks in EntityValidator.ValidateHelper with the caller's throwOnError. The header and each
 * line are checked by calling their own Validate with throwOnError set to true.
 */
using System.Collections.Generic;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 伝票(仕訳含む）
    /// </summary>
    public class InputSlip
    {
        /// <summary>
        /// The list is created once and DataList has only a getter, so callers add and remove lines
        /// on this same instance and cannot replace it with null.
        /// </summary>
        private List<InputSlipData> m_DataList = new List<InputSlipData>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InputSlip()
        {
            // Header starts as an empty InputSlipHeader, so it is null only if a caller assigns
            // null through the public setter.
            this.Header = new InputSlipHeader();
        }

        /// <summary>
        /// ローカル伝票Id
        /// </summary>
        public int LocalId { get; set; }

        /// <summary>
        /// 伝票ヘッダー
        /// </summary>
        public InputSlipHeader Header { get; set; }

        /// <summary>
        /// 伝票明細データの一覧
        /// </summary>
        public List<InputSlipData> DataList
        {
            get { return m_DataList; }
        }

        /// <summary>
        /// 初期伝票番号
        /// </summary>
        public int DefaultNumber { get; set; }

        /// <summary>
        /// 入力内容から伝票を検証します。
        /// </summary>
        /// <param name="throwOnError">エラーのときに例外を発生させる場合はtrue。発生させない場合はfalse。</param>
        /// <returns>有効な場合はtrue。無効な場合はthrowOnEroorによって返り値またはPcaExceptionをthrowします。</returns>
        public bool Validate(bool throwOnError)
        {
            // Checks run LocalId, Header, DataList, DefaultNumber; the first helper returning
            // false ends Validate with false and the later parts are not checked, while a
            // PcaException from any step is rethrown unchanged.
            try
            {
                if (!ValidateLocalId(this.LocalId, throwOnError))
                {
                    return false;
                }
                if (!ValidateHeader(this.Header, throwOnError))
                {
                    return false;
                }
                if (!ValidateDataList(this.DataList, throwOnError))
                {
                    return false;
                }
                if (!ValidateDefaultNumber(this.DefaultNumber, throwOnError))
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

        private static bool ValidateLocalId(int localId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(localId, 0, "ローカル伝票ID");
            });
        }

        private static bool ValidateHeader(InputSlipHeader header, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckNull(header, "伝票ヘッダー");
                // The inner call uses throwOnError true because the lambda discards any return
                // value; a false would be lost, so a header problem must arrive at ValidateHelper
                // as a PcaException instead.
                header.Validate(throwOnError: true);
            });
        }

        private static bool ValidateDataList(List<InputSlipData> dataList, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckNull(dataList, "伝票明細の一覧");
                // ForEach visits every line, so an empty list passes this step; each element is
                // null-checked before its own Validate runs with throwOnError true, for the same
                // reason as the header.
                dataList.ForEach(inputSlipData =>
                {
                    EntityValidator.CheckNull(inputSlipData, "伝票明細");
                    inputSlipData.Validate(throwOnError: true);
                });
            });
        }

        private static bool ValidateDefaultNumber(int defaultNumber, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckGreater(defaultNumber, 0, "初期伝票番号");
            });
        }
    }
}
