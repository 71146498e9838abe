/*
 * Builds a new SQLite database for each instance from the billing schema and the demo script,
 * points the static ServerApplication.ConnectionString at it, and stores the given user's
 * preferences. It then hands out to-do list applets that share one state bag and receive the
 * current GridState as a posted value, as a host would on each request. List fills a new Grid and
 * seeds GridState with its data source, and Column and Select read and select rows of that source.
 * Because the connection string is static, the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Mono.Data.Sqlite;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
    /// <summary>
    /// Plays the dashboard host as the example does, on a new database made from the schema and the
    /// demo data (users ann and bob).
    /// </summary>
    internal class TestHost
    {
        /// <summary>
        /// The posted key built in NewToDoList contains this ID, so handlers called with any other
        /// ID find no grid state.
        /// </summary>
        public const string GridId = "ToDoGrid";
        public readonly AccessUser User;
        public readonly Dictionary<string, object> State = new Dictionary<string, object>();
        public Grid Grid;
        public GridState GridState;

        public TestHost(string p_sUser, params string[] p_aPreferences)
        {
            // A GUID in the file name gives each host its own database, so rows changed by one
            // test never reach another.
            string l_sFile = Path.Combine(Path.GetTempPath(), "delinquency-" + Guid.NewGuid().ToString("N") + ".db");
            ServerApplication.ConnectionString = "Data Source=" + l_sFile;
            // The schema script comes before the demo data that fills its tables, and both run as
            // one command text.
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Billing", "Delinquency.sql"))
                + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo.sql")));
            User = new AccessUser(p_sUser);
            SavePreferences(p_aPreferences);
        }

        /// <summary>
        /// Saves preferences given as name, value, name, value...
        /// </summary>
        public void SavePreferences(params string[] p_aPreferences)
        {
            // The loop steps by two over name/value pairs, so ("a","1","b","2") sets a=1 and b=2.
            // An odd count makes the last name index past the end and throw
            // IndexOutOfRangeException.
            for (int i = 0; i < p_aPreferences.Length; i += 2)
                User.Preferences.Set(p_aPreferences[i], p_aPreferences[i + 1]);
        }

        public object Execute(string p_sSql)
        {
            // Each call opens its own connection and returns the first column of the first row,
            // which tests use to read a single stored value.
            using (SqliteConnection l_connection = new SqliteConnection(ServerApplication.ConnectionString))
            {
                l_connection.Open();
                SqliteCommand l_command = l_connection.CreateCommand();
                l_command.CommandText = p_sSql;
                return l_command.ExecuteScalar();
            }
        }

        public DelinquencyToDoListApplet NewToDoList()
        {
            DelinquencyToDoListApplet l_applet = new DelinquencyToDoListApplet();
            l_applet.CurrentUser = User;
            l_applet.State = State;
            // Before List has run, GridState is null and the posted value is null.
            l_applet.PostedValues["Dashboard$" + GridId + "$GridState"] = GridState;
            return l_applet;
        }

        public Result List()
        {
            Grid = new Grid();
            Grid.ID = GridId;
            // A new Grid is made on every call, and InitializeToDoListGrid fills its DataSource.
            // The GridState then takes that same source with no rows selected.
            Result l_result = NewToDoList().InitializeToDoListGrid(Grid, User, new StringDictionary());
            GridState = new GridState();
            GridState.DataSource = Grid.DataSource;
            return l_result;
        }

        /// <summary>
        /// The shown grid's values of one column, row by row.
        /// </summary>
        public string Column(string p_sName)
        {
            // This reads GridState rather than Grid, so it shows what a handler's refresh left in
            // the posted grid state. Three rows give, for example, "10-0007,10-0042,10-0099".
            List<string> l_lstValues = new List<string>();
            foreach (System.Data.DataRow l_row in ((FreeFormPager)GridState.DataSource).Rows)
                l_lstValues.Add(Convert.ToString(l_row[p_sName]));
            return string.Join(",", l_lstValues);
        }

        public void Select(params int[] p_aRows)
        {
            // Clearing first keeps earlier selections from piling up. Row numbers index the
            // current data source, and an index out of range throws.
            GridState.ClearSelections();
            foreach (int l_iRow in p_aRows)
                GridState.SelectedRows.Add(new GridRow(((FreeFormPager)GridState.DataSource).Rows[l_iRow]));
        }
    }
}
