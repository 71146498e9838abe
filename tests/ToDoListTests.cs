/*
 * Exercises the delinquency to-do list against the demo database through TestHost: listing with
 * saved views and filters, the action menu, milestone and hold changes, child applets, refreshes,
 * selection messages, and loading accounts' routes and cycles. Each action runs on a new applet
 * from NewToDoList, as a new request would, so only the shared state, the posted GridState and the
 * database carry over between steps.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;
using Prefs = Welririx.Billing.EditMyWelririxDelinquencyApplet;

namespace Welririx.Billing.Tests
{
    public class ToDoListTests
    {
        /// <summary>
        /// Every test built on this starts from a list that already succeeded, so later failures
        /// come from the action under test.
        /// </summary>
        private static TestHost ListedFor(string p_sUser, params string[] p_aPreferences)
        {
            TestHost l_host = new TestHost(p_sUser, p_aPreferences);
            Assert.True(l_host.List().IsSuccess);
            return l_host;
        }

        private static TestHost AnnsResidentialList()
        {
            // Rows: 0 = 10-0007 (key 102, SHUTOFF), 1 = 10-0042 (key 101, NOTICE), 2 = 10-0099 (key 104, DOORHANG)
            return ListedFor("ann", Prefs.ManageDelinquencyPreferenceView, "Assigned", Prefs.ManageDelinquencyScheme, "RES");
        }

        [Fact]
        public void List_ShowsTheSavedViewAndFilters_SortedAndWithoutLicensedColumns()
        {
            // With BalanceFrom 100, 10-0099 drops out. The BalanceTo 100 case in the theory below
            // keeps only 10-0099.
            TestHost l_host = ListedFor("ann", Prefs.ManageDelinquencyPreferenceView, "Assigned", Prefs.ManageDelinquencyScheme, "RES",
                Prefs.ManageDelinquencyBalanceFrom, "100");

            Assert.Equal("10-0007,10-0042", l_host.Column("DELINQUENTAccountNumber"));
            List<string> l_lstColumns = l_host.Grid.Columns.ConvertAll(c => c.Name);
            Assert.Contains("DELINQUENTAddress", l_lstColumns);
            Assert.DoesNotContain("DELINQUENTRoute", l_lstColumns);
            Assert.DoesNotContain("DELINQUENTCycle", l_lstColumns);
        }

        /// <summary>
        /// Each row pairs a user and a view with one filter. The last row's whitespace-only scheme
        /// is expected to act as no filter, giving all three of ann's assigned accounts.
        /// </summary>
        [Theory]
        [InlineData("bob", "Supervisor", "MyWelririxManageDelinquencyMilestone", "DOORHANG", "10-0099")]
        [InlineData("ann", "Responsible", "MyWelririxManageDelinquencyCycle", "C2", "20-0011")]
        [InlineData("bob", "Anyone", "MyWelririxManageDelinquencyClass", "COM", "20-0011,20-0150")]
        [InlineData("ann", "Assigned", "MyWelririxManageDelinquencyBalanceTo", "100", "10-0099")]
        [InlineData("ann", "Assigned", "MyWelririxManageDelinquencyScheme", " ", "10-0007,10-0042,10-0099")]
        public void List_AppliesEachViewAndFilter(string p_sUser, string p_sView, string p_sFilter, string p_sValue, string p_sAccounts)
        {
            TestHost l_host = ListedFor(p_sUser, Prefs.ManageDelinquencyPreferenceView, p_sView, p_sFilter, p_sValue);

            Assert.Equal(p_sAccounts, l_host.Column("DELINQUENTAccountNumber"));
        }

        [Fact]
        public void ListAndRefresh_WithABalancePreferenceThatIsNotANumber_GiveAFailedResult()
        {
            // A balance that is not a number fails both listing and refresh here, whereas the
            // preference panel only shows the box empty for the same value.
            TestHost l_host = new TestHost("ann", Prefs.ManageDelinquencyBalanceFrom, "abc");

            Assert.True(l_host.List().HasFailed);
            Assert.True(l_host.NewToDoList().OnClickRefreshAccounts(TestHost.GridId).HasFailed);
        }

        [Fact]
        public void Menu_ListsTheEightCommandsByHandlersThatTheAppletHas()
        {
            MenuCommandCollection l_commands = new MenuCommandCollection();
            Assert.True(new DelinquencyToDoListApplet().PopulateToDoListActionCommands(l_commands).IsSuccess);

            Assert.Equal(8, l_commands.Count);
            // GetMethod returns null for a handler name with no public one-string method, and
            // reading ReturnType then throws, failing the test.
            foreach (MenuCommand l_command in l_commands)
                Assert.Equal(typeof(Result), typeof(DelinquencyToDoListApplet).GetMethod(l_command.Handler, new[] { typeof(string) }).ReturnType);
        }

        [Fact]
        public void IncrementAndDecrement_MoveTheStoredMilestone_AndStopAtTheSchemesEnds()
        {
            TestHost l_host = AnnsResidentialList();

            // Row 1 is key 101 at NOTICE. Incrementing it gives DOORHANG, and the refreshed column
            // shows the grid was reloaded after the store.
            l_host.Select(1);
            Assert.True(l_host.NewToDoList().OnClickIncrement(TestHost.GridId).IsSuccess);
            Assert.Equal("SHUTOFF,DOORHANG,DOORHANG", l_host.Column("Milestone"));
            l_host.Select(1);
            Assert.True(l_host.NewToDoList().OnClickDecrement(TestHost.GridId).IsSuccess);
            Assert.Equal("NOTICE", l_host.Execute("SELECT Milestone FROM AccountDelinquency WHERE AccountDelinquencyKey = 101"));

            // After the decrement, key 101 is back at NOTICE. The test expects a further decrement
            // to fail, which it treats as the scheme's first milestone.
            l_host.Select(1);
            Assert.True(l_host.NewToDoList().OnClickDecrement(TestHost.GridId).HasFailed);
            // Row 0 is at the last milestone, so the loop stops before row 1.
            l_host.Select(0, 1);
            // Key 101 is expected to stay NOTICE, so nothing was written for the row after the
            // failing one.
            Assert.True(l_host.NewToDoList().OnClickIncrement(TestHost.GridId).HasFailed);
            Assert.Equal("NOTICE", l_host.Execute("SELECT Milestone FROM AccountDelinquency WHERE AccountDelinquencyKey = 101"));
        }

        [Fact]
        public void HoldAndRelease_StoreTheFlag_AndRefreshTheGrid()
        {
            TestHost l_host = AnnsResidentialList();

            // Holding rows 1 and 2 and then releasing row 2 leaves only row 1 held. The last
            // assertion confirms the flag is stored in the table, not just shown in the grid.
            l_host.Select(1, 2);
            Assert.True(l_host.NewToDoList().OnClickHold(TestHost.GridId).IsSuccess);
            Assert.Equal("N,Y,Y", l_host.Column("HOLDYN"));
            l_host.Select(2);
            Assert.True(l_host.NewToDoList().OnClickReleaseHold(TestHost.GridId).IsSuccess);
            Assert.Equal("N,Y,N", l_host.Column("HOLDYN"));
            Assert.Equal("Y", l_host.Execute("SELECT Hold FROM AccountDelinquency WHERE AccountDelinquencyKey = 101"));
        }

        [Theory]
        [InlineData("OnClickResolve", "Welririx.Billing.ResolveDelinquencyApplet")]
        [InlineData("OnClickExtension", "Welririx.Billing.GrantDelinquencyExtensionApplet")]
        [InlineData("OnClickTransfer", "Welririx.Billing.DelinquencyTransferApplet")]
        public void ChildApplet_OpensForTheSelectedDelinquency_AndItsCloseRefreshesTheGrid(string p_sHandler, string p_sMoniker)
        {
            TestHost l_host = AnnsResidentialList();
            l_host.Select(1);
            DelinquencyToDoListApplet l_applet = l_host.NewToDoList();

            // The handler is found by name and called with the grid ID. Its child applet is
            // expected to get the selected row's delinquency key, 101, as its only argument.
            Assert.True(((Result)typeof(DelinquencyToDoListApplet).GetMethod(p_sHandler).Invoke(l_applet, new object[] { TestHost.GridId })).IsSuccess);
            Assert.Equal(p_sMoniker, l_applet.ChildApplet.Moniker);
            Assert.Equal(new object[] { 101 }, l_applet.ChildApplet.Arguments);

            // The table is changed directly, so the Y seen after OnClose proves that closing the
            // child reloads the grid from the database.
            l_host.Execute("UPDATE AccountDelinquency SET Hold = 'Y' WHERE AccountDelinquencyKey = 101");
            Assert.True(l_applet.ChildApplet.OnClose().IsSuccess);
            Assert.Equal("N,Y,N", l_host.Column("HOLDYN"));
        }

        [Fact]
        public void RefreshAndUpdate_ShowTheRowsOfTheChangedPreferences()
        {
            TestHost l_host = AnnsResidentialList();

            // Preferences changed after listing take effect on refresh. The later milestone
            // LETTER, applied through UpdateToDoListGrid, narrows the Anyone/COM rows from two to
            // 20-0150.
            l_host.SavePreferences(Prefs.ManageDelinquencyPreferenceView, "Anyone", Prefs.ManageDelinquencyScheme, "COM");
            Assert.True(l_host.NewToDoList().OnClickRefreshAccounts(TestHost.GridId).IsSuccess);
            Assert.Equal("20-0011,20-0150", l_host.Column("DELINQUENTAccountNumber"));

            l_host.SavePreferences(Prefs.ManageDelinquencyMilestone, "LETTER");
            Assert.True(l_host.NewToDoList().UpdateToDoListGrid(TestHost.GridId, l_host.GridState, l_host.User, new StringDictionary()).IsSuccess);
            Assert.Equal("20-0150", l_host.Column("DELINQUENTAccountNumber"));
        }

        [Fact]
        public void Actions_WithAWrongSelection_ShowTheStringTablesMessages()
        {
            TestHost l_host = AnnsResidentialList();
            DelinquencyToDoListApplet l_applet = l_host.NewToDoList();
            // A wrong selection still returns a successful Result and is reported through
            // MessageBoxText instead.
            Assert.True(l_applet.OnClickIncrement(TestHost.GridId).IsSuccess);
            Assert.Equal("Select at least one account first.", l_applet.MessageBoxText);

            l_host.Select(0, 1);
            // A new applet is made so the first message cannot carry over into the second check.
            l_applet = l_host.NewToDoList();
            Assert.True(l_applet.OnClickResolve(TestHost.GridId).IsSuccess);
            Assert.Equal("Select exactly one account for this action.", l_applet.MessageBoxText);
            Assert.Null(l_applet.ChildApplet);
        }

        [Fact]
        public void Actions_OnAGridThatWasNotPosted_Fail()
        {
            TestHost l_host = AnnsResidentialList();

            Assert.True(l_host.NewToDoList().OnClickHold("OtherGrid").HasFailed);
        }

        [Fact]
        public void LoadCycleRoutes_GivesEachAccountsRouteAndCycle()
        {
            TestHost l_host = new TestHost("ann");
            IAccount l_account = (IAccount)ServerApplication.NewComponent("Welririx.Billing.Account", l_host.User);
            DataSet l_ds = null;

            // The keys go in as 3 then 1. The rows are sorted by AccountKey before comparing, and
            // SQLite integers come back as long, hence 1L and 3L.
            Assert.True(l_account.LoadCycleRoutes(new List<int> { 3, 1 }, "DELINQUENTROUTE", "DELINQUENTCycle", ref l_ds).IsSuccess);
            DataRow[] l_rows = l_ds.Tables[0].Select("", "AccountKey");
            Assert.Equal(2, l_rows.Length);
            Assert.Equal(new object[] { 1L, "R07", "C1" }, l_rows[0].ItemArray);
            Assert.Equal(new object[] { 3L, "R11", "C1" }, l_rows[1].ItemArray);
        }
    }
}
