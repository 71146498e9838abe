/*
 * Drives the delinquency preference panel through its request cycle. First, InitView receives an
 * item config and the pending preferences, and BeginRequest(false) loads them. Later, a new
 * instance that shares the host's state bag runs BeginRequest(true) to rebuild from the saved
 * state before StorePreferences copies the posted values into a dictionary. The tests check that
 * pending values win over saved ones, that a balance shows only when above zero, and that Close
 * empties the shared state.
 */
using System.Collections.Generic;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;
using Prefs = Welririx.Billing.EditMyWelririxDelinquencyApplet;

namespace Welririx.Billing.Tests
{
    public class PreferencePanelTests
    {
        /// <summary>
        /// InitView runs before the first-load BeginRequest(false), and the tests expect that load
        /// to show what InitView was given.
        /// </summary>
        private static EditMyWelririxDelinquencyApplet Open(TestHost p_host, Dictionary<string, object> p_pending)
        {
            MyWelririxItemUserConfig l_config = new MyWelririxItemUserConfig();
            l_config.Title = "My accounts";
            l_config.RefreshRate = 5;
            EditMyWelririxDelinquencyApplet l_panel = NewPanel(p_host);
            Assert.True(l_panel.InitView(l_config, p_pending).IsSuccess);
            Assert.True(l_panel.BeginRequest(false).IsSuccess);
            return l_panel;
        }

        private static EditMyWelririxDelinquencyApplet NewPanel(TestHost p_host)
        {
            // Each call makes a fresh instance, as the host does per request. Only the host's
            // State dictionary carries anything from one request to the next.
            EditMyWelririxDelinquencyApplet l_panel = new EditMyWelririxDelinquencyApplet();
            l_panel.CurrentUser = p_host.User;
            l_panel.State = p_host.State;
            return l_panel;
        }

        private static string Text(EditMyWelririxDelinquencyApplet p_panel, string p_sId)
        {
            // If the ID is not found, the cast of null succeeds and reading Text throws
            // NullReferenceException. A control of another type throws InvalidCastException
            // instead.
            return ((EditBox)p_panel.FindControl(p_sId)).Text;
        }

        [Fact]
        public void InitialLoad_ShowsTheConfigAndFilters_PendingBeforeSaved()
        {
            // Saved preferences are view Supervisor, scheme RES and milestone CALL. The pending
            // values Assigned and COM are expected to replace the first two, CALL shows because
            // only the saved set has it, and class is blank because neither set has it.
            TestHost l_host = new TestHost("ann", Prefs.ManageDelinquencyPreferenceView, "Supervisor", Prefs.ManageDelinquencyScheme, "RES",
                Prefs.ManageDelinquencyMilestone, "CALL");
            Dictionary<string, object> l_pending = new Dictionary<string, object>
            {
                { Prefs.ManageDelinquencyPreferenceView, "Assigned" }, { Prefs.ManageDelinquencyScheme, "COM" }
            };

            EditMyWelririxDelinquencyApplet l_panel = Open(l_host, l_pending);

            Assert.Equal("My accounts", Text(l_panel, "eb_DashboardTitle"));
            Assert.Equal("5", Text(l_panel, "eb_DashboardRefresh"));
            Assert.Equal("Assigned", ((DropDownBox)l_panel.FindControl("ddbViewSetting")).SelectedValue);
            Assert.Equal("COM", Text(l_panel, "ebScheme"));
            Assert.Equal("CALL", Text(l_panel, "ebMilestone"));
            Assert.Equal("", Text(l_panel, "ebClass"));
        }

        /// <summary>
        /// A saved 250.5 shows unchanged, while zero and a value that is not a number both leave
        /// the box empty.
        /// </summary>
        [Theory]
        [InlineData("250.5", "250.5")]
        [InlineData("0", "")]
        [InlineData("abc", "")]
        public void InitialLoad_ShowsOnlyABalanceAboveZero(string p_sSaved, string p_sShown)
        {
            TestHost l_host = new TestHost("ann", Prefs.ManageDelinquencyBalanceTo, p_sSaved);

            Assert.Equal(p_sShown, Text(Open(l_host, new Dictionary<string, object>()), "ebBalanceTo"));
        }

        [Fact]
        public void StorePreferences_WritesThePostedValuesAcrossAPostback_AndCloseClearsTheState()
        {
            TestHost l_host = new TestHost("ann");
            // EndRequest saves the panel's state into the host's State, which the postback below
            // reads back.
            Open(l_host, new Dictionary<string, object>()).EndRequest();

            EditMyWelririxDelinquencyApplet l_panel = NewPanel(l_host);
            // Posted keys are bare control IDs. GetControlValueContaining matches any key that
            // contains the ID, so real host prefixes are not needed.
            l_panel.PostedValues["ddbViewSetting"] = "Responsible";
            l_panel.PostedValues["ebScheme"] = "RES";
            l_panel.PostedValues["ebBalanceTo"] = "500";
            Assert.True(l_panel.BeginRequest(true).IsSuccess);
            // The dictionary already holds Assigned for the view. The posted Responsible is
            // expected to overwrite it, while the milestone, which was not posted, gets no key at
            // all.
            Dictionary<string, object> l_prefs = new Dictionary<string, object> { { Prefs.ManageDelinquencyPreferenceView, "Assigned" } };
            Assert.True(l_panel.StorePreferences(l_prefs).IsSuccess);

            Assert.Equal("Responsible", l_prefs[Prefs.ManageDelinquencyPreferenceView]);
            Assert.Equal("RES", l_prefs[Prefs.ManageDelinquencyScheme]);
            Assert.Equal("500", l_prefs[Prefs.ManageDelinquencyBalanceTo]);
            Assert.False(l_prefs.ContainsKey(Prefs.ManageDelinquencyMilestone));
            // The postback leaves values in the shared state, and Close is expected to remove all
            // of them.
            Assert.NotEmpty(l_host.State);
            l_panel.Close();
            Assert.Empty(l_host.State);
        }
    }
}
