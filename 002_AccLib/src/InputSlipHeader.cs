/*
 * Holds a slip's header: ID, date, number, journal and management classes, state, input program
 * class, input mode, input module name, input user ID and update time. Validate runs ten checks in
 * a fixed order, each through a static helper that wraps its EntityValidator calls in
 * ValidateHelper with the caller's throwOnError; it stops at the first false and rethrows any
 * PcaException. InputSlip.Validate calls it with throwOnError true after checking the header is
 * not null.
 */
using System;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 伝票ヘッダー
    /// </summary>
    [Serializable]
    public class InputSlipHeader : ICloneable
    {
        /// <summary>
        /// Fields without initializers start at their type defaults; m_JournalClass,
        /// m_InputProgramClass and m_InputMode start at Normal, Other and Other, so those three
        /// enum checks see named members on a fresh header unless a caller overrides them.
        /// </summary>
        private int m_Id;
        private IntDate m_Date;
        private int m_Number;
        private ManageClass m_ManageClass;
        private JournalState m_State;
        /// <summary>
        /// Starts as string.Empty, so a header whose module name is never assigned reaches
        /// ValidateInputModuleName's CheckEmpty step with an empty string.
        /// </summary>
        private string m_InputModuleName = string.Empty;
        private JournalClass m_JournalClass = AccLib.JournalClass.Normal;
        private InputProgramClass m_InputProgramClass = AccLib.InputProgramClass.Other;
        private JournalInputMode m_InputMode = JournalInputMode.Other;
        private int m_InputAreaUserId;
        private DateTime m_UpdateTime;

        /// <summary>
        /// 入力モジュール名
        /// </summary>
        public string InputModuleName
        {
            get { return m_InputModuleName; }
            set { m_InputModuleName = value; }
        }

        /// <summary>
        /// 入力内容からデータを検証します。
        /// </summary>
        /// <param name="throwOnError">エラーのときに例外を発生させる場合はtrue。発生させない場合はfalse。</param>
        /// <returns>有効な場合はtrue。無効な場合はthrowOnEroorによって返り値またはPcaExceptionをthrowします。</returns>
        public bool Validate(bool throwOnError)
        {
            // Order: Id, Date, Number, JournalClass, ManageClass, State, InputProgramClass,
            // InputMode, InputModuleName, InputAreaUserId; UpdateTime is not checked. A false from
            // any helper returns false immediately, so only the first problem is reported.
            try
            {
                if (!ValidateId(this.Id, throwOnError))
                {
                    return false;
                }
                if (!ValidateDate(this.Date, throwOnError))
                {
                    return false;
                }
                if (!ValidateNumber(this.Number, throwOnError))
                {
                    return false;
                }
                if (!ValidateJournalClass(this.JournalClass, throwOnError))
                {
                    return false;
                }
                if (!ValidateManageClass(this.ManageClass, throwOnError))
                {
                    return false;
                }
                if (!ValidateState(this.State, throwOnError))
                {
                    return false;
                }
                if (!ValidateInputProgramClass(this.InputProgramClass, throwOnError))
                {
                    return false;
                }
                if (!ValidateInputMode(this.InputMode, throwOnError))
                {
                    return false;
                }
                if (!ValidateInputModuleName(this.InputModuleName, throwOnError))
                {
                    return false;
                }
                if (!ValidateInputAreaUserId(this.InputAreaUserId, throwOnError))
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
                EntityValidator.CheckGreater(id, 0, "伝票ID");
            });
        }

        private static bool ValidateDate(IntDate date, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                // Date goes to CheckDateEmpty with false as the second argument and the 伝票日付
                // label; no range check on the date is made here.
                EntityValidator.CheckDateEmpty(date, false, "伝票日付");
            });
        }

        private static bool ValidateNumber(int number, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                // Number is bounded below by 0 through CheckGreater and above by 99999 through
                // CheckLessThan, so it has to fit in five digits: 100000 lies above the upper
                // bound.
                EntityValidator.CheckGreater(number, 0, "伝票番号");
                EntityValidator.CheckLessThan(number, 99999, "伝票番号");
            });
        }

        private static bool ValidateJournalClass(JournalClass journalClass, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                // The five enum helpers only call CheckEnum with the value, its enum type and a
                // label; none rejects a particular member the way InputSlipData rejects
                // TaxCalcMode.NoneSpecified.
                EntityValidator.CheckEnum(journalClass, typeof(JournalClass), "仕訳区分");
            });
        }

        private static bool ValidateManageClass(ManageClass manageClass, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckEnum(manageClass, typeof(ManageClass), "管理仕訳区分");
            });
        }

        private static bool ValidateState(JournalState journalState, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckEnum(journalState, typeof(JournalState), "状態区分");
            });
        }

        private static bool ValidateInputProgramClass(InputProgramClass inputProgramClass, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckEnum(inputProgramClass, typeof(InputProgramClass), "入力プログラム区分");
            });
        }

        private static bool ValidateInputMode(JournalInputMode inputMode, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                EntityValidator.CheckEnum(inputMode, typeof(JournalInputMode), "仕訳受入区分");
            });
        }

        private static bool ValidateInputModuleName(string inputModuleName, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                // Three checks in sequence: CheckNull first, so CheckEmpty and then CheckLength
                // with a limit of 64 are not reached with a null name if CheckNull throws.
                EntityValidator.CheckNull(inputModuleName, "入力モジュール名");
                EntityValidator.CheckEmpty(inputModuleName, "入力モジュール名");
                EntityValidator.CheckLength(inputModuleName, 64, "入力モジュール名");
            });
        }

        private static bool ValidateInputAreaUserId(int inputAreaUserId, bool throwOnError)
        {
            return EntityValidator.ValidateHelper(throwOnError, () =>
            {
                // The input user ID is held to the same 0 bound as the header ID.
                EntityValidator.CheckGreater(inputAreaUserId, 0, "入力ユーザーID");
            });
        }

        /// <summary>
        /// 伝票ID
        /// </summary>
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// 伝票日付
        /// </summary>
        public IntDate Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        /// <summary>
        /// 伝票番号
        /// </summary>
        public int Number
        {
            get { return m_Number; }
            set { m_Number = value; }
        }

        /// <summary>
        /// 仕訳区分
        /// </summary>
        public JournalClass JournalClass
        {
            get { return m_JournalClass; }
            set { m_JournalClass = value; }
        }

        /// <summary>
        /// 管理仕訳区分
        /// </summary>
        public ManageClass ManageClass
        {
            get { return m_ManageClass; }
            set { m_ManageClass = value; }
        }

        /// <summary>
        /// 状態区分
        /// </summary>
        public JournalState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        /// <summary>
        /// 入力プログラム区分
        /// </summary>
        public InputProgramClass InputProgramClass
        {
            get { return m_InputProgramClass; }
            set { m_InputProgramClass = value; }
        }

        /// <summary>
        /// 仕訳受入区分
        /// </summary>
        public JournalInputMode InputMode
        {
            get { return m_InputMode; }
            set { m_InputMode = value; }
        }

        /// <summary>
        /// 入力ユーザーID
        /// </summary>
        public int InputAreaUserId
        {
            get { return m_InputAreaUserId; }
            set { m_InputAreaUserId = value; }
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
        /// to InputSlipHeader.
        /// </summary>
        public object Clone()
        {
            return this.CloneBySerializer();
        }
    }
}
