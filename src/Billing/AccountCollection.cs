/*
 * Builds the query for the delinquency to-do list and hands it over as a pager; no rows are read
 * here. The three view flags tie a delinquency to the current user's name. Text filters become
 * NULL when blank. A balance bound of zero means no bound. FreeFormPager runs the command when a
 * grid attaches it or its page is refreshed, so the parameters bound here are reused on every
 * refresh.
 */
namespace Welririx.Billing
{
    using System;
    using Mono.Data.Sqlite;
    using Welririx.Core;
    using Welririx.Core.Business;
    using Welririx.Core.Data.Paging;

    /// <summary>
    /// AccountCollection - the delinquent accounts of the to-do list
    /// </summary>
    public class AccountCollection : BusinessComponent, IAccountCollection
    {
        /// <summary>
        /// The grid's columns. Route and cycle are left empty: the applet fills them page by page.
        /// </summary>
        private const string m_sDelinquentAccountsSql =
            @"SELECT a.AccountKey AS DELINQUENTACCOUNT, a.AccountNumber AS DELINQUENTAccountNumber,
                     a.BillType AS DELINQUENTBILLTYPE, d.AccountDelinquencyKey, d.Milestone,
                     d.DueDate AS DELINQUENTMILESTONEDUEDATE, d.Hold AS HOLDYN, d.Balance AS DELINQUENTBALANCE,
                     '' AS DELINQUENTRoute, '' AS DELINQUENTCycle, a.ServiceAddress AS DELINQUENTAddress
              FROM AccountDelinquency d JOIN Account a ON a.AccountKey = d.AccountKey
              WHERE (@assigned = 0 OR d.AssignedTo = @user)
                AND (@supervisor = 0 OR d.Supervisor = @user)
                AND (@responsible = 0 OR d.Responsible = @user)
                AND (@scheme IS NULL OR d.Scheme = @scheme)
                AND (@milestone IS NULL OR d.Milestone = @milestone)
                AND (@cycle IS NULL OR a.Cycle = @cycle)
                AND (@class IS NULL OR a.Class = @class)
                AND (@balanceFrom = 0 OR d.Balance >= @balanceFrom)
                AND (@balanceTo = 0 OR d.Balance <= @balanceTo)
              ORDER BY a.AccountNumber";

        /// <summary>
        /// Load the delinquent accounts that the view flags and filters select
        /// </summary>
        public Result LoadDelinquentAccounts(bool p_bAssigned, bool p_bSupervisor, bool p_bResponsible, string p_sScheme, string p_sMilestone,
            string p_sCycle, string p_sClass, decimal p_decBalanceFrom, decimal p_decBalanceTo, out FreeFormPager p_FFPAccounts)
        {
            // The result is always Success; a failure to read shows up later, when the pager
            // fills.
            Result l_result = Result.Success;
            SqliteCommand l_command = Connection.CreateCommand();
            l_command.CommandText = m_sDelinquentAccountsSql;
            // The user name must be set on the component, and it must match the names stored in
            // AssignedTo, Supervisor and Responsible.
            l_command.Parameters.AddWithValue("@user", User.UserName);
            l_command.Parameters.AddWithValue("@assigned", p_bAssigned ? 1 : 0);
            l_command.Parameters.AddWithValue("@supervisor", p_bSupervisor ? 1 : 0);
            l_command.Parameters.AddWithValue("@responsible", p_bResponsible ? 1 : 0);
            AddFilter(l_command, "@scheme", p_sScheme);
            AddFilter(l_command, "@milestone", p_sMilestone);
            AddFilter(l_command, "@cycle", p_sCycle);
            AddFilter(l_command, "@class", p_sClass);
            // The balances are bound as doubles. Zero cannot act as a real limit, so from 0 to 500
            // keeps every balance up to 500 with no lower bound.
            l_command.Parameters.AddWithValue("@balanceFrom", (double)p_decBalanceFrom);
            l_command.Parameters.AddWithValue("@balanceTo", (double)p_decBalanceTo);
            p_FFPAccounts = new FreeFormPager(l_command);
            return l_result;
        }

        /// <summary>
        /// A blank filter is passed as NULL, which selects every row.
        /// </summary>
        private static void AddFilter(SqliteCommand p_command, string p_sName, string p_sValue)
        {
            // Whitespace-only input counts as blank. Other values are trimmed, so " R1 " filters
            // on "R1".
            p_command.Parameters.AddWithValue(p_sName, string.IsNullOrWhiteSpace(p_sValue) ? (object)DBNull.Value : p_sValue.Trim());
        }
    }
}
