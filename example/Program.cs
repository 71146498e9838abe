// The start: a short console host that plays the Welririx dashboard for one user, so that the billing
// applets run. It stands in for the platform's host, which is not here.
namespace Welririx.Example
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.IO;
    using System.Web.UI;
    using Mono.Data.Sqlite;
    using Welririx.Billing;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.Core.Data.Paging;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;

    public static class Program
    {
        /// <summary>
        /// The one grid ID serves as the control's ID, as the argument of every menu handler and
        /// inside the posted grid-state key.
        /// </summary>
        private const string m_sGridId = "ToDoGrid";
        /// <summary>
        /// Session state shared by every applet and panel instance created in this run, so each
        /// command sees what earlier ones stored.
        /// </summary>
        private static readonly Dictionary<string, object> m_state = new Dictionary<string, object>();
        private static AccessUser m_user;
        private static Grid m_grid;
        /// <summary>
        /// Holds the grid's pager and selected rows between commands, as a later request would post
        /// them.
        /// </summary>
        private static GridState m_gridState;
        /// <summary>
        /// Set when a menu handler opens a child applet, and cleared by close.
        /// </summary>
        private static ChildAppletRequest m_child;

        public static int Main(string[] p_args)
        {
            // Exit code 2 reports missing arguments; a normal end of input returns 0.
            if (p_args.Length < 2)
            {
                Console.Error.WriteLine("usage: DelinquencyExample.exe DATABASE USER [SQLFILE...]");
                return 2;
            }
            // The business components open their own connections from this string, so they work on
            // the same database file the SQL files prepare.
            ServerApplication.ConnectionString = "Data Source=" + p_args[0];
            using (SqliteConnection l_connection = new SqliteConnection(ServerApplication.ConnectionString))
            {
                l_connection.Open();
                // Arguments from the third one on are SQL files, run in the given order before any
                // command is read.
                for (int i = 2; i < p_args.Length; i++)
                {
                    SqliteCommand l_command = l_connection.CreateCommand();
                    l_command.CommandText = File.ReadAllText(p_args[i]);
                    l_command.ExecuteNonQuery();
                }
            }
            m_user = new AccessUser(p_args[1]);
            string l_sLine;
            while ((l_sLine = Console.ReadLine()) != null)
            {
                // Blank or all-space lines are skipped. Each other line is echoed with "> " so the
                // output reads as a transcript.
                string[] l_aWords = l_sLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (l_aWords.Length == 0)
                    continue;
                Console.WriteLine("> " + l_sLine);
                try
                {
                    Run(l_aWords);
                }
                catch (Exception e)
                {
                    // Handlers invoked through reflection throw their errors wrapped in an outer
                    // exception, so the inner message is shown when there is one. Any failure only
                    // ends that command, and the loop goes on reading.
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }

        private static void Run(string[] p_aWords)
        {
            // Only prefs and list work before a grid exists. Every other command needs the grid
            // and grid state that list creates.
            if (m_grid == null && p_aWords[0] != "prefs" && p_aWords[0] != "list")
            {
                Console.WriteLine("no grid is shown: run list first");
                return;
            }
            switch (p_aWords[0])
            {
                case "prefs":
                    EditPreferences(p_aWords);
                    return;
                case "list":
                    // Each list builds a fresh grid and grid state, which drops any earlier
                    // selection.
                    m_grid = new Grid();
                    m_grid.ID = m_sGridId;
                    Console.WriteLine(NewToDoList().InitializeToDoListGrid(m_grid, m_user, new StringDictionary()));
                    m_gridState = new GridState();
                    // The grid state shares the grid's pager, so later updates and prints read the
                    // same rows.
                    m_gridState.DataSource = m_grid.DataSource;
                    PrintGrid();
                    MenuCommandCollection l_commands = new MenuCommandCollection();
                    NewToDoList().PopulateToDoListActionCommands(l_commands);
                    foreach (MenuCommand l_command in l_commands)
                        Console.WriteLine("menu: " + l_command.Caption + " -> " + l_command.Handler);
                    return;
                case "update":
                    Console.WriteLine(NewToDoList().UpdateToDoListGrid(m_sGridId, m_gridState, m_user, new StringDictionary()));
                    PrintGrid();
                    return;
                case "select":
                    // Selection replaces the previous one. The numbers are 1-based as PrintGrid
                    // shows them, so "select 1 3" picks the first and third rows. A number out of
                    // range throws, and Main reports it.
                    m_gridState.ClearSelections();
                    DataRowCollection l_rows = ((FreeFormPager)m_gridState.DataSource).Rows;
                    for (int i = 1; i < p_aWords.Length; i++)
                        m_gridState.SelectedRows.Add(new GridRow(l_rows[int.Parse(p_aWords[i]) - 1]));
                    Console.WriteLine(m_gridState.SelectedRows.Count + " row(s) selected");
                    return;
                case "close":
                    if (m_child == null)
                    {
                        Console.WriteLine("no child applet is open");
                        return;
                    }
                    // The child's OnClose result is printed before the child is dropped, and the
                    // grid is reprinted as it now stands.
                    Console.WriteLine("closed " + m_child.Moniker + ": " + m_child.OnClose());
                    m_child = null;
                    PrintGrid();
                    return;
            }
            // Any other word is taken as a menu handler name.
            RunMenuCommand(p_aWords[0]);
        }

        /// <summary>
        /// Runs a command of the to-do list's menu by its handler name with the grid's ID.
        /// </summary>
        private static void RunMenuCommand(string p_sHandler)
        {
            DelinquencyToDoListApplet l_applet = NewToDoList();
            MenuCommandCollection l_commands = new MenuCommandCollection();
            l_applet.PopulateToDoListActionCommands(l_commands);
            // Only handlers the applet lists in its own menu can be invoked, so other public
            // methods cannot be reached by name.
            if (!l_commands.Exists(c => c.Handler == p_sHandler))
            {
                Console.WriteLine("unknown command " + p_sHandler);
                return;
            }
            // The handler must be a public method taking the grid ID as its single argument and
            // returning a Result.
            Result l_result = (Result)typeof(DelinquencyToDoListApplet).GetMethod(p_sHandler).Invoke(l_applet, new object[] { m_sGridId });
            Console.WriteLine(l_result);
            if (l_applet.MessageBoxText != null)
                Console.WriteLine("message box: " + l_applet.MessageBoxText);
            if (l_applet.ChildApplet != null)
            {
                m_child = l_applet.ChildApplet;
                Console.WriteLine("child applet: " + m_child.Moniker + " (" + string.Join(", ", m_child.Arguments) + ")");
            }
            PrintGrid();
        }

        /// <summary>
        /// A new to-do list applet for this request: the session's state and the posted grid state.
        /// </summary>
        private static DelinquencyToDoListApplet NewToDoList()
        {
            // A new instance per command mirrors one instance per request. State and the posted
            // grid state carry what must persist.
            DelinquencyToDoListApplet l_applet = new DelinquencyToDoListApplet();
            l_applet.CurrentUser = m_user;
            l_applet.State = m_state;
            l_applet.PostedValues["Dashboard$" + m_sGridId + "$GridState"] = m_gridState;
            return l_applet;
        }

        /// <summary>
        /// Opens the panel, shows it, then posts the given values on a second request and saves them.
        /// </summary>
        private static void EditPreferences(string[] p_aWords)
        {
            MyWelririxItemUserConfig l_config = new MyWelririxItemUserConfig();
            l_config.Title = "Delinquency To Do";
            l_config.RefreshRate = 15;
            EditMyWelririxDelinquencyApplet l_panel = NewPanel();
            // The first request is not a postback: InitView and BeginRequest(false) show the
            // panel, and their results are printed together.
            Console.WriteLine(l_panel.InitView(l_config, new Dictionary<string, object>()) + l_panel.BeginRequest(false));
            // Lists the current value of each drop-down and edit box in the panel's container, to
            // show which names can be posted.
            foreach (Control l_control in l_panel.FindControl("UserControlContainer1").Controls)
            {
                if (l_control is DropDownBox)
                    Console.WriteLine("  " + l_control.ID + ": " + ((DropDownBox)l_control).SelectedValue);
                else if (l_control is EditBox)
                    Console.WriteLine("  " + l_control.ID + ": " + ((EditBox)l_control).Text);
            }
            l_panel.EndRequest();

            l_panel = NewPanel();
            for (int i = 1; i < p_aWords.Length; i++)
            {
                // Splitting into at most two parts lets a value contain '='. A word with no '='
                // posts an empty string.
                string[] l_aPair = p_aWords[i].Split(new char[] { '=' }, 2);
                l_panel.PostedValues[l_aPair[0]] = l_aPair.Length > 1 ? l_aPair[1] : "";
            }
            // The second request is a postback, so the panel reads the values posted above.
            l_panel.BeginRequest(true);
            Dictionary<string, object> l_prefs = new Dictionary<string, object>();
            Console.WriteLine(l_panel.StorePreferences(l_prefs));
            foreach (KeyValuePair<string, object> l_pref in l_prefs)
            {
                // Setting a preference replaces any earlier value of the same name.
                m_user.Preferences.Set(l_pref.Key, l_pref.Value);
                Console.WriteLine("  saved " + l_pref.Key + " = " + l_pref.Value);
            }
            l_panel.Close();
        }

        /// <summary>
        /// Panels share the user and session state but get no posted grid state.
        /// </summary>
        private static EditMyWelririxDelinquencyApplet NewPanel()
        {
            EditMyWelririxDelinquencyApplet l_panel = new EditMyWelririxDelinquencyApplet();
            l_panel.CurrentUser = m_user;
            l_panel.State = m_state;
            return l_panel;
        }

        /// <summary>
        /// The grid's visible columns and its numbered rows.
        /// </summary>
        private static void PrintGrid()
        {
            // Columns marked HideAlways are skipped both in the header and in each row.
            List<GridColumn> l_columns = m_grid.Columns.FindAll(c => !c.HideAlways);
            Console.WriteLine("    # | " + string.Join(" | ", l_columns.ConvertAll(c => c.Caption)));
            // Without a pager only the header is printed.
            FreeFormPager l_pager = m_gridState.DataSource as FreeFormPager;
            for (int i = 0; l_pager != null && i < l_pager.Rows.Count; i++)
            {
                DataRow l_row = l_pager.Rows[i];
                // Decimal cells use the column's DecimalPlaces, so 12.5 with 2 places prints
                // 12.50. Other values go through Convert.ToString, so a DBNull prints as empty.
                Console.WriteLine(string.Format("{0,5} | ", i + 1) + string.Join(" | ", l_columns.ConvertAll(c =>
                    l_row[c.Name] is decimal ? ((decimal)l_row[c.Name]).ToString("F" + c.DecimalPlaces) : Convert.ToString(l_row[c.Name]))));
            }
        }
    }
}
