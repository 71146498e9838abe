/*
 * Backs a delinquency to-do list. It sets up the columns of a multi-select accounts grid and loads
 * delinquent accounts, filtered by the current user's saved delinquency preferences, into a
 * FreeFormPager. When both server licenses are present it fills in route and cycle values for each
 * page. The host calls InitializeToDoListGrid or UpdateToDoListGrid; both go through
 * LoadTheDelinquentAccounts and hook AfterDataSourcePage, so every later page is enriched the same
 * way. The action-menu handlers find the grid's GridState by id and read the hidden
 * AccountDelinquencyKey of the selected rows. They then either change each delinquency in turn or
 * open a child applet for a single row. The grid id saved in state at initialization is what
 * OnPopupClose uses to refresh the grid after a child applet closes, and CleanUpStateSettings
 * clears it.
 */
namespace Welririx.Billing
{
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using Welririx.UI.Web;
    using System.Web.UI.WebControls;
    using Welririx.UI.Web.Controls;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.Core.Business;
    using Welririx.Core.Jobs;
    using Welririx.Core.Data.Paging;
    using Welririx.UI.Web.Events;
    using System.Collections.Generic;
    using Welririx.Core.Logging;

    /// <summary>
    /// ManageDelinquencyApplet - To Do List
    /// </summary>
    public class DelinquencyToDoListApplet : VisualApplet, IToDoList
    {
        /// <summary>
        /// Account Moniker
        /// </summary>
        private const string m_AccountMoniker = "Welririx.Billing.Account";
        /// <summary>
        /// Moniker strings that name business components and applets; the account collection
        /// moniker creates the component that loads the delinquent accounts, and the account
        /// delinquency moniker creates the component each row action works through.
        /// </summary>
        private const string m_ACCOUNTSMoniker = "Welririx.Billing.AccountCollection";
        private const string m_LINEITEMMoniker = "Welririx.Billing.LineItem";
        private const string m_COLLECTIONMoniker = "Welririx.Billing.Collections";
        private const string m_ACCOUNTDelinquencyMoniker = "Welririx.Billing.AccountDelinquency";
        private const string m_COLLECTIONSACCOUNTBILLSMoniker="Welririx.Billing.CollectionsAccountBillsApplet";
        private const string m_COLLECTIONSACCOUNTLINEITEMSASSIGNTOMoniker = "Welririx.Billing.CollectionsAccountLineItemsAssignToApplet";
        /// <summary>
        /// State key under which InitializeToDoListGrid stores the host grid's incoming id;
        /// OnPopupClose reads it back to find the grid, and CleanUpStateSettings removes it.
        /// </summary>
        private const string m_SVGridId="GridId";
        /// <summary>
        /// True only when the current user has purchased both named server licenses. It decides
        /// whether the Route and Cycle columns are added and whether PopulateDelinquencyGrid looks
        /// up route and cycle values. It is evaluated again on each read, so the layout and the
        /// lookup follow the licenses as they stand at each call.
        /// </summary>
        protected bool CanShowRoutesAndCycles
        {
            get
            {
                return CurrentUser.HasPurchasedServerLicense("Utility Billing")
                    && CurrentUser.HasPurchasedServerLicense("Water Meter Management");
            }
        }
        protected override void CleanUpStateSettings()
        {
            // The base cleanup runs first, then the saved grid id is dropped, so a later
            // OnPopupClose finds no id and returns success without refreshing anything.
            base.CleanUpStateSettings();
            this.ClearStateValue(m_SVGridId);
        }
        /// <summary>
        /// Result codes this applet puts on the Result objects it builds: a control not found by
        /// GetGridState, a failed operation, a failed load, and a missing component.
        /// </summary>
        public struct ResultCodesApplet
        {
            public const long NOTFOUNDControl = 1L;
            public const long FAILEDOperation = 2L;
            public const long FAILEDLoad = 3L;
            /// <summary>
            /// A static field rather than a constant; this class only reads it, when it reports a
            /// component that could not be created.
            /// </summary>
            public static long NULLComponent;
        }

        #region IToDoList Members

        /// <summary>
        /// Accepts any key and returns success without doing anything; the grid is set up through
        /// InitializeToDoListGrid instead.
        /// </summary>
        public Result InitView(object key)
        {
            return Result.Success;
        }

        #endregion

        /// <summary>
        /// Initialize the Accounts Grid - AccountNumber, BillType
        /// </summary>
        private Result InitDelinquencyAccountsGrid(Grid gAccounts)
        {
            // Columns are added in display order; the two key columns are hidden but stay in the
            // grid so row data and the action handlers can read them.
            Result l_result = Result.Success;
            // Hidden account key. It is the grid's KeyColumn, the value the account number zooms
            // on, and the key PopulateDelinquencyGrid collects to look up routes and cycles.
            GridColumn l_gcColumn = new GridColumn("DELINQUENTACCOUNT", "Account Key");
            l_gcColumn.DataType = DataType.Integer;
            l_gcColumn.Format = EditBox.TextFormats.Integer;
            l_gcColumn.HideAlways = true;
            l_gcColumn.ToolTip = "Account Key";
            gAccounts.Columns.Add(l_gcColumn);
            
            l_gcColumn = new GridColumn("DELINQUENTAccountNumber", "Account #");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Width = new Unit(175, UnitType.Pixel);
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.ToolTip = "Customer Account";
            // Clicking the account number opens the account viewer applet for the key held in
            // DELINQUENTACCOUNT, under the access id given here.
            l_gcColumn.ZoomAccessID = 36321;
            l_gcColumn.ZoomColumn = "DELINQUENTACCOUNT";
            l_gcColumn.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
            // Each sortable column passes its own column name as SortProviderAs.
            l_gcColumn.SortProviderAs = "DELINQUENTAccountNumber";
            gAccounts.Columns.Add(l_gcColumn);
            
            l_gcColumn = new GridColumn("DELINQUENTBILLTYPE", "Bill Type");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Width = new Unit(75, UnitType.Pixel);
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.ToolTip = "Bill Type";
            l_gcColumn.SortProviderAs = "DELINQUENTBILLTYPE";
            gAccounts.Columns.Add(l_gcColumn);

            // Hidden delinquency record key; every action handler reads this cell, not the grid's
            // KeyColumn, to pick the delinquency it acts on.
            l_gcColumn = new GridColumn("AccountDelinquencyKey", "Account Delinquency Key");
            l_gcColumn.DataType = DataType.Integer;
            l_gcColumn.Format = EditBox.TextFormats.Integer;
            l_gcColumn.HideAlways = true;
            l_gcColumn.ToolTip = "Account Delinquency Key";
            gAccounts.Columns.Add(l_gcColumn);

            l_gcColumn = new GridColumn("Milestone", "Milestone");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Width = new Unit(60, UnitType.Pixel);
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.ToolTip = "Milestone Code";
            l_gcColumn.SortProviderAs = "Milestone";
            gAccounts.Columns.Add(l_gcColumn);

            l_gcColumn = new GridColumn("DELINQUENTMILESTONEDUEDATE", "Service Request Due");
            l_gcColumn.DataType = DataType.Date;
            l_gcColumn.Width = new Unit(125, UnitType.Pixel);
            l_gcColumn.Format = EditBox.TextFormats.Date;
            l_gcColumn.ToolTip = "Service Request Due date";
            l_gcColumn.SortProviderAs = "DELINQUENTMILESTONEDUEDATE";
            gAccounts.Columns.Add(l_gcColumn);

            l_gcColumn = new GridColumn("HOLDYN", "Hold");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Width = new Unit(40, UnitType.Pixel);
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.ToolTip = "Delinqueny Hold";
            l_gcColumn.SortProviderAs = "HOLDYN";
            gAccounts.Columns.Add(l_gcColumn);

            l_gcColumn = new GridColumn("DELINQUENTBALANCE", "Delinquency Balance");
            l_gcColumn.DataType = DataType.Currency;
            l_gcColumn.Format = EditBox.TextFormats.Currency;
            l_gcColumn.Width = new Unit(125, UnitType.Pixel);
            l_gcColumn.DecimalPlaces = 2;
            l_gcColumn.ToolTip = "Delinquent Balance";
            l_gcColumn.SortProviderAs = "DELINQUENTBALANCE";
            gAccounts.Columns.Add(l_gcColumn);

            // Route and Cycle exist only for users with both licenses and cannot be sorted; their
            // values are written into each page by PopulateDelinquencyGrid from the
            // LoadCycleRoutes lookup.
            if (CanShowRoutesAndCycles)
            {
            l_gcColumn = new GridColumn("DELINQUENTRoute", "Route");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.Width = new Unit(70, UnitType.Pixel);
            l_gcColumn.HideAlways = false;
            l_gcColumn.ToolTip = "Route";
            l_gcColumn.SortMethod = GridColumnSortMethod.None;
            gAccounts.Columns.Add(l_gcColumn);

            l_gcColumn = new GridColumn("DELINQUENTCycle", "Cycle");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.Width = new Unit(70, UnitType.Pixel);
           l_gcColumn.HideAlways = false;
            l_gcColumn.ToolTip = "Cycle";
            l_gcColumn.SortMethod = GridColumnSortMethod.None;
            gAccounts.Columns.Add(l_gcColumn);
            }

            l_gcColumn = new GridColumn("DELINQUENTAddress", "Service Address");
            l_gcColumn.DataType = DataType.String;
            l_gcColumn.Width = new Unit(200, UnitType.Pixel);
            l_gcColumn.Format = EditBox.TextFormats.String;
            l_gcColumn.HideAlways = false;
            l_gcColumn.ToolTip = "Service Address";
            l_gcColumn.SortProviderAs = "DELINQUENTAddress";
            gAccounts.Columns.Add(l_gcColumn);

            // The initial order is ascending by account number.
            gAccounts.SortColumn = "DELINQUENTAccountNumber";
            gAccounts.SortAscending = true;
            // LoadTheDelinquentAccounts replaces this pager through its out parameter. If loading
            // throws before that assignment, for example in decimal.Parse, this instance stays in
            // place, so the finally block still has a pager to call.
            FreeFormPager l_FFPAccounts = new FreeFormPager();
            // A failed creation or a component that is not an IAccountCollection gives null, and
            // the else branch reports this as an error instead of throwing.
            IAccountCollection l_Accounts = NewComponent(m_ACCOUNTSMoniker, CurrentUser) as IAccountCollection;
            if(l_Accounts!=null)
            {
                try
                {
                    // Loads the accounts that match the user's preferences; a balance preference
                    // that is not a number throws, and the catch below turns this into a
                    // FAILEDOperation error.
                    l_result += LoadTheDelinquentAccounts(l_Accounts ,out l_FFPAccounts);
                    // The handler is attached before binding, so every page the grid later moves
                    // to also gets its route and cycle values filled in.
                    l_FFPAccounts.AfterPage += new EventHandler<PagerEventArgs>(AfterDataSourcePage);
                    // Auto paging is switched off while the handler is attached and the data is
                    // bound, and the finally block switches it back on whether binding succeeded
                    // or threw.
                    l_FFPAccounts.DisableAutoPage();
                    gAccounts.AddData(l_FFPAccounts);
                }
                catch (Exception e)
                {
                    // Exceptions become an error Result, so the caller always gets a Result back
                    // rather than an exception from loading or binding.
                    l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, e);
                }
                finally
                {
                    l_FFPAccounts.EnableAutoPage();
                }
            }
            else
            {
                l_result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Accounts component is NULL in GetCollectionsAccounts.");
            }

            return l_result;
        }

        /// <summary>
        /// AfterPage
        /// </summary>
        void AfterDataSourcePage(object sender, PagerEventArgs e)
        {
            // Runs after the pager loads a page. Passing null as the grid means only the rows of
            // that page are updated and nothing is bound again.
            Result l_result = Result.Success;
            l_result += PopulateDelinquencyGrid(e.Pager as FreeFormPager, null);
            // An event handler cannot return a Result, so a failure is raised as a ResultException
            // for whoever started the paging.
            if (l_result.HasFailed)
            {
                throw new ResultException(l_result);
            }
        }
        /// <summary>
        /// Populate the Accounts grid
        /// </summary>
        private Result PopulateDelinquencyGrid(FreeFormPager FFPAccounts,object grid)
        {
            Result l_result = Result.Success;
                List<int> l_lstAccountKeys = new List<int>();
                // This is a direct cast, so a component that is not an IAccount throws
                // InvalidCastException here instead of giving null.
                IAccount l_oAccount = (IAccount)ServerApplication.NewComponent(m_AccountMoniker, CurrentUser);
                {
                    // Collects the account key of every row on the current page; for example,
                    // three rows with keys 10, 11 and 12 give the list 10, 11, 12.
                    for (int i = 0; i < FFPAccounts.Rows.Count; i++)
                    {
                    l_lstAccountKeys.Add(Converter.CastToInt(FFPAccounts.Rows[i]["DELINQUENTACCOUNT"]));
                    }
                   // Route and cycle are looked up only when the key count is above
                   // NullDefault.IntDefault and the user holds both licenses; otherwise the rows
                   // stay as loaded.
                   if (l_lstAccountKeys.Count > NullDefault.IntDefault && CanShowRoutesAndCycles)
                    {
                        DataSet ds = null;
                        // A single batch call fetches route and cycle for all keys on the page.
                        // The two strings name columns of the returned table, and the loop below
                        // reads the values back under those names.
                        l_result += l_oAccount.LoadCycleRoutes(l_lstAccountKeys, "DELINQUENTROUTE", "DELINQUENTCycle", ref ds);
                        if (l_result.IsSuccess)
                        {
                            // A null DataSet, or one with no tables, skips the copy; AcceptChanges
                            // still runs because the lookup itself succeeded.
                            if (ds != null && ds.Tables.Count > NullDefault.IntDefault)
                            {
                                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                                {
                                    DataRow row = ds.Tables[0].Rows[i];
                                    int l_iAcctKey = Converter.CastToInt(row["AccountKey"]);
                                    // Finds the page rows for this account with a DataTable filter
                                    // expression; key 42, for example, gives DELINQUENTACCOUNT =
                                    // '42'. Every matching row receives the same route and cycle.
                                    DataRow[] rows = FFPAccounts.DataTable.Select("DELINQUENTACCOUNT = '" + l_iAcctKey + "'");
                                    foreach (DataRow dr in rows)
                                    {
                                        // DataRow lookups by name fall back to a case-insensitive
                                        // match, so DELINQUENTRoute here finds the page's route
                                        // column, and DELINQUENTROUTE finds the returned table's
                                        // route column.
                                        dr["DELINQUENTCycle"] = Converter.CastToString(row["DELINQUENTCycle"]);
                                        dr["DELINQUENTRoute"] = Converter.CastToString(row["DELINQUENTROUTE"]);
                                    }
                                }

                            }
                            // Runs whenever the lookup succeeded, including when the returned
                            // DataSet had no tables or no matching rows.
                            FFPAccounts.AcceptChanges();
                        }
                    }
                }
                // A Grid simply gets the pager bound. Any other object is cast to GridState, bound
                // with both flags false, marked clean and refreshed, and an object of neither type
                // throws on that cast. Null means the caller only wanted the rows updated.
                if (grid != null)
                    {
                        if (grid is Grid)
                        {
                    l_result += ((Grid)grid).AddData(FFPAccounts);
                        }
                        else
                        {
                        l_result += ((GridState)grid).AddData(FFPAccounts, false, false);
                        FFPAccounts.SetClean();
                        ((GridState)grid).Refresh(true);
                    }
                }
            return l_result;
        }
        #region IToDoList Members

        /// <summary>
        /// Initialize the ToDoList Grid
        /// </summary>
        public Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters)
        {
            // Saves the host grid's id as it arrives, before the grid is renamed, so OnPopupClose
            // can later find the grid by that saved id.
            SaveStateValue(m_SVGridId, p_grid.ID);
            p_grid.ID = "grdDelinquentAccounts";
            // Clears any existing columns so InitDelinquencyAccountsGrid builds the whole layout.
            // Multi-select lets decrement, increment and the two hold actions work on several rows
            // at once.
            p_grid.Columns.Clear();
            p_grid.MultiSelect = true;
            p_grid.CanSort = true;
            // Rows are keyed by account key, while the action handlers read the hidden
            // AccountDelinquencyKey cell.
            p_grid.KeyColumn = "DELINQUENTACCOUNT";
            return InitDelinquencyAccountsGrid(p_grid);
        }
        /// <summary>
        /// Validate the changes - Data validation is in other appplets
        /// </summary>
        public Result OnValidate()
        {
            // Always succeeds, because nothing in this grid is edited in place.
            return Result.Success;
        }
        /// <summary>
        /// Populate the Action Menu Commands
        /// </summary>
        public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
        {
            // Each command pairs a menu label with the name of a public handler in this class that
            // takes the grid id. Seven of them act on the selected rows, and Refresh reloads the
            // whole list.
            p_commands.Add(new MenuCommand("Decrement Delinquency", "OnClickDecrement"));
            p_commands.Add(new MenuCommand("Increment Delinquency", "OnClickIncrement"));
            p_commands.Add(new MenuCommand("Hold at Current Level", "OnClickHold"));
            p_commands.Add(new MenuCommand("Release from Hold", "OnClickReleaseHold"));
            p_commands.Add(new MenuCommand("Grant Extension", "OnClickExtension"));
            p_commands.Add(new MenuCommand("Resolve", "OnClickResolve"));
            p_commands.Add(new MenuCommand("Transfer", "OnClickTransfer"));
            p_commands.Add(new MenuCommand("Refresh", "OnClickRefreshAccounts"));
            return Result.Success;
        } 

        /// <summary>
        /// Update ToDo List grid
        /// </summary>
        public Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters)
        {
            Result l_result = Result.Success;
            FreeFormPager l_FFPAccounts = new FreeFormPager();
            // If the component cannot be created, the method returns success without touching the
            // grid state.
            IAccountCollection l_Accounts = NewComponent(m_ACCOUNTSMoniker, CurrentUser) as IAccountCollection;
            if (l_Accounts != null)
            {
                try
                {
                    l_result += LoadTheDelinquentAccounts(l_Accounts, out l_FFPAccounts);
                    l_FFPAccounts.AfterPage += new EventHandler<PagerEventArgs>(AfterDataSourcePage);
                    l_FFPAccounts.DisableAutoPage();
                    // Binds the newly loaded pager to the given grid state;
                    // PopulateDelinquencyGrid also fills routes and cycles and marks the state
                    // clean before refreshing it.
                    l_result += PopulateDelinquencyGrid(l_FFPAccounts, p_gsState);
                }
                catch (Exception e)
                {
                    l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, e);
                }
                finally
                {
                    l_FFPAccounts.EnableAutoPage();
                }
            }
            return l_result;
        }
        #endregion

        /// <summary>
        /// Click the Transfer button
        /// </summary>
        public Result OnClickTransfer(string sGridId)
        {
            // Transfer works on exactly one row. A single selection opens the transfer applet with
            // that row's delinquency key, and OnPopupClose refreshes the grid when the applet
            // closes. No selection, or more than one, only shows a message.
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                // GetGridState reports a missing control as a failure but a found control that is
                // not a GridState as success with a null state, which is why both checks are
                // needed.
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    if (l_gsGridState.SelectedRows.Count == 1)
                    {
                        // The delinquency key of the only selected row is the child applet's sole
                        // argument.
                        int l_iAcctDelKey = Converter.CastToInt(l_gsGridState.SelectedRows[0].Cells["AccountDelinquencyKey"].Value);
                        EventDelegate l_EDChildAppletClosing = new EventDelegate(OnPopupClose);
                        l_result += base.CallChildApplet("Welririx.Billing.DelinquencyTransferApplet", l_EDChildAppletClosing, new object[] { l_iAcctDelKey });
                    }
                    else if (l_gsGridState.SelectedRows.Count > 1)
                    {
                        l_result += DisplayMessage("MultipleAccountsSelected");
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickResolve.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickResolveTo.");
            return l_result;
        }

        /// <summary>
        /// Refresh the Account list
        /// </summary>
        public Result OnClickRefreshAccounts(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess)
                {
                    // Loads a fresh pager with the current preferences; unlike UpdateToDoListGrid,
                    // this path does not switch auto paging off and on.
                    FreeFormPager l_FFPAccounts = null;
                    IAccountCollection l_Accounts = NewComponent(m_ACCOUNTSMoniker, CurrentUser) as IAccountCollection;
                    try
                    {
                        l_result += LoadTheDelinquentAccounts(l_Accounts, out l_FFPAccounts);
                    }
                    catch (Exception e)
                    {
                        l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, e);
                    }
                    // Only a successful load replaces the grid's data, and the selections are
                    // cleared because the rows they pointed at have been replaced.
                    if (l_result.IsSuccess)
                    {
                        l_FFPAccounts.AfterPage += new EventHandler<PagerEventArgs>(AfterDataSourcePage);
                        // Assigned, not added, so the result of binding becomes the result the
                        // method returns.
                        l_result = l_gsGridState.AddData(l_FFPAccounts, false, false);
                        l_gsGridState.ClearSelections();
                        l_gsGridState.Refresh(true);
                    }
                }
            }
            else
                l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickRefreshAccounts().");

            return l_result;
        }

        /// <summary>
        /// Click the Decrement Button
        /// </summary>
        public Result OnClickDecrement(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    // With no rows selected, a message is shown and no delinquency is changed.
                    if (l_gsGridState.SelectedRows.Count > 0)
                    {
                        // One component is reused for every selected row: its key is set, its
                        // record loaded, and then it is decremented.
                        IAccountDelinquency l_oAcctDelinquency = NewComponent(m_ACCOUNTDelinquencyMoniker, CurrentUser) as IAccountDelinquency;
                        if (l_oAcctDelinquency != null)
                        {
                            for (int i = 0; i < l_gsGridState.SelectedRows.Count; i++)
                            {
                                l_oAcctDelinquency.AccountDelinquencyKey = Converter.CastToInt(l_gsGridState.SelectedRows[i].Cells["AccountDelinquencyKey"].Value);
                                l_result = l_oAcctDelinquency.LoadByKey();
                                if (l_result.IsSuccess)
                                {
                                    l_result = l_oAcctDelinquency.Decrement();
                                }
                                // Stops at the first row that fails to load or decrement; rows
                                // handled before it keep their change, since nothing here reverses
                                // them.
                                if (!l_result.IsSuccess)
                                    break;
                            }
                            // The grid is reloaded only when every selected row succeeded.
                            // Otherwise a FAILEDOperation error is added to the failing result and
                            // the grid keeps its current data.
                            if (l_result.IsSuccess)
                            {
                                l_result += RefreshGrid(l_gsGridState);
                            }
                            else
                            {
                                l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                    "FAILED to Decrement the selected accounts in  OnClickDecrement().");
                            }
                        }
                        else
                        {
                            l_result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                "FAILED to create instance of AccountDelinquency in OnClickDecrement().");
                        }
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickDecrement.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickDecrement.");
            return l_result;
        }

        /// <summary>
        /// Click the Increment Button
        /// </summary>
        public Result OnClickIncrement(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    if (l_gsGridState.SelectedRows.Count > 0)
                    {
                        // Same flow as OnClickDecrement, but Increment is called for each selected
                        // delinquency. If two rows are selected and the first fails, the second is
                        // never loaded.
                        IAccountDelinquency l_oAcctDelinquency = NewComponent(m_ACCOUNTDelinquencyMoniker, CurrentUser) as IAccountDelinquency;
                        if (l_oAcctDelinquency != null)
                        {
                            for (int i = 0; i < l_gsGridState.SelectedRows.Count; i++)
                            {
                                l_oAcctDelinquency.AccountDelinquencyKey = Converter.CastToInt(l_gsGridState.SelectedRows[i].Cells["AccountDelinquencyKey"].Value);
                                l_result = l_oAcctDelinquency.LoadByKey();
                                if (l_result.IsSuccess)
                                {
                                    l_result = l_oAcctDelinquency.Increment();
                                }
                                if (!l_result.IsSuccess)
                                    break;
                            }
                            if (l_result.IsSuccess)
                            {
                                l_result += RefreshGrid(l_gsGridState);
                            }
                            else
                            {
                                l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                    "FAILED to Increment the selected accounts in  OnClickIncrement().");
                            }
                        }
                        else
                        {
                            l_result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                "FAILED to create instance of AccountDelinquency in OnClickIncrement().");
                        }
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickIncrement.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickDecrement.");
            return l_result;
        }

        /// <summary>
        /// Click the Hold Button
        /// </summary>
        public Result OnClickHold(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    if (l_gsGridState.SelectedRows.Count > 0)
                    {
                        IAccountDelinquency l_oAcctDelinquency = NewComponent(m_ACCOUNTDelinquencyMoniker, CurrentUser) as IAccountDelinquency;
                        if (l_oAcctDelinquency != null)
                        {
                            for (int i = 0; i < l_gsGridState.SelectedRows.Count; i++)
                            {
                                l_oAcctDelinquency.AccountDelinquencyKey = Converter.CastToInt(l_gsGridState.SelectedRows[i].Cells["AccountDelinquencyKey"].Value);
                                l_result = l_oAcctDelinquency.LoadByKey();
                                if (l_result.IsSuccess)
                                {
                                    // EnableHold is skipped for rows that are already on hold, so
                                    // a mixed selection ends with every row held without enabling
                                    // a hold twice.
                                    if (!l_oAcctDelinquency.IsInHold)
                                        l_result += l_oAcctDelinquency.EnableHold();
                                }
                                if (!l_result.IsSuccess)
                                    break;
                            }
                            if (l_result.IsSuccess)
                            {
                                l_result += RefreshGrid(l_gsGridState);
                            }
                            else
                            {
                                l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                    "FAILED to Hold the selected accounts in  OnClickHold().");
                            }
                        }
                        else
                        {
                            l_result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                "FAILED to create instance of AccountDelinquency in OnClickHold().");
                        }
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickHold.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickHold.");
            return l_result;
        }

        /// <summary>
        /// Click the Release From Hold Button
        /// </summary>
        public Result OnClickReleaseHold(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    if (l_gsGridState.SelectedRows.Count > 0)
                    {
                        IAccountDelinquency l_oAcctDelinquency = NewComponent(m_ACCOUNTDelinquencyMoniker, CurrentUser) as IAccountDelinquency;
                        if (l_oAcctDelinquency != null)
                        {
                            for (int i = 0; i < l_gsGridState.SelectedRows.Count; i++)
                            {
                                l_oAcctDelinquency.AccountDelinquencyKey = Converter.CastToInt(l_gsGridState.SelectedRows[i].Cells["AccountDelinquencyKey"].Value);
                                l_result = l_oAcctDelinquency.LoadByKey();
                                if (l_result.IsSuccess)
                                {
                                    // DisableHold runs only for rows that are on hold; rows not on
                                    // hold are left as they are and count as success.
                                    if (l_oAcctDelinquency.IsInHold)
                                        l_result += l_oAcctDelinquency.DisableHold();
                                }
                                if (!l_result.IsSuccess)
                                    break;
                            }
                            if (l_result.IsSuccess)
                            {
                                l_result += RefreshGrid(l_gsGridState);
                            }
                            else
                            {
                                l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                    "FAILED to Release Hold of the selected accounts in  OnClickReleaseHold().");
                            }
                        }
                        else
                        {
                            l_result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                "FAILED to create instance of AccountDelinquency in OnClickReleaseHold().");
                        }
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickReleaseHold.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickReleaseHold.");
            return l_result;
        }

        /// <summary>
        /// Click the Resolve Button
        /// </summary>
        public Result OnClickResolve(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    // Like Transfer, Resolve takes exactly one row and passes its delinquency key
                    // to the resolve applet; OnPopupClose refreshes the grid when that applet
                    // closes.
                    if (l_gsGridState.SelectedRows.Count == 1)
                    {
                        int l_iAcctDelKey = Converter.CastToInt(l_gsGridState.SelectedRows[0].Cells["AccountDelinquencyKey"].Value);
                        EventDelegate l_EDChildAppletClosing = new EventDelegate(OnPopupClose);
                        l_result += base.CallChildApplet("Welririx.Billing.ResolveDelinquencyApplet", l_EDChildAppletClosing, new object[] { l_iAcctDelKey });
                    }
                    else if (l_gsGridState.SelectedRows.Count > 1)
                    {
                        l_result += DisplayMessage("MultipleAccountsSelected");
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickResolve.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickResolve.");
            return l_result;
        }
        /// <summary>
        /// Grant Extension Button
        /// </summary>
        public Result OnClickExtension(string sGridId)
        {
            Result l_result = Result.Success;
            if (sGridId != null && sGridId.Length > 0)
            {
                GridState l_gsGridState;
                l_result = GetGridState(sGridId, out l_gsGridState);
                if (l_result.IsSuccess && l_gsGridState != null)
                {
                    // Granting an extension also needs exactly one selected row; its delinquency
                    // key goes to the extension applet, and the grid refreshes when that applet
                    // closes.
                    if (l_gsGridState.SelectedRows.Count == 1)
                    {
                        int l_iAcctDelKey = Converter.CastToInt(l_gsGridState.SelectedRows[0].Cells["AccountDelinquencyKey"].Value);
                        EventDelegate l_EDChildAppletClosing = new EventDelegate(OnPopupClose);
                        l_result += base.CallChildApplet("Welririx.Billing.GrantDelinquencyExtensionApplet", l_EDChildAppletClosing, new object[] { l_iAcctDelKey });
                    }
                    else if (l_gsGridState.SelectedRows.Count > 1)
                    {
                        l_result += DisplayMessage("MultipleAccountsSelected");
                    }
                    else
                    {
                        l_result += DisplayMessage("AccountNotSelected");
                    }
                }
                else
                    l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridState in OnClickResolve.");
            }
            else
                l_result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to retrieve GridId in OnClickResolveTo.");
            return l_result;
        }
        /// <summary>
        /// EventHandler for CallChildApplet when the child applet closes
        /// </summary>
        public Result OnPopupClose(params object[] p_sInfo)
        {
            Result l_result = Result.Success;
            // Reads the id saved by InitializeToDoListGrid. If no id is stored, for example after
            // CleanUpStateSettings, nothing is refreshed and success is returned.
            object l_obj = GetStateValue(m_SVGridId);
            if (l_obj != null)
            {
                string l_sGridId = Converter.CastToString(l_obj);
                // An empty saved id is reported as an error, while a grid state that is found is
                // reloaded through RefreshGrid.
                if (l_sGridId.Length > 0)
                {
                    GridState l_gsGridState;
                    l_result = GetGridState(l_sGridId, out l_gsGridState);
                    if (l_result.IsSuccess)
                    {
                        l_result = RefreshGrid(l_gsGridState);
                    }
                }
                else
                    l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "FAILED to retrieve GridId in OnClickAssignToClose.");
            }
            return l_result;
        }
        /// <summary>
        /// Refresh the current Grid's State object
        /// </summary>
        public Result RefreshGrid(GridState gsDelinquentAccounts)
        {
            Result l_result = Result.Success;
            if (gsDelinquentAccounts != null)
            {
                // Drops the current rows and selections, then has the bound pager reload its
                // current page, so the grid shows delinquency values as they stand after an
                // action.
                gsDelinquentAccounts.ClearData();
                gsDelinquentAccounts.ClearSelections();
                // This is a direct cast: a data source that is not an IPager throws, and a null
                // one skips the reload, leaving the grid cleared.
                IPager l_Pager = (IPager)gsDelinquentAccounts.DataSource;
                if (l_Pager != null)
                {
                    l_Pager.RefreshPage();
                    gsDelinquentAccounts.Refresh(true);
                }
            }
            else
            {
                l_result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "FAILED to get GridState in RefreshGrid().");
            }
            return l_result;
        }

        /// <summary>
        /// Display Messages
        /// </summary>
        private Result DisplayMessage(string p_sMsgID)
        {
            Result l_result = Result.Success;
            // The id is also the fallback text, so without a string table the id itself, such as
            // AccountNotSelected, is what the message box shows.
            string l_sMsg = p_sMsgID;
            if (ServerApplication.Strings != null)
            {
                // Replaces the text with the localized string for this id; if the lookup fails, no
                // message box opens and the failed result is returned.
                l_result = ServerApplication.Strings.LoadLocalString(ref l_sMsg, this, p_sMsgID);
            }
            // A null or empty text also means no message box is opened.
            if (l_result.IsSuccess && l_sMsg != null && l_sMsg.Length > 0)
            {
                l_result += this.OpenMessageBox(l_sMsg);
            }
            return l_result;

        }

        /// <summary>
        /// Load the Accounts for the Delinquency To Do List
        /// </summary>
        private Result LoadTheDelinquentAccounts(IAccountCollection objAccounts, out FreeFormPager FFPAccounts)
        {
            // The view preference decides which of the three flags is true. A stored value of
            // Assigned gives true, false, false, and any other value, or none, gives all three
            // false.
            string l_pView = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyPreferenceView) as string;
            bool l_bAssigned = l_pView == "Assigned";
            bool l_bSupervisor = l_pView == "Supervisor";
            bool l_bResponsible = l_pView == "Responsible";
            // The scheme, milestone, cycle and class preferences are passed through as strings; a
            // missing preference, or one that is not a string, arrives as null.
            string l_pScheme = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyScheme) as string;
            string l_pMilestone = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyMilestone) as string;
            string l_pCycle = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyCycle) as string;
            string l_pClass = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyClass) as string;
            string l_pBalanceFrom = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyBalanceFrom) as string;
            string l_pBalanceTo = CurrentUser.Preferences.Get(EditMyWelririxDelinquencyApplet.ManageDelinquencyBalanceTo) as string;

            // A blank balance bound becomes 0.00, so an unset From and To pass 0 and 0. A value
            // such as 125.50 parses to 125.50 under the current culture, and non-numeric text
            // throws FormatException, which the calling try blocks catch.
            return objAccounts.LoadDelinquentAccounts(l_bAssigned, l_bSupervisor, l_bResponsible, l_pScheme, l_pMilestone, l_pCycle, l_pClass,
                     (string.IsNullOrWhiteSpace(l_pBalanceFrom) ? 0.00M : decimal.Parse(l_pBalanceFrom)), (string.IsNullOrWhiteSpace(l_pBalanceTo) ? 0.00M : decimal.Parse(l_pBalanceTo)), out FFPAccounts);
        }
        /// <summary>
        /// Obtain the GridState object of the passed in GridId
        /// </summary>
        private Result GetGridState(string p_sGridId, out GridState p_gsGridState)
        {
            Result l_result = Result.Success;
            GridState l_grid = null;
            // Looks up the control by the given grid id and keeps the value only if it is a
            // GridState, so any other control type gives a null state with a successful result.
            object l_oControl = this.GetControlValueContaining(p_sGridId);
            if (l_oControl != null)
            {
                l_grid = l_oControl as GridState;
            }
            else
                l_result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                    "Control " + p_sGridId + " NOT FOUND in GetGridState.");
            // The out parameter is always assigned, and it is null when the control was not found
            // or is not a GridState.
            p_gsGridState = l_grid;
            return l_result;
        }
    }
}
