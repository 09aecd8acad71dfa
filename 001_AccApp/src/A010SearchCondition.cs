/*
 * Holds the selected month range, Kmk, Hojo and Bu for the journal screen, and persists their ids
 * in the "A010" search-condition profile. The constructor loads only ids from the profile into the
 * Selected*Id properties, while the object properties start empty and are filled through the
 * Update methods. Each private setter copies the new object's Id into the matching Selected*Id.
 * The Update methods compare against those ids to report whether anything changed, and
 * ConfirmChanged compares two conditions by object ids. The class is marked Serializable so the
 * condition dialog can clone it before editing.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using AccLib;
using PCA.CloudLib;
using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 表示条件 保持クラス
    /// </summary>
    [Serializable]
    public class A010SearchCondition
    {
        // ローカルキャッシュのキーと値
        private const string KeyMonthRangeId = "CondMonthRangeId";
        private const string KeyMyKmkId = "CondMyKmkId";
        private const string KeyMyHojoId = "CondMyHojoId";
        private const string KeyMyBuId = "CondMyBuId";

        /// <summary>
        /// 既定コンストラクタ。
        /// </summary>
        public A010SearchCondition()
        {
            // Every new instance, including the lazy fallback in the condition view model, starts
            // from the saved profile ids.
            LoadProfile();
        }

        private MonthRange _MonthRange;
        /// <summary>
        /// グリッドに表示する MonthRange
        /// </summary>
        public MonthRange MonthRange
        {
            get
            {
                // The getter never returns null: a missing value is replaced by a new default
                // object, and the other three object properties do the same.
                if (_MonthRange == null)
                {
                    _MonthRange = new MonthRange();
                }
                return _MonthRange;
            }
            private set
            {
                if (_MonthRange == value)
                {
                    return;
                }
                _MonthRange = value;
                // The id is read through the getter, so assigning null stores the Id of a freshly
                // created MonthRange rather than throwing.
                SelectedMonthRangeId = MonthRange.Id;
            }
        }

        private AccLib.Kmk _MainKmk;
        /// <summary>
        /// グリッドに表示する Kmk
        /// </summary>
        public AccLib.Kmk MainKmk
        {
            get
            {
                if (_MainKmk == null)
                {
                    _MainKmk = new AccLib.Kmk();
                }
                return _MainKmk;
            }
            private set
            {
                if (_MainKmk == value)
                {
                    return;
                }
                _MainKmk = value;
                // The setter returns early when the same reference is assigned, so
                // SelectedMainKmkId is refreshed only when the object itself changes.
                SelectedMainKmkId = MainKmk.Id;
            }
        }

        private AccLib.Hojo _MainHojo;
        /// <summary>
        /// グリッドに表示する Hojo
        /// </summary>
        public AccLib.Hojo MainHojo
        {
            get
            {
                if (_MainHojo == null)
                {
                    _MainHojo = new AccLib.Hojo();
                }
                return _MainHojo;
            }
            private set
            {
                if (_MainHojo == value)
                {
                    return;
                }
                _MainHojo = value;
                SelectedMainHojoId = MainHojo.Id;
            }
        }

        private AccLib.Bu _MainBu;
        /// <summary>
        /// グリッドに表示する Bu
        /// </summary>
        public AccLib.Bu MainBu
        {
            get
            {
                if (_MainBu == null)
                {
                    _MainBu = new AccLib.Bu();
                }
                return _MainBu;
            }
            private set
            {
                if (_MainBu == value)
                {
                    return;
                }
                _MainBu = value;
                SelectedMainBuId = MainBu.Id;
            }
        }

        /// <summary>
        /// 「MainKmk.Id」を返します（シリアライザ対象とし、トレースを防ぐため）。
        /// </summary>
        public int SelectedMainKmkId { get; private set; }

        /// <summary>
        /// 「MainHojo.Id」を返します（シリアライザ対象とし、トレースを防ぐため）。
        /// </summary>
        public int SelectedMainHojoId { get; private set; }

        /// <summary>
        /// 「MainBu.Id」を返します（シリアライザ対象とし、トレースを防ぐため）。
        /// </summary>
        public int SelectedMainBuId { get; private set; }

        /// <summary>
        /// 「MonthRange.Id」を返します（シリアライザ対象とし、トレースを防ぐため）。
        /// </summary>
        public int SelectedMonthRangeId { get; private set; }


        /// <summary>
        /// 表示条件が存在するか
        /// </summary>
        public bool ExistSelectedData
        {
            get
            {
                // True as soon as any one of the four ids is nonzero, whether it was loaded from
                // the profile or set through an Update method.
                return SelectedMainKmkId != 0 || SelectedMainHojoId != 0 || SelectedMainBuId != 0 || SelectedMonthRangeId != 0;
            }
        }

        #region キャッシュ
        /// <summary>
        /// Saves the ids of the current objects, not the Selected*Id values. Ids that were loaded
        /// but never paired with an object are saved as the default objects' ids.
        /// </summary>
        public void SaveProfile()
        {
            using (var profile = SharedUI.PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.SearchCondition))
            {
                profile.SetString(KeyMonthRangeId, this.MonthRange.Id.ToString());
                profile.SetString(KeyMyKmkId, this.MainKmk.Id.ToString());
                profile.SetString(KeyMyHojoId, this.MainHojo.Id.ToString());
                profile.SetString(KeyMyBuId, this.MainBu.Id.ToString());
            }
        }

        /// <summary>
        /// An empty or non-numeric stored value leaves the matching id at its current value. The
        /// same out variable is reused for each key.
        /// </summary>
        public void LoadProfile()
        {
            using (var profile = SharedUI.PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.SearchCondition))
            {
                int value = 0;

                if (Int32.TryParse(profile.GetString(KeyMonthRangeId), out value))
                {
                    this.SelectedMonthRangeId = value;
                }

                if (Int32.TryParse(profile.GetString(KeyMyKmkId), out value))
                {
                    this.SelectedMainKmkId = value;
                }

                if (Int32.TryParse(profile.GetString(KeyMyHojoId), out value))
                {
                    this.SelectedMainHojoId = value;
                }

                // Bu is read as text first so that a stored "0" can be told apart from a missing
                // entry.
                string stBu = profile.GetString(KeyMyBuId);
                if (!string.IsNullOrEmpty(stBu))
                {
                    // "0" restores the shared NoneSelectBu object, and not just an id. Through the
                    // MainBu setter, this also sets SelectedMainBuId to that object's Id.
                    if (stBu == "0")
                    {
                        // 前回保存時の選択で「部門指定なし」の選択時は、部門指定なし（固定）に倒す
                        this.MainBu = A010Tools.NoneSelectBu;
                        // Bu is the last key, so this return skips only the numeric parse below.
                        return;
                    }
                    else if (Int32.TryParse(profile.GetString(KeyMyBuId), out value))
                    {
                        this.SelectedMainBuId = value;
                    }
                }
            }
        }
        #endregion キャッシュ

        #region 条件更新
        /// <summary>
        /// 指定された科目を検索対象科目に変更します
        /// </summary>
        /// <param name="kmk">変更後科目。変更しない場合は null</param>
        /// <returns>true：変更した false：変更していない</returns>
        public bool UpdateMainKmk(Kmk kmk)
        {
            // A non-null kmk counts as a change when its Id differs from SelectedMainKmkId, and
            // null counts only when an id is currently set. For example, current id 5 with kmk Id
            // 5 gives false, and current id 5 with null gives true. UpdateMainHojo, UpdateMainBu
            // and UpdateMonthRange follow the same rule.
            var isChanged = false;
            if (kmk != null)
            {
                if (this.SelectedMainKmkId != kmk.Id)
                {
                    isChanged = true;
                }
            }
            else if (this.SelectedMainKmkId != 0)
            {
                isChanged = true;
            }
            // Assigned whether or not anything changed, so passing null always clears the stored
            // object.
            MainKmk = kmk;

            return isChanged;
        }

        /// <summary>
        /// 指定された補助を検索対象補助に変更します
        /// </summary>
        /// <param name="hojo">変更後補助。変更しない場合は null</param>
        /// <returns>true：変更した false：変更していない</returns>
        public bool UpdateMainHojo(Hojo hojo)
        {
            var isChanged = false;
            if (hojo != null)
            {
                if (this.SelectedMainHojoId != hojo.Id)
                {
                    isChanged = true;
                }
            }
            else if (this.SelectedMainHojoId != 0)
            {
                isChanged = true;
            }
            MainHojo = hojo;

            return isChanged;
        }

        /// <summary>
        /// 指定された部門を検索対象部門に変更します
        /// </summary>
        /// <param name="bu">変更後部門。変更しない場合は null</param>
        /// <returns>true：変更した false：変更していない</returns>
        public bool UpdateMainBu(Bu bu)
        {
            var isChanged = false;
            if (bu != null)
            {
                if (this.SelectedMainBuId != bu.Id)
                {
                    isChanged = true;
                }
            }
            else if (this.SelectedMainBuId != 0)
            {
                isChanged = true;
            }
            MainBu = bu;

            return isChanged;
        }

        /// <summary>
        /// 指定された月度範囲を検索対象月度範囲に変更します
        /// </summary>
        /// <param name="range">変更後月度範囲</param>
        /// <returns>true：変更した false：変更していない</returns>
        public bool UpdateMonthRange(MonthRange range)
        {
            var isChanged = false;
            if (range != null)
            {
                if (this.SelectedMonthRangeId != range.Id)
                {
                    isChanged = true;
                }
            }
            else if (this.SelectedMonthRangeId != 0)
            {
                isChanged = true;
            }
            // Null is accepted here as well. The MonthRange getter then supplies a new default
            // object, whose Id becomes SelectedMonthRangeId.
            MonthRange = range;

            return isChanged;
        }

        /// <summary>
        /// 再計算確認
        /// </summary>
        /// <param name="checkTarget"></param>
        /// <returns></returns>
        public bool ConfirmChanged(A010SearchCondition checkTarget)
        {
            // Compares the object Ids of MainKmk, MainHojo and MainBu. Because the getters never
            // return null on either side, no null checks are needed for these properties.
            var ret = this.MainKmk.Id != checkTarget.MainKmk.Id
                    || this.MainHojo.Id != checkTarget.MainHojo.Id
                    || this.MainBu.Id != checkTarget.MainBu.Id;
            return ret;
        }
        #endregion 条件更新
    }
}
