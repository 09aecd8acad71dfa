/*
 * Reads and writes rows of the SQLite table JournalBookSearch, each holding a local id, an order
 * number, a cloud flag stored as 0 or 1, and two text columns. Each public method opens a
 * SqliteScope nested in the caller's scope, runs its SQL and wraps any exception in
 * TormetoDAException with the same message and the original as inner exception. Delete, Insert and
 * Update first run CreateTableIfNeed in that same scope, so they can run against a fresh database;
 * the select methods do not. The select methods take a caller-written condition appended after
 * WHERE 1 = 1, plus an object of parameter values handed to the scope.
 */
namespace AccLib
{
  using System;
  using System.Collections.Generic;

  using System.Text;
  using Mono.Data.Sqlite;
  using TORMETO.CloudLib;

  /// <summary>
  /// テーブル JournalBookSearch 用のデータアクセスクラスです。
  /// </summary>
  public class DAJournalBookSearch
  {
    /// <summary>
    /// ローカルIdで対象を削除します。
    /// </summary>
    /// <param name="parentScope">処理スコープを指定してください。</param>
    public void Delete(SqliteScope parentScope, int targetId, bool existCloud)
    {
      try
      {
        using (var scope = new SqliteScope(parentScope))
        {
          this.CreateTableIfNeed(scope);

          // ExistCloud always filters the delete, and LocalId is added only for a non-zero
          // targetId, so Delete(scope, 0, true) removes every row with ExistCloud = 1.
          string preparationPhrase =
              "DELETE FROM JournalBookSearch " +
              "WHERE ExistCloud = @ExistCloud ";

          if (targetId != default(int))
            preparationPhrase += " AND LocalId = @LocalId";

          using (var cmd = scope.CreateCommand(preparationPhrase))
          {
            // Both parameters are added even when the SQL omits @LocalId, and values are then set
            // by position, so this array must keep LocalId first and ExistCloud second.
            cmd.Parameters.AddRange(new SqliteParameter[] 
                {
                  new SqliteParameter("@LocalId", System.Data.DbType.Int32),
                  new SqliteParameter("@ExistCloud", System.Data.DbType.Int32),
                });

            int parameterIndex = 0;
            cmd.Parameters[parameterIndex++].Value = targetId;
            cmd.Parameters[parameterIndex++].Value = existCloud ? 1 : 0;

            cmd.ExecuteNonQuery();
          }

          // Reached only when the delete succeeded; an exception skips this call and goes to the
          // catch below.
          scope.CommitIfNeed();
        }
      }
      catch(Exception e)
      {
        // An exception that is already a TormetoDAException, such as one from CreateTableIfNeed,
        // gets wrapped a second time here.
        throw new TormetoDAException(e.Message, e);
      }
    }

    /// <summary>
    /// 指定された条件の行数を取得します。
    /// </summary>
    /// <param name="phraseAfterSelect">WHERE 1 = 1 の後ろに続ける条件節。未設定なら条件なしを表します。</param>
    /// <param name="parameters">匿名型の DbParameter 名とその値。</param>
    public int SelectCount(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
    {
      try
      {
        int count;

        using (var scope = new SqliteScope(parentScope))
        {
          // phraseAfterSelect must begin with AND or another clause that can follow WHERE 1 = 1,
          // for example "AND ExistCloud = @ExistCloud"; a null phrase concatenates as nothing, so
          // every row is counted.
          string preparationPhrase =
              "SELECT " +
                  "COUNT (LocalId) " +
              "FROM JournalBookSearch WHERE 1 = 1 " +
              phraseAfterSelect;

          // Convert.ToInt32 turns the object returned by ExecuteScalar into an int.
          count = Convert.ToInt32(scope.ExecuteScalar(preparationPhrase, parameters));
        }

        return count;
      }
      catch(Exception e)
      {
        throw new TormetoDAException(e.Message, e);
      }
    }

    /// <summary>
    /// 指定された条件の ID 一覧を取得します。
    /// </summary>
    public List<JournalBookId> SelectIdList(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
    {
      try
      {
        var list = new List<JournalBookId>();

        using (var scope = new SqliteScope(parentScope))
        {
          // The condition is appended as in SelectCount, so it must also start with AND or a
          // similar clause.
          string preparationPhrase =
            new StringBuilder(@"SELECT LocalId, OrderNumber, ExistCloud FROM JournalBookSearch WHERE 1 = 1 ").ToString()
            + phraseAfterSelect;

          using (var reader = scope.ExecuteReader(preparationPhrase, parameters))
          {
            while (reader.Read())
            {
              // Columns are read by position in SELECT-list order; LocalId goes into
              // MainJournalDataId and the 0/1 ExistCloud integer is read as a bool.
              int idx = 0;
              var entity = new JournalBookId()
              {
                MainJournalDataId = reader.GetInt32(idx++),
                OrderNumber = reader.GetInt32(idx++),
                ExistCloud = reader.GetBoolean(idx++),
              };
              list.Add(entity);
            }
          }
        }

        return list;
      }
      catch (Exception e)
      {
        throw new TormetoDAException(e.Message, e);
      }
    }
    /// <summary>
    /// Creates the table with five columns and no key or unique constraint, so LocalId values can
    /// repeat. It returns true whenever it does not throw, and the callers in this class ignore the
    /// result.
    /// </summary>
    public bool CreateTableIfNeed(SqliteScope parentScope)
    {
      try
      {
        using (var scope = new SqliteScope(parentScope))
        {
          string preparationPhrase =
              "CREATE TABLE IF NOT EXISTS [JournalBookSearch] ( " +
              "[LocalId]  INTEGER NOT NULL, " +
              "[OrderNumber]  INTEGER NOT NULL, " +
              "[ExistCloud]  INTEGER NOT NULL, " +
              "[Text1]  TEXT(1024), " +
              "[Text2]  TEXT(1024)" +
              ");";

          // The CREATE statement takes no parameters, so null is passed.
          scope.ExecuteNonQuery(preparationPhrase, null);
          scope.CommitIfNeed();

          return true;
        }
      }
      catch(Exception e)
      {
        throw new TormetoDAException(e.Message, e);
      }
    }

    public List<JournalBookSearch> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
    {
      try
      {
        using (var scope = new SqliteScope(parentScope))
        {
          // Stays empty when no row matches, so callers get an empty list rather than null.
          var list = new List<JournalBookSearch>();

          string preparationPhrase =
            "SELECT " +
                "LocalId, OrderNumber, ExistCloud, Text1, Text2 " +
            "FROM JournalBookSearch WHERE 1 = 1 " +
            phraseAfterSelect;

          // Each row is mapped by CreateEntity, which depends on the column order of this SELECT.
          using (var reader = scope.ExecuteReader(preparationPhrase, parameters))
          {
            while (reader.Read())
            {
              var entity = CreateEntity(reader);
              list.Add(entity);
            }
          }

          return list;
        }
      }
      catch(Exception e)
      {
        throw new TormetoDAException(e.Message, e);
      }
    }

    /// <summary>
    /// Reads indexes 0 to 4 in the order of the SELECT in Select; the two text columns go through
    /// GetTrimmedString.
    /// </summary>
    private static JournalBookSearch CreateEntity(SqliteDataReader reader)
    {
      var entity = new JournalBookSearch();

      int index = 0;
      entity.LocalId = reader.GetInt32(index++);
      entity.OrderNumber = reader.GetInt32(index++);
      entity.ExistCloud = reader.GetBoolean(index++);
      entity.Text1 = reader.GetTrimmedString(index++);
      entity.Text2 = reader.GetTrimmedString(index++);
      return entity;
    }

    /// <summary>
    /// Inserts each entity with one reused command and returns the sum of affected rows, for
    /// example 3 for three entities; an empty sequence still creates the table, reaches the commit
    /// and returns 0.
    /// </summary>
    public int Insert(SqliteScope parentScope, IEnumerable<JournalBookSearch> entities)
    {
      try
      {
        int count = 0;

        using (var scope = new SqliteScope(parentScope))
        {
          this.CreateTableIfNeed(scope);

          string preparationPhrase =
              "INSERT INTO [JournalBookSearch] (LocalId, OrderNumber, ExistCloud, Text1, Text2) VALUES " +
              "(@LocalId, @OrderNumber, @ExistCloud, @Text1, @Text2)";

          using (var cmd = scope.CreateCommand(preparationPhrase))
          {
            cmd.Parameters.AddRange(new SqliteParameter[] 
                {
                  new SqliteParameter("@LocalId", System.Data.DbType.Int32),
                  new SqliteParameter("@OrderNumber", System.Data.DbType.Int32),
                  new SqliteParameter("@ExistCloud", System.Data.DbType.Int32),
                  new SqliteParameter("@Text1", System.Data.DbType.String),
                  new SqliteParameter("@Text2", System.Data.DbType.String),
                });

            foreach (var entity in entities)
            {
              // Only parameter values change between executions; the SQL and the parameter list
              // stay the same for every entity.
              SetParameters(entity, cmd);

              count += cmd.ExecuteNonQuery();
            }
          }

          scope.CommitIfNeed();
        }

        return count;
      }
      catch(Exception e)
      {
        throw new TormetoDAException(e.Message, e);
      }
    }
    /// <summary>
    /// エンティティデータを更新 (Update) します。
    /// </summary>
    /// <param name="entity">保存するエンティティデータを指定してください。</param>
    public int Update(SqliteScope parentScope, JournalBookSearch entity)
    {
      try
      {
        int count = 0;

        using (var scope = new SqliteScope(parentScope))
        {
          this.CreateTableIfNeed(scope);

          // Sets every column of each row whose LocalId equals entity.LocalId; LocalId is assigned
          // its own value, so it cannot be changed here. The returned count is the number of
          // matching rows: 0 if none, and possibly more than 1 because the table does not enforce
          // unique ids.
          string preparationPhrase =
              "UPDATE [JournalBookSearch] SET " +
              "LocalId = @LocalId, " +
              "OrderNumber = @OrderNumber, " +
              "ExistCloud = @ExistCloud, " +
              "Text1 = @Text1, " +
              "Text2 = @Text2 " +
              "WHERE LocalId = @LocalId";

          using (var cmd = scope.CreateCommand(preparationPhrase))
          {
            cmd.Parameters.AddRange(new SqliteParameter[] 
                {
                  new SqliteParameter("@LocalId", System.Data.DbType.Int32),
                  new SqliteParameter("@OrderNumber", System.Data.DbType.Int32),
                  new SqliteParameter("@ExistCloud", System.Data.DbType.Int32),
                  new SqliteParameter("@Text1", System.Data.DbType.String),
                  new SqliteParameter("@Text2", System.Data.DbType.String),
                });

            SetParameters(entity, cmd);

            // Nothing is inserted when no row matches, and the count is returned so callers can
            // detect that case.
            count += cmd.ExecuteNonQuery();
          }

          scope.CommitIfNeed();
        }

        return count;
      }
      catch(Exception e)
      {
        throw new TormetoDAException(e.Message, e);
      }
    }

    /// <summary>
    /// 各テーブル行クラスの Insert, Update メソッド向けのパラメーター設定を行います。
    /// </summary>
    private static void SetParameters(JournalBookSearch entity, SqliteCommand cmd)
    {
      // Values are assigned by position, so the arrays built in Insert and Update must list
      // LocalId, OrderNumber, ExistCloud, Text1 and Text2 in this order. ExistCloud is bound as 1
      // for true and 0 for false, matching how Delete and the readers treat the column.
      int index = 0;
      cmd.Parameters[index++].Value = entity.LocalId;
      cmd.Parameters[index++].Value = entity.OrderNumber;
      cmd.Parameters[index++].Value = entity.ExistCloud ? 1 : 0;
      cmd.Parameters[index++].Value = entity.Text1.ToSqliteString();
      cmd.Parameters[index++].Value = entity.Text2.ToSqliteString();
    }
  }
}
