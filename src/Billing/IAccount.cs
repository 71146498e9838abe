namespace Welririx.Billing
{
    using System.Collections.Generic;
    using System.Data;
    using Welririx.Core;

    /// <summary>
    /// A customer account
    /// </summary>
    public interface IAccount
    {
        /// <summary>
        /// AccountKey, route and cycle of the given accounts, under the given column names.
        /// </summary>
        Result LoadCycleRoutes(List<int> p_lstAccountKeys, string p_sRouteColumn, string p_sCycleColumn, ref DataSet p_ds);
    }
}
