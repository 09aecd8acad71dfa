/*
 * Defines three row classes for journal storage: JournalHeader for one voucher, JournalData for
 * individual entry lines and JournalRem for per-line remark text. Each class pairs a physical
 * table name, a display name and a caption constant per column with a private field and a get/set
 * property. Setters store values as given, except the string setters, which turn null into an
 * empty string and trim trailing whitespace. JournalData and JournalRem point at a header only
 * through an int JournalHeaderId, so all linking of rows, and any consistency between them, is
 * left to the calling code.
 */
using System;

using TORMETO.CloudLib;

namespace AccLib
{
    /// <summary>仕訳ヘッダー</summary>
    public class JournalHeader
    {
        /// <summary>実テーブル名</summary>
        public const string PhysicalTableName = "JournalHeader";

        /// <summary>マスター名称</summary>
        public const string MasterName = "仕訳ヘッダー";

        /// <summary>列名(伝票ID)</summary>
        public const string IdCaption = "伝票ID";

        /// <summary>メンバー変数(伝票ID)</summary>
        int m_Id;

        /// <summary>列名(伝票日付)</summary>
        public const string DateCaption = "伝票日付";

        /// <summary>メンバー変数(伝票日付)</summary>
        IntDate m_Date;

        /// <summary>列名(伝票番号)</summary>
        public const string NumberCaption = "伝票番号";

        /// <summary>メンバー変数(伝票番号)</summary>
        int m_Number;

        /// <summary>列名(仕訳区分)</summary>
        public const string JournalClassCaption = "仕訳区分";

        /// <summary>メンバー変数(仕訳区分)</summary>
        JournalClass m_JournalClass;

        /// <summary>列名(日付・仕訳区分)</summary>
        public const string DateClassCaption = "日付・仕訳区分";

        /// <summary>メンバー変数(日付・仕訳区分)</summary>
        int m_DateClass;

        /// <summary>列名(管理会計仕訳区分)</summary>
        public const string ManageClassCaption = "管理会計仕訳区分";

        /// <summary>メンバー変数(管理会計仕訳区分)</summary>
        ManageClass m_ManageClass;

        /// <summary>列名(状態区分)</summary>
        public const string StateCaption = "状態区分";

        /// <summary>メンバー変数(状態区分)</summary>
        JournalState m_State;

        /// <summary>列名(伝票内行数)</summary>
        public const string LineTotalCountCaption = "伝票内行数";

        /// <summary>メンバー変数(伝票内行数)</summary>
        int m_LineTotalCount;

        /// <summary>列名(会計処理日付)</summary>
        public const string AccProcessDateCaption = "会計処理日付";

        /// <summary>メンバー変数(会計処理日付)</summary>
        IntDate m_AccProcessDate;

        /// <summary>列名(入力日付時間)</summary>
        public const string InputDateTimeCaption = "入力日付時間";

        /// <summary>メンバー変数(入力日付時間)</summary>
        DateTime m_InputDateTime;

        /// <summary>列名(入力ユーザーID)</summary>
        public const string InputAreaUserIdCaption = "入力ユーザーID";

        /// <summary>メンバー変数(入力ユーザーID)</summary>
        int m_InputAreaUserId;

        /// <summary>列名(入力部門ID)</summary>
        public const string InputUserBuIdCaption = "入力部門ID";

        /// <summary>メンバー変数(入力部門ID)</summary>
        int m_InputUserBuId;

        /// <summary>列名(削除日付時間)</summary>
        public const string DeleteDateTimeCaption = "削除日付時間";

        /// <summary>メンバー変数(削除日付時間)</summary>
        DateTime m_DeleteDateTime;

        /// <summary>列名(削除ユーザーID)</summary>
        public const string DeleteAreaUserIdCaption = "削除ユーザーID";

        /// <summary>メンバー変数(削除ユーザーID)</summary>
        int m_DeleteAreaUserId;

        /// <summary>列名(削除部門ID)</summary>
        public const string DeleteUserBuIdCaption = "削除部門ID";

        /// <summary>メンバー変数(削除部門ID)</summary>
        int m_DeleteUserBuId;

        /// <summary>列名(入力プログラム区分)</summary>
        public const string InputProgramClassCaption = "入力プログラム区分";

        /// <summary>メンバー変数(入力プログラム区分)</summary>
        InputProgramClass m_InputProgramClass;

        /// <summary>列名(仕訳受入区分)</summary>
        public const string InputModeCaption = "仕訳受入区分";

        /// <summary>メンバー変数(仕訳受入区分)</summary>
        JournalInputMode m_InputMode;

        /// <summary>列名(入力補助区分)</summary>
        public const string AuxiliaryInputModeCaption = "入力補助区分";

        /// <summary>メンバー変数(入力補助区分)</summary>
        AuxiliaryInputMode m_AuxiliaryInputMode;

        /// <summary>列名(入力モジュール名)</summary>
        public const string InputModuleNameCaption = "入力モジュール名";

        /// <summary>列(入力モジュール名)文字列長</summary>
        public const int InputModuleNameLength = 64;

        /// <summary>メンバー変数(入力モジュール名)</summary>
        string m_InputModuleName = string.Empty;

        /// <summary>列名(承認状態)</summary>
        public const string ApprovalRankCaption = "承認状態";

        /// <summary>メンバー変数(承認状態)</summary>
        ApprovalRank m_ApprovalRank;

        /// <summary>列名(承認ユーザーID①)</summary>
        public const string ApprovalAreaUserId1Caption = "承認ユーザーID①";

        /// <summary>メンバー変数(承認ユーザーID①)</summary>
        int m_ApprovalAreaUserId1;

        /// <summary>列名(承認ユーザーID②)</summary>
        public const string ApprovalAreaUserId2Caption = "承認ユーザーID②";

        /// <summary>メンバー変数(承認ユーザーID②)</summary>
        int m_ApprovalAreaUserId2;

        /// <summary>列名(承認ユーザーID③)</summary>
        public const string ApprovalAreaUserId3Caption = "承認ユーザーID③";

        /// <summary>メンバー変数(承認ユーザーID③)</summary>
        int m_ApprovalAreaUserId3;

        /// <summary>列名(承認ユーザーID④)</summary>
        public const string ApprovalAreaUserId4Caption = "承認ユーザーID④";

        /// <summary>メンバー変数(承認ユーザーID④)</summary>
        int m_ApprovalAreaUserId4;

        /// <summary>列名(承認日付時間①)</summary>
        public const string ApprovalDateTime1Caption = "承認日付時間①";

        /// <summary>メンバー変数(承認日付時間①)</summary>
        DateTime m_ApprovalDateTime1;

        /// <summary>列名(承認日付時間②)</summary>
        public const string ApprovalDateTime2Caption = "承認日付時間②";

        /// <summary>メンバー変数(承認日付時間②)</summary>
        DateTime m_ApprovalDateTime2;

        /// <summary>列名(承認日付時間③)</summary>
        public const string ApprovalDateTime3Caption = "承認日付時間③";

        /// <summary>メンバー変数(承認日付時間③)</summary>
        DateTime m_ApprovalDateTime3;

        /// <summary>列名(承認日付時間④)</summary>
        public const string ApprovalDateTime4Caption = "承認日付時間④";

        /// <summary>メンバー変数(承認日付時間④)</summary>
        DateTime m_ApprovalDateTime4;

        /// <summary>列名(修正前伝票ID)</summary>
        public const string OldIdCaption = "修正前伝票ID";

        /// <summary>メンバー変数(修正前伝票ID)</summary>
        int m_OldId;

        /// <summary>列名(初代伝票ID)</summary>
        public const string OrgIdCaption = "初代伝票ID";

        /// <summary>メンバー変数(初代伝票ID)</summary>
        int m_OrgId;

        /// <summary>列名(本社支社情報ID)</summary>
        public const string HsIdCaption = "本社支社情報ID";

        /// <summary>メンバー変数(本社支社情報ID)</summary>
        int m_HsId;

        /// <summary>列名(予備１)</summary>
        public const string Reserve1Caption = "予備１";

        /// <summary>メンバー変数(予備１)</summary>
        int m_Reserve1;

        /// <summary>列名(予備２)</summary>
        public const string Reserve2Caption = "予備２";

        /// <summary>メンバー変数(予備２)</summary>
        int m_Reserve2;

        /// <summary>列名(予備３)</summary>
        public const string Reserve3Caption = "予備３";

        /// <summary>メンバー変数(予備３)</summary>
        int m_Reserve3;

        /// <summary>列名(予備金額１)</summary>
        public const string ReserveMoney1Caption = "予備金額１";

        /// <summary>メンバー変数(予備金額１)</summary>
        decimal m_ReserveMoney1;

        /// <summary>列名(予備金額１)</summary>
        public const string ReserveMoney2Caption = "予備金額１";

        /// <summary>メンバー変数(予備金額１)</summary>
        decimal m_ReserveMoney2;

        /// <summary>列名(予備金額１)</summary>
        public const string ReserveMoney3Caption = "予備金額１";

        /// <summary>メンバー変数(予備金額１)</summary>
        decimal m_ReserveMoney3;

        /// <summary>列名(予備文字列１)</summary>
        public const string ReserveString1Caption = "予備文字列１";

        /// <summary>列(予備文字列１)文字列長</summary>
        public const int ReserveString1Length = 64;

        /// <summary>メンバー変数(予備文字列１)</summary>
        string m_ReserveString1 = string.Empty;

        /// <summary>列名(予備文字列２)</summary>
        public const string ReserveString2Caption = "予備文字列２";

        /// <summary>列(予備文字列２)文字列長</summary>
        public const int ReserveString2Length = 128;

        /// <summary>メンバー変数(予備文字列２)</summary>
        string m_ReserveString2 = string.Empty;

        /// <summary>列名(予備文字列３)</summary>
        public const string ReserveString3Caption = "予備文字列３";

        /// <summary>列(予備文字列３)文字列長</summary>
        public const int ReserveString3Length = 256;

        /// <summary>メンバー変数(予備文字列３)</summary>
        string m_ReserveString3 = string.Empty;

        /// <summary>列名(更新日付時間)</summary>
        public const string UpdateTimeCaption = "更新日付時間";

        /// <summary>メンバー変数(更新日付時間)</summary>
        DateTime m_UpdateTime;

        #region プロパティ
        /// <summary>
        /// 伝票ID取得設定
        /// </summary>
        /// <value>伝票ID</value>
        public int Id
        {
            // The voucher ID is 0 until assigned, and nothing in this class generates it.
            // JournalData and JournalRem store the same kind of int in JournalHeaderId, with no
            // object reference back to a JournalHeader instance.
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        /// <summary>
        /// 伝票日付取得設定
        /// </summary>
        public IntDate Date
        {
            // The voucher date is a CloudLib IntDate stored as passed. It is a separate field from
            // AccProcessDate, and setting one does not change the other.
            get
            {
                return m_Date;
            }
            set
            {
                m_Date = value;
            }
        }

        /// <summary>
        /// 伝票番号取得設定
        /// </summary>
        /// <value>伝票番号</value>
        public int Number
        {
            // The voucher number is a separate int from Id, and nothing here enforces uniqueness
            // per date or per class. JournalData also has a Number field that is not copied from
            // this one automatically.
            get
            {
                return m_Number;
            }
            set
            {
                m_Number = value;
            }
        }

        /// <summary>
        /// 仕訳区分取得設定
        /// </summary>
        public JournalClass JournalClass
        {
            // JournalClass defaults to the enum value 0. Changing it does not recompute DateClass.
            get
            {
                return m_JournalClass;
            }
            set
            {
                m_JournalClass = value;
            }
        }

        /// <summary>
        /// 日付・仕訳区分取得設定
        /// </summary>
        /// <value>日付・仕訳区分</value>
        public int DateClass
        {
            // DateClass is an independent int. It is neither derived from Date and JournalClass
            // nor checked against them, so callers keep the three consistent themselves.
            get
            {
                return m_DateClass;
            }
            set
            {
                m_DateClass = value;
            }
        }

        /// <summary>
        /// 管理会計仕訳区分取得設定
        /// </summary>
        public ManageClass ManageClass
        {
            get
            {
                return m_ManageClass;
            }
            set
            {
                m_ManageClass = value;
            }
        }

        /// <summary>
        /// 状態区分取得設定
        /// </summary>
        public JournalState State
        {
            // The header's State is independent of the State held by each JournalData row.
            // Assigning it here does not touch any line, so a header and its lines can carry
            // different JournalState values unless callers set both.
            get
            {
                return m_State;
            }
            set
            {
                m_State = value;
            }
        }

        /// <summary>
        /// 伝票内行数取得設定
        /// </summary>
        /// <value>伝票内行数</value>
        public int LineTotalCount
        {
            // LineTotalCount is a stored number, not a count of existing JournalData rows. For
            // example, if a voucher is saved with 3 lines and one line is later removed, this
            // still reads 3 until it is set to 2.
            get
            {
                return m_LineTotalCount;
            }
            set
            {
                m_LineTotalCount = value;
            }
        }

        /// <summary>
        /// 会計処理日付取得設定
        /// </summary>
        public IntDate AccProcessDate
        {
            // AccProcessDate is kept apart from the voucher Date. A header can have Date set while
            // AccProcessDate still holds its default.
            get
            {
                return m_AccProcessDate;
            }
            set
            {
                m_AccProcessDate = value;
            }
        }

        /// <summary>
        /// 入力日付時間取得設定
        /// </summary>
        /// <value>入力日付時間</value>
        public DateTime InputDateTime
        {
            // InputDateTime is DateTime.MinValue until assigned. The class never sets the current
            // time on its own.
            get
            {
                return m_InputDateTime;
            }
            set
            {
                m_InputDateTime = value;
            }
        }

        /// <summary>
        /// 入力ユーザーID取得設定
        /// </summary>
        /// <value>入力ユーザーID</value>
        public int InputAreaUserId
        {
            // The input user and department IDs are plain ints defaulting to 0, with no lookup
            // when they are set.
            get
            {
                return m_InputAreaUserId;
            }
            set
            {
                m_InputAreaUserId = value;
            }
        }

        /// <summary>
        /// 入力部門ID取得設定
        /// </summary>
        /// <value>入力部門ID</value>
        public int InputUserBuId
        {
            get
            {
                return m_InputUserBuId;
            }
            set
            {
                m_InputUserBuId = value;
            }
        }

        /// <summary>
        /// 削除日付時間取得設定
        /// </summary>
        /// <value>削除日付時間</value>
        public DateTime DeleteDateTime
        {
            // DeleteDateTime stays DateTime.MinValue until assigned. The class itself does not
            // treat any value of this field as marking the header deleted.
            get
            {
                return m_DeleteDateTime;
            }
            set
            {
                m_DeleteDateTime = value;
            }
        }

        /// <summary>
        /// 削除ユーザーID取得設定
        /// </summary>
        /// <value>削除ユーザーID</value>
        public int DeleteAreaUserId
        {
            // The delete user and department IDs default to 0 and are independent of
            // DeleteDateTime. Setting one of the three fields does not fill the others.
            get
            {
                return m_DeleteAreaUserId;
            }
            set
            {
                m_DeleteAreaUserId = value;
            }
        }

        /// <summary>
        /// 削除部門ID取得設定
        /// </summary>
        /// <value>削除部門ID</value>
        public int DeleteUserBuId
        {
            get
            {
                return m_DeleteUserBuId;
            }
            set
            {
                m_DeleteUserBuId = value;
            }
        }

        /// <summary>
        /// 入力プログラム区分取得設定
        /// </summary>
        public InputProgramClass InputProgramClass
        {
            // InputProgramClass, InputMode and AuxiliaryInputMode are three separate enums. Each
            // defaults to the value 0 and is stored without cross-checks.
            get
            {
                return m_InputProgramClass;
            }
            set
            {
                m_InputProgramClass = value;
            }
        }

        /// <summary>
        /// 仕訳受入区分取得設定
        /// </summary>
        public JournalInputMode InputMode
        {
            get
            {
                return m_InputMode;
            }
            set
            {
                m_InputMode = value;
            }
        }

        /// <summary>
        /// 入力補助区分取得設定
        /// </summary>
        public AuxiliaryInputMode AuxiliaryInputMode
        {
            get
            {
                return m_AuxiliaryInputMode;
            }
            set
            {
                m_AuxiliaryInputMode = value;
            }
        }

        /// <summary>
        /// 入力モジュール名取得設定
        /// </summary>
        /// <value>入力モジュール名</value>
        public string InputModuleName
        {
            // The getter never returns null: the field starts as an empty string, and the setter
            // replaces null with an empty string.
            get
            {
                return m_InputModuleName;
            }
            set
            {
                // A null value becomes an empty string, then trailing whitespace is removed. For
                // example, "Module  " is stored as "Module". Leading spaces are kept, and the
                // 64-character InputModuleNameLength is not applied here, so a 70-character value
                // is stored whole.
                m_InputModuleName = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 承認状態取得設定
        /// </summary>
        public ApprovalRank ApprovalRank
        {
            // ApprovalRank is stored on its own. Setting it does not fill or clear any of the four
            // approval user IDs or approval times.
            get
            {
                return m_ApprovalRank;
            }
            set
            {
                m_ApprovalRank = value;
            }
        }

        /// <summary>
        /// 承認ユーザーID①取得設定
        /// </summary>
        /// <value>承認ユーザーID①</value>
        public int ApprovalAreaUserId1
        {
            // The approval user IDs are four separate fields numbered 1 to 4, each paired by
            // number with an ApprovalDateTime property. There is no array, so code that walks the
            // approval steps must address each numbered property in turn.
            get
            {
                return m_ApprovalAreaUserId1;
            }
            set
            {
                m_ApprovalAreaUserId1 = value;
            }
        }

        /// <summary>
        /// 承認ユーザーID②取得設定
        /// </summary>
        /// <value>承認ユーザーID②</value>
        public int ApprovalAreaUserId2
        {
            // Second approval user, 0 by default. Nothing requires the first slot to be filled
            // before this one.
            get
            {
                return m_ApprovalAreaUserId2;
            }
            set
            {
                m_ApprovalAreaUserId2 = value;
            }
        }

        /// <summary>
        /// 承認ユーザーID③取得設定
        /// </summary>
        /// <value>承認ユーザーID③</value>
        public int ApprovalAreaUserId3
        {
            // Third approval user slot, independent of the other three.
            get
            {
                return m_ApprovalAreaUserId3;
            }
            set
            {
                m_ApprovalAreaUserId3 = value;
            }
        }

        /// <summary>
        /// 承認ユーザーID④取得設定
        /// </summary>
        /// <value>承認ユーザーID④</value>
        public int ApprovalAreaUserId4
        {
            // Fourth and last approval user slot. There is no fifth slot in this class.
            get
            {
                return m_ApprovalAreaUserId4;
            }
            set
            {
                m_ApprovalAreaUserId4 = value;
            }
        }

        /// <summary>
        /// 承認日付時間①取得設定
        /// </summary>
        /// <value>承認日付時間①</value>
        public DateTime ApprovalDateTime1
        {
            // The approval times default to DateTime.MinValue. For example, a header whose first
            // step has not been recorded still reads MinValue here.
            get
            {
                return m_ApprovalDateTime1;
            }
            set
            {
                m_ApprovalDateTime1 = value;
            }
        }

        /// <summary>
        /// 承認日付時間②取得設定
        /// </summary>
        /// <value>承認日付時間②</value>
        public DateTime ApprovalDateTime2
        {
            // Second approval time, matching ApprovalAreaUserId2 by number only.
            get
            {
                return m_ApprovalDateTime2;
            }
            set
            {
                m_ApprovalDateTime2 = value;
            }
        }

        /// <summary>
        /// 承認日付時間③取得設定
        /// </summary>
        /// <value>承認日付時間③</value>
        public DateTime ApprovalDateTime3
        {
            // Third approval time, matching ApprovalAreaUserId3 by number only.
            get
            {
                return m_ApprovalDateTime3;
            }
            set
            {
                m_ApprovalDateTime3 = value;
            }
        }

        /// <summary>
        /// 承認日付時間④取得設定
        /// </summary>
        /// <value>承認日付時間④</value>
        public DateTime ApprovalDateTime4
        {
            // Fourth approval time, matching ApprovalAreaUserId4 by number only.
            get
            {
                return m_ApprovalDateTime4;
            }
            set
            {
                m_ApprovalDateTime4 = value;
            }
        }

        /// <summary>
        /// 修正前伝票ID取得設定
        /// </summary>
        /// <value>修正前伝票ID</value>
        public int OldId
        {
            // OldId and OrgId are independent ints, and setting one does not set the other. For
            // example, a header with OldId 12 still reads OrgId 0 unless a caller assigns it, and
            // nothing here follows or checks the chain of IDs.
            get
            {
                return m_OldId;
            }
            set
            {
                m_OldId = value;
            }
        }

        /// <summary>
        /// 初代伝票ID取得設定
        /// </summary>
        /// <value>初代伝票ID</value>
        public int OrgId
        {
            // OrgId is stored as given, with no relation enforced against Id or OldId.
            get
            {
                return m_OrgId;
            }
            set
            {
                m_OrgId = value;
            }
        }

        /// <summary>
        /// 本社支社情報ID取得設定
        /// </summary>
        /// <value>本社支社情報ID</value>
        public int HsId
        {
            // HsId is a bare int defaulting to 0. The same column also appears in DateZan, and the
            // two are not kept in step by this code.
            get
            {
                return m_HsId;
            }
            set
            {
                m_HsId = value;
            }
        }

        /// <summary>
        /// 予備１取得設定
        /// </summary>
        /// <value>予備１</value>
        public int Reserve1
        {
            // The three reserve ints default to 0 and have no behavior attached in this class.
            get
            {
                return m_Reserve1;
            }
            set
            {
                m_Reserve1 = value;
            }
        }

        /// <summary>
        /// 予備２取得設定
        /// </summary>
        /// <value>予備２</value>
        public int Reserve2
        {
            get
            {
                return m_Reserve2;
            }
            set
            {
                m_Reserve2 = value;
            }
        }

        /// <summary>
        /// 予備３取得設定
        /// </summary>
        /// <value>予備３</value>
        public int Reserve3
        {
            get
            {
                return m_Reserve3;
            }
            set
            {
                m_Reserve3 = value;
            }
        }

        /// <summary>
        /// 予備金額１取得設定
        /// </summary>
        /// <value>予備金額１</value>
        public decimal ReserveMoney1
        {
            // The reserve money fields are decimals defaulting to 0 and are stored unchanged.
            get
            {
                return m_ReserveMoney1;
            }
            set
            {
                m_ReserveMoney1 = value;
            }
        }

        /// <summary>
        /// 予備金額１取得設定
        /// </summary>
        /// <value>予備金額１</value>
        public decimal ReserveMoney2
        {
            get
            {
                return m_ReserveMoney2;
            }
            set
            {
                m_ReserveMoney2 = value;
            }
        }

        /// <summary>
        /// 予備金額１取得設定
        /// </summary>
        /// <value>予備金額１</value>
        public decimal ReserveMoney3
        {
            get
            {
                return m_ReserveMoney3;
            }
            set
            {
                m_ReserveMoney3 = value;
            }
        }

        /// <summary>
        /// 予備文字列１取得設定
        /// </summary>
        /// <value>予備文字列１</value>
        public string ReserveString1
        {
            // The getter never returns null, because the field starts as an empty string.
            get
            {
                return m_ReserveString1;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed, so "abc  " is
                // stored as "abc". ReserveString1Length (64) is not applied by this setter.
                m_ReserveString1 = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 予備文字列２取得設定
        /// </summary>
        /// <value>予備文字列２</value>
        public string ReserveString2
        {
            get
            {
                return m_ReserveString2;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed.
                // ReserveString2Length (128) is not applied here, so a longer value is kept whole.
                m_ReserveString2 = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 予備文字列３取得設定
        /// </summary>
        /// <value>予備文字列３</value>
        public string ReserveString3
        {
            get
            {
                return m_ReserveString3;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed.
                // ReserveString3Length (256) is not applied by the setter.
                m_ReserveString3 = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 更新日付時間取得設定
        /// </summary>
        /// <value>更新日付時間</value>
        public DateTime UpdateTime
        {
            // UpdateTime is DateTime.MinValue until assigned, and the setter does not stamp the
            // current time.
            get
            {
                return m_UpdateTime;
            }
            set
            {
                m_UpdateTime = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// 仕訳データ
    /// </summary>
    public class JournalData
    {
        /// <summary>実テーブル名</summary>
        public const string PhysicalTableName = "JournalData";

        /// <summary>マスター名称</summary>
        public const string MasterName = "仕訳データ";

        /// <summary>列名(仕訳ID)</summary>
        public const string IdCaption = "仕訳ID";

        /// <summary>メンバー変数(仕訳ID)</summary>
        int m_Id;

        /// <summary>列名(伝票ヘッダーID)</summary>
        public const string JournalHeaderIdCaption = "伝票ヘッダーID";

        /// <summary>メンバー変数(伝票ヘッダーID)</summary>
        int m_JournalHeaderId;

        /// <summary>列名(伝票番号)</summary>
        public const string NumberCaption = "伝票番号";

        /// <summary>メンバー変数(伝票番号)</summary>
        int m_Number;

        /// <summary>列名(貸借区分)</summary>
        public const string DrCrModeCaption = "貸借区分";

        /// <summary>メンバー変数(貸借区分)</summary>
        DrCrMode m_DrCrMode;

        /// <summary>列名(日付・仕訳区分)</summary>
        public const string DateClassCaption = "日付・仕訳区分";

        /// <summary>メンバー変数(日付・仕訳区分)</summary>
        int m_DateClass;

        /// <summary>列名(管理会計仕訳区分)</summary>
        public const string ManageClassCaption = "管理会計仕訳区分";

        /// <summary>メンバー変数(管理会計仕訳区分)</summary>
        ManageClass m_ManageClass;

        /// <summary>列名(状態区分)</summary>
        public const string StateCaption = "状態区分";

        /// <summary>メンバー変数(状態区分)</summary>
        JournalState m_State;

        /// <summary>列名(行番号)</summary>
        public const string LineNumberCaption = "行番号";

        /// <summary>メンバー変数(行番号)</summary>
        int m_LineNumber;

        /// <summary>列名(税計算モード)</summary>
        public const string TaxCalcModeCaption = "税計算モード";

        /// <summary>メンバー変数(税計算モード)</summary>
        TaxCalcMode m_TaxCalcMode;

        /// <summary>列名(部門ID)</summary>
        public const string BuIdCaption = "部門ID";

        /// <summary>メンバー変数(部門ID)</summary>
        int m_BuId;

        /// <summary>列名(科目ID)</summary>
        public const string KmkIdCaption = "科目ID";

        /// <summary>メンバー変数(科目ID)</summary>
        int m_KmkId;

        /// <summary>列名(補助ID)</summary>
        public const string HojoIdCaption = "補助ID";

        /// <summary>メンバー変数(補助ID)</summary>
        int m_HojoId;

        /// <summary>列名(税区分ID)</summary>
        public const string TaxClassIdCaption = "税区分ID";

        /// <summary>メンバー変数(税区分ID)</summary>
        int m_TaxClassId;

        /// <summary>列名(税区分対応消費税科目ID)</summary>
        public const string TaxKmkIdCaption = "税区分対応消費税科目ID";

        /// <summary>メンバー変数(税区分対応消費税科目ID)</summary>
        int m_TaxKmkId;

        /// <summary>列名(税抜金額)</summary>
        public const string MoneyCaption = "税抜金額";

        /// <summary>メンバー変数(税抜金額)</summary>
        decimal m_Money;

        /// <summary>列名(消費税額)</summary>
        public const string TaxMoneyCaption = "消費税額";

        /// <summary>メンバー変数(消費税額)</summary>
        decimal m_TaxMoney;

        /// <summary>列名(自動計算消費税額)</summary>
        public const string TaxOrgMoneyCaption = "自動計算消費税額";

        /// <summary>メンバー変数(自動計算消費税額)</summary>
        decimal m_TaxOrgMoney;

        /// <summary>列名(未消込金額)</summary>
        public const string NonVanishMoneyCaption = "未消込金額";

        /// <summary>メンバー変数(未消込金額)</summary>
        decimal m_NonVanishMoney;

        /// <summary>列名(相手行番号)</summary>
        public const string MatchLineNumberCaption = "相手行番号";

        /// <summary>メンバー変数(相手行番号)</summary>
        int m_MatchLineNumber;

        /// <summary>列名(相手部門ID)</summary>
        public const string MatchBuIdCaption = "相手部門ID";

        /// <summary>メンバー変数(相手部門ID)</summary>
        int m_MatchBuId;

        /// <summary>列名(相手科目ID)</summary>
        public const string MatchKmkIdCaption = "相手科目ID";

        /// <summary>メンバー変数(相手科目ID)</summary>
        int m_MatchKmkId;

        /// <summary>列名(相手補助ID)</summary>
        public const string MatchHojoIdCaption = "相手補助ID";

        /// <summary>メンバー変数(相手補助ID)</summary>
        int m_MatchHojoId;

        /// <summary>列名(相手税区分ID)</summary>
        public const string MatchTaxClassIdCaption = "相手税区分ID";

        /// <summary>メンバー変数(相手税区分ID)</summary>
        int m_MatchTaxClassId;

        /// <summary>列名(相手税区分対応消費税科目ID)</summary>
        public const string MatchTaxKmkIdCaption = "相手税区分対応消費税科目ID";

        /// <summary>メンバー変数(相手税区分対応消費税科目ID)</summary>
        int m_MatchTaxKmkId;

        /// <summary>列名(相手消費税額)</summary>
        public const string MatchTaxMoneyCaption = "相手消費税額";

        /// <summary>メンバー変数(相手消費税額)</summary>
        decimal m_MatchTaxMoney;

        /// <summary>列名(相手自動計算消費税額)</summary>
        public const string MatchTaxOrgMoneyCaption = "相手自動計算消費税額";

        /// <summary>メンバー変数(相手自動計算消費税額)</summary>
        decimal m_MatchTaxOrgMoney;

        /// <summary>列名(スタンプ)</summary>
        public const string StampCaption = "スタンプ";

        /// <summary>メンバー変数(スタンプ)</summary>
        StampMode m_Stamp;

        /// <summary>列名(資金繰転送区分)</summary>
        public const string FundTransferStateCaption = "資金繰転送区分";

        /// <summary>メンバー変数(資金繰転送区分)</summary>
        bool m_FundTransferState;

        /// <summary>列名(銀行振込転送区分)</summary>
        public const string BankTransferStateCaption = "銀行振込転送区分";

        /// <summary>メンバー変数(銀行振込転送区分)</summary>
        BankTransferState m_BankTransferState;

        /// <summary>列名(CF資金取引フラグ)</summary>
        public const string CfFundTradeModeCaption = "CF資金取引フラグ";

        /// <summary>メンバー変数(CF資金取引フラグ)</summary>
        bool m_CfFundTradeMode;

        /// <summary>列名(CF損益取引フラグ)</summary>
        public const string CfPLTradeModeCaption = "CF損益取引フラグ";

        /// <summary>メンバー変数(CF損益取引フラグ)</summary>
        bool m_CfPLTradeMode;

        /// <summary>列名(CF税自動計算仕訳フラグ)</summary>
        public const string CfAutoCalcTaxModeCaption = "CF税自動計算仕訳フラグ";

        /// <summary>メンバー変数(CF税自動計算仕訳フラグ)</summary>
        bool m_CfAutoCalcTaxMode;

        /// <summary>列名(資金繰実績推移表資金取引フラグ)</summary>
        public const string FinancingTradeModeCaption = "資金繰実績推移表資金取引フラグ";

        /// <summary>メンバー変数(資金繰実績推移表資金取引フラグ)</summary>
        bool m_FinancingTradeMode;

        /// <summary>列名(予備1)</summary>
        public const string Reserve1Caption = "予備1";

        /// <summary>メンバー変数(予備1)</summary>
        int m_Reserve1;

        /// <summary>列名(予備2)</summary>
        public const string Reserve2Caption = "予備2";

        /// <summary>メンバー変数(予備2)</summary>
        int m_Reserve2;

        /// <summary>列名(予備3)</summary>
        public const string Reserve3Caption = "予備3";

        /// <summary>メンバー変数(予備3)</summary>
        int m_Reserve3;

        /// <summary>列名(更新日付時間)</summary>
        public const string UpdateTimeCaption = "更新日付時間";

        /// <summary>メンバー変数(更新日付時間)</summary>
        DateTime m_UpdateTime;

        /// <summary>列名(貸借金額一致番号)</summary>
        public const string DrCrMatchNumberCaption = "貸借金額一致番号";

        /// <summary>メンバー変数(貸借金額一致番号)</summary>
        int m_DrCrMatchNumber;

        #region 補助情報
        /// <summary>科目マスターが保有している顧客ロックタイプ</summary>
        public MasterLockType KmkLockType
        {
            // KmkLockType is an auto-property with no m_ field and no caption constant, unlike
            // every column property in this class. It is extra information carried alongside the
            // row, and it defaults to the MasterLockType value 0.
            get;
            set;
        }

        /// <summary>部門マスターが保有している顧客ロックタイプ</summary>
        public MasterLockType BuLockType
        {
            // BuLockType is also an auto-property with no caption constant. It is set
            // independently of KmkLockType and of BuId.
            get;
            set;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 仕訳ID取得設定
        /// </summary>
        /// <value>仕訳ID</value>
        public int Id
        {
            // The line ID is 0 until assigned, and nothing here generates it.
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        /// <summary>
        /// 伝票ヘッダーID取得設定
        /// </summary>
        /// <value>伝票ヘッダーID</value>
        public int JournalHeaderId
        {
            // JournalHeaderId is a plain int, with no JournalHeader reference and no existence
            // check. A line whose header ID is never set reads 0.
            get
            {
                return m_JournalHeaderId;
            }
            set
            {
                m_JournalHeaderId = value;
            }
        }

        /// <summary>
        /// 伝票番号取得設定
        /// </summary>
        /// <value>伝票番号</value>
        public int Number
        {
            // Number repeats the voucher number per line, but it is not copied from
            // JournalHeader.Number. Callers must set both.
            get
            {
                return m_Number;
            }
            set
            {
                m_Number = value;
            }
        }

        /// <summary>
        /// 貸借区分取得設定
        /// </summary>
        public DrCrMode DrCrMode
        {
            // A JournalData line has a single Money and TaxMoney pair, and DrCrMode records which
            // side those amounts belong to. DateZan, by contrast, keeps separate debit and credit
            // fields. Changing DrCrMode does not move or negate any amount.
            get
            {
                return m_DrCrMode;
            }
            set
            {
                m_DrCrMode = value;
            }
        }

        /// <summary>
        /// 日付・仕訳区分取得設定
        /// </summary>
        /// <value>日付・仕訳区分</value>
        public int DateClass
        {
            // DateClass is stored per line and is not copied from the header's DateClass.
            get
            {
                return m_DateClass;
            }
            set
            {
                m_DateClass = value;
            }
        }

        /// <summary>
        /// 管理会計仕訳区分取得設定
        /// </summary>
        public ManageClass ManageClass
        {
            // ManageClass is stored per line, with no link to the header's ManageClass.
            get
            {
                return m_ManageClass;
            }
            set
            {
                m_ManageClass = value;
            }
        }

        /// <summary>
        /// 状態区分取得設定
        /// </summary>
        public JournalState State
        {
            // The line's State is independent of JournalHeader.State, and setting it here does not
            // affect the header.
            get
            {
                return m_State;
            }
            set
            {
                m_State = value;
            }
        }

        /// <summary>
        /// 行番号取得設定
        /// </summary>
        /// <value>行番号</value>
        public int LineNumber
        {
            // LineNumber is a plain int. Nothing here enforces uniqueness within a header or a
            // starting value, so a line that is never numbered reads 0. MatchLineNumber and
            // JournalRem.LineNumber hold values of the same kind.
            get
            {
                return m_LineNumber;
            }
            set
            {
                m_LineNumber = value;
            }
        }

        /// <summary>
        /// 税計算モード取得設定
        /// </summary>
        public TaxCalcMode TaxCalcMode
        {
            // TaxCalcMode is stored as an enum. Nothing in this class uses it to compute TaxMoney.
            get
            {
                return m_TaxCalcMode;
            }
            set
            {
                m_TaxCalcMode = value;
            }
        }

        /// <summary>
        /// 部門ID取得設定
        /// </summary>
        /// <value>部門ID</value>
        public int BuId
        {
            // The department, account and sub-account IDs are plain ints with no lookup when they
            // are set. BuLockType and KmkLockType are not refreshed when these change.
            get
            {
                return m_BuId;
            }
            set
            {
                m_BuId = value;
            }
        }

        /// <summary>
        /// 科目ID取得設定
        /// </summary>
        /// <value>科目ID</value>
        public int KmkId
        {
            get
            {
                return m_KmkId;
            }
            set
            {
                m_KmkId = value;
            }
        }

        /// <summary>
        /// 補助ID取得設定
        /// </summary>
        /// <value>補助ID</value>
        public int HojoId
        {
            get
            {
                return m_HojoId;
            }
            set
            {
                m_HojoId = value;
            }
        }

        /// <summary>
        /// 税区分ID取得設定
        /// </summary>
        /// <value>税区分ID</value>
        public int TaxClassId
        {
            // TaxClassId and TaxKmkId are separate ints. Changing the tax class does not update
            // TaxKmkId.
            get
            {
                return m_TaxClassId;
            }
            set
            {
                m_TaxClassId = value;
            }
        }

        /// <summary>
        /// 税区分対応消費税科目ID取得設定
        /// </summary>
        /// <value>税区分対応消費税科目ID</value>
        public int TaxKmkId
        {
            get
            {
                return m_TaxKmkId;
            }
            set
            {
                m_TaxKmkId = value;
            }
        }

        /// <summary>
        /// 税抜金額取得設定
        /// </summary>
        /// <value>税抜金額</value>
        public decimal Money
        {
            // Money is a decimal defaulting to 0. No sign or range rule is applied, and TaxMoney
            // is not recalculated when it changes.
            get
            {
                return m_Money;
            }
            set
            {
                m_Money = value;
            }
        }

        /// <summary>
        /// 消費税額取得設定
        /// </summary>
        /// <value>消費税額</value>
        public decimal TaxMoney
        {
            // TaxMoney and TaxOrgMoney are both stored as given, with no rule linking them. For
            // example, TaxOrgMoney 80 and TaxMoney 79 can sit side by side, and nothing here
            // reconciles them.
            get
            {
                return m_TaxMoney;
            }
            set
            {
                m_TaxMoney = value;
            }
        }

        /// <summary>
        /// 自動計算消費税額取得設定
        /// </summary>
        /// <value>自動計算消費税額</value>
        public decimal TaxOrgMoney
        {
            // TaxOrgMoney is never computed by this class. It holds whatever a caller last
            // assigned, 0 by default.
            get
            {
                return m_TaxOrgMoney;
            }
            set
            {
                m_TaxOrgMoney = value;
            }
        }

        /// <summary>
        /// 未消込金額取得設定
        /// </summary>
        /// <value>未消込金額</value>
        public decimal NonVanishMoney
        {
            // NonVanishMoney is independent of Money. For example, a line with Money 5000 still
            // reads NonVanishMoney 0 until a caller sets it.
            get
            {
                return m_NonVanishMoney;
            }
            set
            {
                m_NonVanishMoney = value;
            }
        }

        /// <summary>
        /// 相手行番号取得設定
        /// </summary>
        /// <value>相手行番号</value>
        public int MatchLineNumber
        {
            // The Match fields describe a counterpart line through plain values. MatchLineNumber
            // is an int with no reference to another JournalData instance, so it can be 0 or point
            // at a line that does not exist.
            get
            {
                return m_MatchLineNumber;
            }
            set
            {
                m_MatchLineNumber = value;
            }
        }

        /// <summary>
        /// 相手部門ID取得設定
        /// </summary>
        /// <value>相手部門ID</value>
        public int MatchBuId
        {
            // The counterpart department ID is not checked against BuId or against any other line.
            get
            {
                return m_MatchBuId;
            }
            set
            {
                m_MatchBuId = value;
            }
        }

        /// <summary>
        /// 相手科目ID取得設定
        /// </summary>
        /// <value>相手科目ID</value>
        public int MatchKmkId
        {
            // The counterpart account ID is stored independently of KmkId.
            get
            {
                return m_MatchKmkId;
            }
            set
            {
                m_MatchKmkId = value;
            }
        }

        /// <summary>
        /// 相手補助ID取得設定
        /// </summary>
        /// <value>相手補助ID</value>
        public int MatchHojoId
        {
            // The counterpart sub-account ID is stored independently of HojoId.
            get
            {
                return m_MatchHojoId;
            }
            set
            {
                m_MatchHojoId = value;
            }
        }

        /// <summary>
        /// 相手税区分ID取得設定
        /// </summary>
        /// <value>相手税区分ID</value>
        public int MatchTaxClassId
        {
            // The counterpart tax class is not updated when TaxClassId changes.
            get
            {
                return m_MatchTaxClassId;
            }
            set
            {
                m_MatchTaxClassId = value;
            }
        }

        /// <summary>
        /// 相手税区分対応消費税科目ID取得設定
        /// </summary>
        /// <value>相手税区分対応消費税科目ID</value>
        public int MatchTaxKmkId
        {
            // The counterpart tax account ID is kept apart from MatchTaxClassId, and the two are
            // not synchronized.
            get
            {
                return m_MatchTaxKmkId;
            }
            set
            {
                m_MatchTaxKmkId = value;
            }
        }

        /// <summary>
        /// 相手消費税額取得設定
        /// </summary>
        /// <value>相手消費税額</value>
        public decimal MatchTaxMoney
        {
            // The counterpart tax amounts are stored as given. The setter does not copy them to or
            // from the counterpart line.
            get
            {
                return m_MatchTaxMoney;
            }
            set
            {
                m_MatchTaxMoney = value;
            }
        }

        /// <summary>
        /// 相手自動計算消費税額取得設定
        /// </summary>
        /// <value>相手自動計算消費税額</value>
        public decimal MatchTaxOrgMoney
        {
            // The counterpart auto-calculated tax amount is stored independently of MatchTaxMoney.
            get
            {
                return m_MatchTaxOrgMoney;
            }
            set
            {
                m_MatchTaxOrgMoney = value;
            }
        }

        /// <summary>
        /// スタンプ取得設定
        /// </summary>
        public StampMode Stamp
        {
            // Stamp is a StampMode enum defaulting to 0, with no behavior attached here.
            get
            {
                return m_Stamp;
            }
            set
            {
                m_Stamp = value;
            }
        }

        /// <summary>
        /// 資金繰転送区分取得設定
        /// </summary>
        public bool FundTransferState
        {
            // FundTransferState is a bool, while BankTransferState below is an enum. The two
            // transfer markers are set independently.
            get
            {
                return m_FundTransferState;
            }
            set
            {
                m_FundTransferState = value;
            }
        }

        /// <summary>
        /// 銀行振込転送区分取得設定
        /// </summary>
        public BankTransferState BankTransferState
        {
            // BankTransferState defaults to the enum value 0 and is stored unchanged.
            get
            {
                return m_BankTransferState;
            }
            set
            {
                m_BankTransferState = value;
            }
        }

        /// <summary>
        /// CF資金取引フラグ取得設定
        /// </summary>
        public bool CfFundTradeMode
        {
            // The three Cf flags are independent bools, all false by default. Setting one does not
            // affect the others.
            get
            {
                return m_CfFundTradeMode;
            }
            set
            {
                m_CfFundTradeMode = value;
            }
        }

        /// <summary>
        /// CF損益取引フラグ取得設定
        /// </summary>
        public bool CfPLTradeMode
        {
            // CfPLTradeMode is stored as given, with no check against CfFundTradeMode.
            get
            {
                return m_CfPLTradeMode;
            }
            set
            {
                m_CfPLTradeMode = value;
            }
        }

        /// <summary>
        /// CF税自動計算仕訳フラグ取得設定
        /// </summary>
        public bool CfAutoCalcTaxMode
        {
            // CfAutoCalcTaxMode is a flag only. It does not trigger any tax calculation in this
            // class.
            get
            {
                return m_CfAutoCalcTaxMode;
            }
            set
            {
                m_CfAutoCalcTaxMode = value;
            }
        }

        /// <summary>
        /// 資金繰実績推移表資金取引フラグ取得設定
        /// </summary>
        public bool FinancingTradeMode
        {
            // FinancingTradeMode is a separate bool from the Cf flags and from FundTransferState,
            // and it defaults to false.
            get
            {
                return m_FinancingTradeMode;
            }
            set
            {
                m_FinancingTradeMode = value;
            }
        }

        /// <summary>
        /// 予備1取得設定
        /// </summary>
        /// <value>予備1</value>
        public int Reserve1
        {
            // The line's reserve ints default to 0 and are independent of JournalHeader's reserve
            // fields.
            get
            {
                return m_Reserve1;
            }
            set
            {
                m_Reserve1 = value;
            }
        }

        /// <summary>
        /// 予備2取得設定
        /// </summary>
        /// <value>予備2</value>
        public int Reserve2
        {
            get
            {
                return m_Reserve2;
            }
            set
            {
                m_Reserve2 = value;
            }
        }

        /// <summary>
        /// 予備3取得設定
        /// </summary>
        /// <value>予備3</value>
        public int Reserve3
        {
            get
            {
                return m_Reserve3;
            }
            set
            {
                m_Reserve3 = value;
            }
        }

        /// <summary>
        /// 更新日付時間取得設定
        /// </summary>
        /// <value>更新日付時間</value>
        public DateTime UpdateTime
        {
            // UpdateTime is DateTime.MinValue until assigned, and the setter does not stamp the
            // current time.
            get
            {
                return m_UpdateTime;
            }
            set
            {
                m_UpdateTime = value;
            }
        }

        /// <summary>
        /// 貸借金額一致番号取得設定
        /// </summary>
        /// <value>貸借金額一致番号</value>
        public int DrCrMatchNumber
        {
            // DrCrMatchNumber is a plain int defaulting to 0. Nothing here groups lines by it or
            // checks that lines sharing a number have matching amounts.
            get
            {
                return m_DrCrMatchNumber;
            }
            set
            {
                m_DrCrMatchNumber = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// 仕訳摘要
    /// </summary>
    public class JournalRem
    {
        /// <summary>実テーブル名</summary>
        public const string PhysicalTableName = "JournalRem";

        /// <summary>マスター名称</summary>
        public const string MasterName = "仕訳摘要";

        /// <summary>列名(仕訳摘要ID)</summary>
        public const string IdCaption = "仕訳摘要ID";

        /// <summary>メンバー変数(仕訳摘要ID)</summary>
        int m_Id;

        /// <summary>列名(伝票ヘッダーID)</summary>
        public const string JournalHeaderIdCaption = "伝票ヘッダーID";

        /// <summary>メンバー変数(伝票ヘッダーID)</summary>
        int m_JournalHeaderId;

        /// <summary>列名(行番号)</summary>
        public const string LineNumberCaption = "行番号";

        /// <summary>メンバー変数(行番号)</summary>
        int m_LineNumber;

        /// <summary>列名(数字１)</summary>
        public const string Number1Caption = "数字１";

        /// <summary>列(数字１)文字列長</summary>
        public const int Number1Length = 6;

        /// <summary>メンバー変数(数字１)</summary>
        string m_Number1 = string.Empty;

        /// <summary>列名(数字２)</summary>
        public const string Number2Caption = "数字２";

        /// <summary>列(数字２)文字列長</summary>
        public const int Number2Length = 23;

        /// <summary>メンバー変数(数字２)</summary>
        string m_Number2 = string.Empty;

        /// <summary>列名(フセン)</summary>
        public const string LabelIdCaption = "フセン";

        /// <summary>メンバー変数(フセン)</summary>
        int m_LabelId;

        /// <summary>列名(フセン文字列)</summary>
        public const string LabelStringCaption = "フセン文字列";

        /// <summary>列(フセン文字列)文字列長</summary>
        public const int LabelStringLength = 30;

        /// <summary>メンバー変数(フセン文字列)</summary>
        string m_LabelString = string.Empty;

        /// <summary>列名(仕訳摘要文字列)</summary>
        public const string SummaryCaption = "仕訳摘要文字列";

        /// <summary>列(仕訳摘要文字列)文字列長</summary>
        public const int SummaryLength = 256;

        /// <summary>メンバー変数(仕訳摘要文字列)</summary>
        string m_Summary = string.Empty;

        /// <summary>列名(更新日付時間)</summary>
        public const string UpdateTimeCaption = "更新日付時間";

        /// <summary>メンバー変数(更新日付時間)</summary>
        DateTime m_UpdateTime;

        #region プロパティ
        /// <summary>
        /// 仕訳摘要ID取得設定
        /// </summary>
        /// <value>仕訳摘要ID</value>
        public int Id
        {
            // The remark ID is 0 until assigned, and nothing in this class generates it.
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        /// <summary>
        /// 伝票ヘッダーID取得設定
        /// </summary>
        /// <value>伝票ヘッダーID</value>
        public int JournalHeaderId
        {
            // JournalHeaderId is a bare int. Together with LineNumber it is the only thing tying a
            // remark to a voucher and a line, so pairing is done by matching these values outside
            // this class.
            get
            {
                return m_JournalHeaderId;
            }
            set
            {
                m_JournalHeaderId = value;
            }
        }

        /// <summary>
        /// 行番号取得設定
        /// </summary>
        /// <value>行番号</value>
        public int LineNumber
        {
            // LineNumber is not checked against any JournalData.LineNumber. For example, a remark
            // with LineNumber 4 can exist for a header that has only 3 lines.
            get
            {
                return m_LineNumber;
            }
            set
            {
                m_LineNumber = value;
            }
        }

        /// <summary>
        /// 数字１取得設定
        /// </summary>
        /// <value>数字１</value>
        public string Number1
        {
            // Number1 is held as text, so leading zeros survive: "007" stays "007". The getter
            // never returns null.
            get
            {
                return m_Number1;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed, so "12  " is
                // stored as "12". Number1Length (6) is not applied by the setter.
                m_Number1 = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 数字２取得設定
        /// </summary>
        /// <value>数字２</value>
        public string Number2
        {
            get
            {
                return m_Number2;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed. Number2Length
                // (23) is not applied here, so a longer value is kept whole.
                m_Number2 = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// フセン取得設定
        /// </summary>
        /// <value>フセン</value>
        public int LabelId
        {
            // LabelId and LabelString are separate fields. Setting the ID does not fill the text,
            // and setting the text does not change the ID.
            get
            {
                return m_LabelId;
            }
            set
            {
                m_LabelId = value;
            }
        }

        /// <summary>
        /// フセン文字列取得設定
        /// </summary>
        /// <value>フセン文字列</value>
        public string LabelString
        {
            get
            {
                return m_LabelString;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed.
                // LabelStringLength (30) is not applied by this setter.
                m_LabelString = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 仕訳摘要文字列取得設定
        /// </summary>
        /// <value>仕訳摘要文字列</value>
        public string Summary
        {
            get
            {
                return m_Summary;
            }
            set
            {
                // Null becomes an empty string and trailing whitespace is trimmed, while leading
                // spaces and inner line breaks are kept. For example, " note\r\n" is stored as "
                // note". SummaryLength (256) is not applied here.
                m_Summary = (value ?? string.Empty).TrimEnd();
            }
        }

        /// <summary>
        /// 更新日付時間取得設定
        /// </summary>
        /// <value>更新日付時間</value>
        public DateTime UpdateTime
        {
            // UpdateTime is DateTime.MinValue until assigned, and the setter does not stamp the
            // current time.
            get
            {
                return m_UpdateTime;
            }
            set
            {
                m_UpdateTime = value;
            }
        }
        #endregion
    }
}//名前空間終わり
