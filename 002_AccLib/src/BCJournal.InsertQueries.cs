/*
 * Builds parameterized INSERT batches for journal headers, journal lines, journal remarks and
 * per-account balance rows. Each builder returns a QueryAndParameter that pairs SQL text with a
 * ServletParameterCollection whose placeholder names match that text. The list builders append one
 * INSERT statement per item and suffix every placeholder with a running counter, so one batch can
 * carry many rows without name clashes. Balance rows are first merged by CreateInsertDateZans.
 * QueryBuilder_DateZan then gives them consecutive Ids from a caller-supplied start and one shared
 * update time, writing both back onto the objects.
 */
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccLib
{
	public partial class BCJournal
	{
		/// <summary>
		/// Binds a single header row, so its placeholders carry only the H_ prefix and no counter.
		/// Ids, Number, DateClass, LineTotalCount, OrgId, the Reserve ints and the money fields are
		/// bound as they are. The delete, approval, OldId and HsId ids, plus every string and
		/// timestamp, go through a Tool.ToDB* conversion before binding.
		/// </summary>
		private BCJournal.QueryAndParameter QueryBuilder_JournalHeader(JournalHeader journalHeader)
		{
			// Columns and VALUES placeholders pair by position. Adding a field means adding its
			// column, a placeholder in the same slot, and a matching ServletParameter below. A
			// placeholder with no bound parameter, or a missing placeholder, breaks the statement.
			string commandText = "INSERT INTO JournalHeader (Id,Date,Number,JournalClass,DateClass,ManageClass,State,LineTotalCount,AccProcessDate,InputDateTime,InputAreaUserId,InputUserBuId,DeleteDateTime,DeleteAreaUserId,DeleteUserBuId,InputProgramClass,InputMode,AuxiliaryInputMode,InputModuleName,ApprovalRank,ApprovalAreaUserId1,ApprovalAreaUserId2,ApprovalAreaUserId3,ApprovalAreaUserId4,ApprovalDateTime1,ApprovalDateTime2,ApprovalDateTime3,ApprovalDateTime4,OldId,OrgId,HsId,Reserve1,Reserve2,Reserve3,ReserveMoney1,ReserveMoney2,ReserveMoney3,ReserveString1,ReserveString2,ReserveString3,UpdateTime)  VALUES (@H_Id, @H_Date,@H_Number,@H_JournalClass,@H_DateClass,@H_ManageClass,@H_State,@H_LineTotalCount,@H_AccProcessDate,@H_InputDateTime,@H_InputAreaUserId,@H_InputUserBuId,@H_DeleteDateTime,@H_DeleteAreaUserId,@H_DeleteUserBuId,@H_InputProgramClass,@H_InputMode,@H_AuxiliaryInputMode,@H_InputModuleName,@H_ApprovalRank,@H_ApprovalAreaUserId1,@H_ApprovalAreaUserId2,@H_ApprovalAreaUserId3,@H_ApprovalAreaUserId4,@H_ApprovalDateTime1,@H_ApprovalDateTime2,@H_ApprovalDateTime3,@H_ApprovalDateTime4,@H_OldId,@H_OrgId,@H_HsId,@H_Reserve1,@H_Reserve2,@H_Reserve3,@H_ReserveMoney1,@H_ReserveMoney2,@H_ReserveMoney3,@H_ReserveString1,@H_ReserveString2,@H_ReserveString3,@H_UpdateTime);";
			ServletParameterCollection servletParameterCollection = new ServletParameterCollection();
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_Id", journalHeader.Id));
			// Date, JournalClass, ManageClass, State, AccProcessDate and the input and approval
			// mode fields are cast to int so that each INTEGER binding receives a plain number.
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_Date", (int)journalHeader.Date));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_Number", journalHeader.Number));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_JournalClass", (int)journalHeader.JournalClass));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_DateClass", journalHeader.DateClass));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_ManageClass", (int)journalHeader.ManageClass));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_State", (int)journalHeader.State));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_LineTotalCount", journalHeader.LineTotalCount));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_AccProcessDate", (int)journalHeader.AccProcessDate));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_InputDateTime", Tool.ToDBDateTime(journalHeader.InputDateTime)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_InputAreaUserId", journalHeader.InputAreaUserId));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_InputUserBuId", journalHeader.InputUserBuId));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_DeleteDateTime", Tool.ToDBDateTime(journalHeader.DeleteDateTime)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_DeleteAreaUserId", Tool.ToDBInt(journalHeader.DeleteAreaUserId)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_DeleteUserBuId", Tool.ToDBInt(journalHeader.DeleteUserBuId)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_InputProgramClass", (int)journalHeader.InputProgramClass));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_InputMode", (int)journalHeader.InputMode));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_AuxiliaryInputMode", (int)journalHeader.AuxiliaryInputMode));
			// The trailing argument is the declared VARCHAR length sent with the parameter: 64
			// here, and 64, 128 and 256 for the three reserve strings further down.
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@H_InputModuleName", Tool.ToDBString(journalHeader.InputModuleName), 64));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_ApprovalRank", (int)journalHeader.ApprovalRank));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_ApprovalAreaUserId1", Tool.ToDBInt(journalHeader.ApprovalAreaUserId1)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_ApprovalAreaUserId2", Tool.ToDBInt(journalHeader.ApprovalAreaUserId2)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_ApprovalAreaUserId3", Tool.ToDBInt(journalHeader.ApprovalAreaUserId3)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_ApprovalAreaUserId4", Tool.ToDBInt(journalHeader.ApprovalAreaUserId4)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_ApprovalDateTime1", Tool.ToDBDateTime(journalHeader.ApprovalDateTime1)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_ApprovalDateTime2", Tool.ToDBDateTime(journalHeader.ApprovalDateTime2)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_ApprovalDateTime3", Tool.ToDBDateTime(journalHeader.ApprovalDateTime3)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_ApprovalDateTime4", Tool.ToDBDateTime(journalHeader.ApprovalDateTime4)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_OldId", Tool.ToDBInt(journalHeader.OldId)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_OrgId", journalHeader.OrgId));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_HsId", Tool.ToDBInt(journalHeader.HsId)));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_Reserve1", journalHeader.Reserve1));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_Reserve2", journalHeader.Reserve2));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@H_Reserve3", journalHeader.Reserve3));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.NUMERIC, "@H_ReserveMoney1", journalHeader.ReserveMoney1));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.NUMERIC, "@H_ReserveMoney2", journalHeader.ReserveMoney2));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.NUMERIC, "@H_ReserveMoney3", journalHeader.ReserveMoney3));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@H_ReserveString1", Tool.ToDBString(journalHeader.ReserveString1), 64));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@H_ReserveString2", Tool.ToDBString(journalHeader.ReserveString2), 128));
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@H_ReserveString3", Tool.ToDBString(journalHeader.ReserveString3), 256));
			// UpdateTime is taken from the header object as given. Only the DateZan builder stamps
			// its own time.
			servletParameterCollection.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@H_UpdateTime", Tool.ToDBDateTime(journalHeader.UpdateTime)));
			return new BCJournal.QueryAndParameter
			{
				Query = commandText,
				Params = servletParameterCollection
			};
		}

		private BCJournal.QueryAndParameter QueryBuilder_JournalData(List<JournalData> dataList, JournalMasterData masters)
		{
			StringBuilder stringBuilder = new StringBuilder();
			ServletParameterCollection parameters = new ServletParameterCollection();
			// Declared outside the delegate so that each ForEach call sees and advances the same
			// value.
			int counter = 0;
			dataList.ForEach(delegate(JournalData data)
			{
				string arg = string.Empty;
				string arg2 = string.Empty;
				// DrCrMatchNumber is optional. When masters.UseDrCrMatchNumber is set, the column
				// name and its placeholder are spliced into format slots {1} and {2}. Otherwise
				// both slots stay empty and the column is left out of the statement.
				if (masters.UseDrCrMatchNumber)
				{
					// Format has no placeholders here and an empty argument array, so arg is just
					// the literal ",DrCrMatchNumber".
					arg = string.Format(",DrCrMatchNumber", new object[0]);
					arg2 = string.Format(", @D_DrCrMatchNumber_{0}", counter);
				}
				// {0} is the row counter, {1} the optional extra column and {2} its placeholder.
				// Each statement ends in ';' so the rows run as consecutive statements in one
				// batch.
				stringBuilder.AppendFormat("INSERT INTO JournalData (Id,JournalHeaderId,Number,DrCrMode,DateClass,ManageClass,State,LineNumber,TaxCalcMode,BuId,KmkId,HojoId,TaxClassId,TaxKmkId,Money,TaxMoney,TaxOrgMoney,NonVanishMoney,MatchLineNumber,MatchBuId,MatchKmkId,MatchHojoId,MatchTaxClassId,MatchTaxKmkId,MatchTaxMoney,MatchTaxOrgMoney,Stamp,FundTransferState,BankTransferState,CfFundTradeMode,CfPLTradeMode,CfAutoCalcTaxMode,FinancingTradeMode,Reserve1,Reserve2,Reserve3,UpdateTime {1})  VALUES (@D_Id_{0},@D_JournalHeaderId_{0},@D_Number_{0},@D_DrCrMode_{0},@D_DateClass_{0},@D_ManageClass_{0},@D_State_{0},@D_LineNumber_{0},@D_TaxCalcMode_{0},@D_BuId_{0},@D_KmkId_{0},@D_HojoId_{0},@D_TaxClassId_{0}, @D_TaxKmkId_{0},  @D_Money_{0},  @D_TaxMoney_{0},  @D_TaxOrgMoney_{0},  @D_NonVanishMoney_{0},  @D_MatchLineNumber_{0},  @D_MatchBuId_{0},  @D_MatchKmkId_{0},  @D_MatchHojoId_{0},  @D_MatchTaxClassId_{0},  @D_MatchTaxKmkId_{0},  @D_MatchTaxMoney_{0},   @D_MatchTaxOrgMoney_{0},   @D_Stamp_{0},   @D_FundTransferState_{0},   @D_BankTransferState_{0},   @D_CfFundTradeMode_{0},   @D_CfPLTradeMode_{0},  @D_CfAutoCalcTaxMode_{0}, @D_FinancingTradeMode_{0}, @D_Reserve1_{0}, @D_Reserve2_{0}, @D_Reserve3_{0}, @D_UpdateTime_{0} {2});", counter, arg, arg2);
				// The bool flags FundTransferState, CfFundTradeMode, CfPLTradeMode,
				// CfAutoCalcTaxMode and FinancingTradeMode are stored as INTEGER 1 or 0. BuId,
				// KmkId, HojoId and the tax and match ids pass through Tool.ToDBInt.
				// MatchLineNumber is bound directly.
				parameters.AddRange(new List<ServletParameter>
				{
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_Id_{0}", counter), data.Id),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_JournalHeaderId_{0}", counter), data.JournalHeaderId),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_Number_{0}", counter), data.Number),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_DrCrMode_{0}", counter), (int)data.DrCrMode),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_DateClass_{0}", counter), data.DateClass),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_ManageClass_{0}", counter), (int)data.ManageClass),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_State_{0}", counter), (int)data.State),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_LineNumber_{0}", counter), data.LineNumber),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_TaxCalcMode_{0}", counter), (int)data.TaxCalcMode),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_BuId_{0}", counter), Tool.ToDBInt(data.BuId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_KmkId_{0}", counter), Tool.ToDBInt(data.KmkId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_HojoId_{0}", counter), Tool.ToDBInt(data.HojoId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_TaxClassId_{0}", counter), Tool.ToDBInt(data.TaxClassId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_TaxKmkId_{0}", counter), Tool.ToDBInt(data.TaxKmkId)),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@D_Money_{0}", counter), data.Money),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@D_TaxMoney_{0}", counter), data.TaxMoney),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@D_TaxOrgMoney_{0}", counter), data.TaxOrgMoney),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@D_NonVanishMoney_{0}", counter), data.NonVanishMoney),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_MatchLineNumber_{0}", counter), data.MatchLineNumber),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_MatchBuId_{0}", counter), Tool.ToDBInt(data.MatchBuId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_MatchKmkId_{0}", counter), Tool.ToDBInt(data.MatchKmkId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_MatchHojoId_{0}", counter), Tool.ToDBInt(data.MatchHojoId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_MatchTaxClassId_{0}", counter), Tool.ToDBInt(data.MatchTaxClassId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_MatchTaxKmkId_{0}", counter), Tool.ToDBInt(data.MatchTaxKmkId)),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@D_MatchTaxMoney_{0}", counter), data.MatchTaxMoney),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@D_MatchTaxOrgMoney_{0}", counter), data.MatchTaxOrgMoney),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_Stamp_{0}", counter), (int)data.Stamp),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_FundTransferState_{0}", counter), data.FundTransferState ? 1 : 0),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_BankTransferState_{0}", counter), (int)data.BankTransferState),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_CfFundTradeMode_{0}", counter), data.CfFundTradeMode ? 1 : 0),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_CfPLTradeMode_{0}", counter), data.CfPLTradeMode ? 1 : 0),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_CfAutoCalcTaxMode_{0}", counter), data.CfAutoCalcTaxMode ? 1 : 0),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_FinancingTradeMode_{0}", counter), data.FinancingTradeMode ? 1 : 0),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_Reserve1_{0}", counter), data.Reserve1),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_Reserve2_{0}", counter), data.Reserve2),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_Reserve3_{0}", counter), data.Reserve3),
					new ServletParameter(JavaSqlTypes.TIMESTAMP, string.Format("@D_UpdateTime_{0}", counter), Tool.ToDBDateTime(data.UpdateTime))
				});
				// This test repeats the one above, so the placeholder and its parameter appear
				// together or not at all. If the two tests diverged, the SQL would name an unbound
				// parameter or carry an unused one.
				if (masters.UseDrCrMatchNumber)
				{
					parameters.Add(new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@D_DrCrMatchNumber_{0}", counter), data.DrCrMatchNumber));
				}
				// The counter only advances after every name for this row has been formatted, so
				// all of one row's placeholders share the same suffix.
				counter++;
			});
			return new BCJournal.QueryAndParameter
			{
				Query = stringBuilder.ToString(),
				Params = parameters
			};
		}

		/// <summary>
		/// Uses the same batch pattern as the journal lines, with an R_ prefix and a counter
		/// suffix, and has no optional column. The VARCHAR lengths are 6 for Number1, 23 for
		/// Number2, 30 for LabelString and 256 for Summary.
		/// </summary>
		private BCJournal.QueryAndParameter QueryBuilder_JournalRem(List<JournalRem> remList)
		{
			StringBuilder stringBuilder = new StringBuilder();
			ServletParameterCollection parameters = new ServletParameterCollection();
			int counter = 0;
			remList.ForEach(delegate(JournalRem rem)
			{
				// The single {0} is repeated in every placeholder. A remark at position 3 binds
				// @R_Id_3 through @R_UpdateTime_3.
				stringBuilder.AppendFormat("INSERT INTO JournalRem (Id,JournalHeaderId,LineNumber,Number1,Number2,LabelId,LabelString,Summary,UpdateTime)  VALUES (@R_Id_{0},@R_JournalHeaderId_{0},@R_LineNumber_{0},@R_Number1_{0},@R_Number2_{0},@R_LabelId_{0},@R_LabelString_{0},@R_Summary_{0},@R_UpdateTime_{0} );", counter);
				parameters.AddRange(new List<ServletParameter>
				{
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@R_Id_{0}", counter), rem.Id),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@R_JournalHeaderId_{0}", counter), rem.JournalHeaderId),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@R_LineNumber_{0}", counter), rem.LineNumber),
					new ServletParameter(JavaSqlTypes.VARCHAR, string.Format("@R_Number1_{0}", counter), Tool.ToDBString(rem.Number1), 6),
					new ServletParameter(JavaSqlTypes.VARCHAR, string.Format("@R_Number2_{0}", counter), Tool.ToDBString(rem.Number2), 23),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@R_LabelId_{0}", counter), Tool.ToDBInt(rem.LabelId)),
					new ServletParameter(JavaSqlTypes.VARCHAR, string.Format("@R_LabelString_{0}", counter), Tool.ToDBString(rem.LabelString), 30),
					new ServletParameter(JavaSqlTypes.VARCHAR, string.Format("@R_Summary_{0}", counter), Tool.ToDBString(rem.Summary), 256),
					new ServletParameter(JavaSqlTypes.TIMESTAMP, string.Format("@R_UpdateTime_{0}", counter), Tool.ToDBDateTime(rem.UpdateTime))
				});
				// Advanced after the row's parameters are built, mirroring the journal line
				// builder.
				counter++;
			});
			return new BCJournal.QueryAndParameter
			{
				Query = stringBuilder.ToString(),
				Params = parameters
			};
		}

		/// <summary>
		/// Merges balance rows that share KmkId, HojoId, BuId and TaxClassId into one row per key
		/// by summing DrMoney, CrMoney, DrTaxMoney and CrTaxMoney. An empty input returns a new
		/// empty list.
		/// </summary>
		private static List<DateZan> CreateInsertDateZans(List<DateZan> beDateZans)
		{
			List<DateZan> list = new List<DateZan>();
			// Returns early on an empty list, before the grouping query runs.
			if (beDateZans.Count <= 0)
			{
				return list;
			}
			(from zan in beDateZans
			group zan by new
			{
				// The anonymous-type key compares all four members by value, so only rows equal on
				// every one of them merge. Fields outside the key, such as Date, JournalClass or
				// HsId, do not split groups.
				zan.KmkId,
				zan.HojoId,
				zan.BuId,
				zan.TaxClassId
			} into g
			select g.ToList<DateZan>()).ToList<List<DateZan>>().ForEach(delegate(List<DateZan> _zanGroup)
			{
				if (_zanGroup != null && _zanGroup.Count > 0)
				{
					// The first row of each group, through Clone, supplies every field that is not
					// summed. Where grouped rows differ on such a field, the first row's value is
					// kept.
					DateZan tempDateZan = (DateZan)_zanGroup[0].Clone();
					// The four totals are zeroed because the loop below adds every member, the
					// first included. Without this reset, the first row's amounts would be counted
					// twice.
					tempDateZan.DrMoney = 0m;
					tempDateZan.CrMoney = 0m;
					tempDateZan.DrTaxMoney = 0m;
					tempDateZan.CrTaxMoney = 0m;
					_zanGroup.ForEach(delegate(DateZan item)
					{
						// Example: two rows with the same key and DrMoney 100 and 250, CrMoney 0
						// and 40 become one row with DrMoney 350 and CrMoney 40.
						tempDateZan.DrMoney += item.DrMoney;
						tempDateZan.CrMoney += item.CrMoney;
						tempDateZan.DrTaxMoney += item.DrTaxMoney;
						tempDateZan.CrTaxMoney += item.CrTaxMoney;
					});
					// Groups go into the result in the order the grouping query produces them.
					list.Add(tempDateZan);
				}
			});
			return list;
		}

		/// <summary>
		/// Changes each DateZan in the list as it goes: Id and UpdateTime are overwritten, so
		/// callers reading the objects afterwards see the values that were inserted. dateZanId is
		/// the first Id to use. Since the int is passed by value, the caller must advance its own
		/// counter by dateZanList.Count.
		/// </summary>
		private BCJournal.QueryAndParameter QueryBuilder_DateZan(List<DateZan> dateZanList, int dateZanId)
		{
			StringBuilder stringBuilder = new StringBuilder();
			ServletParameterCollection parameters = new ServletParameterCollection();
			// Read once before the loop, so every row in this batch gets the same timestamp.
			DateTime updateTime = DateTime.Now;
			int counter = 0;
			dateZanList.ForEach(delegate(DateZan dateZan)
			{
				// Post-increment: the first row gets the starting value. A start of 500 with three
				// rows gives Ids 500, 501 and 502.
				dateZan.Id = dateZanId++;
				dateZan.UpdateTime = updateTime;
				// These placeholders have no prefix, unlike the H_, D_ and R_ names in the other
				// builders.
				stringBuilder.AppendFormat("INSERT INTO DateZan (Id,Date,JournalClass,DateClass,ManageClass,BuId,KmkId,HojoId,TaxClassId,DrMoney,CrMoney,DrTaxMoney,CrTaxMoney,HsId,CombinationMode,UpdateTime)  VALUES (@Id_{0},@Date_{0},@JournalClass_{0},@DateClass_{0},@ManageClass_{0},@BuId_{0},@KmkId_{0},@HojoId_{0},@TaxClassId_{0},@DrMoney_{0},@CrMoney_{0},@DrTaxMoney_{0},@CrTaxMoney_{0},@HsId_{0},@CombinationMode_{0},@UpdateTime_{0});", counter);
				// KmkId is bound directly here, while BuId, HojoId, TaxClassId and HsId pass
				// through Tool.ToDBInt. CombinationMode is cast to int.
				parameters.AddRange(new List<ServletParameter>
				{
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@Id_{0}", counter), dateZan.Id),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@Date_{0}", counter), (int)dateZan.Date),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@JournalClass_{0}", counter), (int)dateZan.JournalClass),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@DateClass_{0}", counter), dateZan.DateClass),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@ManageClass_{0}", counter), (int)dateZan.ManageClass),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@BuId_{0}", counter), Tool.ToDBInt(dateZan.BuId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@KmkId_{0}", counter), dateZan.KmkId),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@HojoId_{0}", counter), Tool.ToDBInt(dateZan.HojoId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@TaxClassId_{0}", counter), Tool.ToDBInt(dateZan.TaxClassId)),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@DrMoney_{0}", counter), dateZan.DrMoney),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@CrMoney_{0}", counter), dateZan.CrMoney),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@DrTaxMoney_{0}", counter), dateZan.DrTaxMoney),
					new ServletParameter(JavaSqlTypes.NUMERIC, string.Format("@CrTaxMoney_{0}", counter), dateZan.CrTaxMoney),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@HsId_{0}", counter), Tool.ToDBInt(dateZan.HsId)),
					new ServletParameter(JavaSqlTypes.INTEGER, string.Format("@CombinationMode_{0}", counter), (int)dateZan.CombinationMode),
					new ServletParameter(JavaSqlTypes.TIMESTAMP, string.Format("@UpdateTime_{0}", counter), Tool.ToDBDateTime(dateZan.UpdateTime))
				});
				// Advances only the placeholder suffix. Ids come from dateZanId, which is
				// incremented separately at the top of the delegate.
				counter++;
			});
			// The query text and the parameter collection both grow in list order, so statement N
			// and its _N parameters describe the same DateZan.
			return new BCJournal.QueryAndParameter
			{
				Query = stringBuilder.ToString(),
				Params = parameters
			};
		}
	}
}
