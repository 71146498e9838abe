/*
 * Loads the route and cycle of a set of accounts into a DataSet, under column names the caller
 * picks. One numbered parameter is bound for each account key. The two column names are quoted
 * into the SELECT as aliases. The adapter fills the caller's DataSet, or a new one when none is
 * given.
 */
namespace Welririx.Billing
{
    using System.Collections.Generic;
    using System.Data;
    using Mono.Data.Sqlite;
    using Welririx.Core;
    using Welririx.Core.Business;

    /// <summary>
    /// Account - a customer account
    /// </summary>
    public class Account : BusinessComponent, IAccount
    {
        /// <summary>
        /// Load AccountKey, route and cycle of the given accounts into the data set's first table
        /// </summary>
        public Result LoadCycleRoutes(List<int> p_lstAccountKeys, string p_sRouteColumn, string p_sCycleColumn, ref DataSet p_ds)
        {
            Result l_result = Result.Success;
            SqliteCommand l_command = Connection.CreateCommand();
            List<string> l_lstKeyNames = new List<string>();
            // Each key gets its own parameter, @key0, @key1 and so on, joined into the IN list.
            // For example, keys 7 and 9 give IN (@key0, @key1).
            for (int i = 0; i < p_lstAccountKeys.Count; i++)
            {
                l_lstKeyNames.Add("@key" + i);
                l_command.Parameters.AddWithValue("@key" + i, p_lstAccountKeys[i]);
            }
            // The caller's names are aliases, so the same query can feed grids whose route and
            // cycle columns have other names.
            l_command.CommandText = "SELECT AccountKey, Route AS " + QuoteName(p_sRouteColumn) + ", Cycle AS " + QuoteName(p_sCycleColumn)
                + " FROM Account WHERE AccountKey IN (" + string.Join(", ", l_lstKeyNames) + ")";
            // The DataSet is passed by ref so that a caller passing null gets back the one created
            // here.
            if (p_ds == null)
                p_ds = new DataSet();
            new SqliteDataAdapter(l_command).Fill(p_ds);
            return l_result;
        }

        private static string QuoteName(string p_sName)
        {
            return "\"" + p_sName.Replace("\"", "\"\"") + "\"";
        }
    }
}
