/*
 * Returns the Kmk Ids whose DrFinancingId names a FinancingItem row with UniqueItemType 1.
 * SelectFundTradeKmk builds the query in a nested SqliteScope, turns each row into an int through
 * CreateFundTradeKmk, and rethrows any failure as PcaDAException. It yields an empty list when
 * nothing matches.
 */
using Mono.Data.Sqlite;
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace AccLib
{
    public partial class DAFinancingItem
    {
        public List<int> SelectFundTradeKmk(SqliteScope parentScope)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    List<int> results = new List<int>();

                    StringBuilder phrase = new StringBuilder();

                    phrase.Append("SELECT Kmk.Id as KMKID ");

                    phrase.Append("FROM Kmk ");

                    phrase.Append("WHERE ");
                    // The value is formatted straight into the SQL text, so the subquery reads
                    // "UniqueItemType = 1" and needs no bound parameters.
                    phrase.Append(string.Format("Kmk.DrFinancingId in (SELECT Id FROM FinancingItem WHERE UniqueItemType = {0}) ", (Int16)1));

                    using (var reader = scope.ExecuteReader(phrase.ToString(), null))
                    {
                        while (reader.Read())
                        {
                            results.Add(this.CreateFundTradeKmk(reader));
                        }
                    }

                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the single KMKID column at position 0, the only column the query selects.
        /// </summary>
        private int CreateFundTradeKmk(SqliteDataReader reader)
        {
            int ordinal = 0;
            return reader.GetInt32(ordinal++);
        }
    }
}
