namespace Welririx.Billing
{
    using Welririx.Core;
    using Welririx.Core.Data.Paging;

    /// <summary>
    /// The delinquent accounts of the to-do list
    /// </summary>
    public interface IAccountCollection
    {
        /// <summary>
        /// A pager over the delinquencies that the view flags and filters select; a blank filter or a
        /// zero balance bound does not filter.
        /// </summary>
        Result LoadDelinquentAccounts(bool p_bAssigned, bool p_bSupervisor, bool p_bResponsible, string p_sScheme, string p_sMilestone,
            string p_sCycle, string p_sClass, decimal p_decBalanceFrom, decimal p_decBalanceTo, out FreeFormPager p_FFPAccounts);
    }
}
