// Stand-in of the Welririx platform (users, preferences, business components, paging): a small
// replacement with only the members that the billing applets call. It is not the platform itself.
namespace Welririx.Core.AccessControl
{
    using Welririx.Core.Prefs;

    public interface IAccessUser
    {
        /// <summary>
        /// The name that delinquencies carry as assigned clerk, supervisor or responsible person.
        /// </summary>
        string UserName { get; }

        ObjectPreferences Preferences { get; }

        bool HasPurchasedServerLicense(string p_sLicense);
    }

    /// <summary>
    /// The signed-in user. It stands in for the licence server too, which is not here, so every
    /// licence check is refused and nothing switches it on.
    /// </summary>
    public class AccessUser : IAccessUser
    {
        private readonly ObjectPreferences m_preferences = new ObjectPreferences();

        public AccessUser(string p_sUserName)
        {
            UserName = p_sUserName;
        }

        public string UserName { get; private set; }

        public ObjectPreferences Preferences { get { return m_preferences; } }

        public bool HasPurchasedServerLicense(string p_sLicense)
        {
            return false;
        }
    }
}

namespace Welririx.Core.Prefs
{
    using System.Collections.Generic;

    /// <summary>
    /// A user's saved preferences by name.
    /// </summary>
    public class ObjectPreferences
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        /// <summary>
        /// The saved value, or null when it is not set.
        /// </summary>
        public object Get(string p_sName)
        {
            object l_oValue;
            return m_values.TryGetValue(p_sName, out l_oValue) ? l_oValue : null;
        }

        public void Set(string p_sName, object p_oValue)
        {
            m_values[p_sName] = p_oValue;
        }
    }
}

namespace Welririx.Core.Business
{
    using Mono.Data.Sqlite;
    using Welririx.Core.AccessControl;

    /// <summary>
    /// Base of the business components: the user it works for and an open connection.
    /// </summary>
    public abstract class BusinessComponent
    {
        private SqliteConnection m_connection;

        public IAccessUser User { get; set; }

        protected SqliteConnection Connection
        {
            get
            {
                if (m_connection == null)
                {
                    m_connection = new SqliteConnection(ServerApplication.ConnectionString);
                    m_connection.Open();
                }
                return m_connection;
            }
        }
    }
}

namespace Welririx.Core.Data.Paging
{
    using System;
    using System.Data;
    using Mono.Data.Sqlite;

    public interface IPager
    {
        void RefreshPage();
    }

    public class PagerEventArgs : EventArgs
    {
        public PagerEventArgs(IPager p_pager)
        {
            Pager = p_pager;
        }

        public IPager Pager { get; private set; }
    }

    /// <summary>
    /// Pages the rows of a parameterised command. The stand-in holds all rows on one page.
    /// </summary>
    public class FreeFormPager : IPager
    {
        private readonly DataTable m_table = new DataTable();
        private readonly SqliteCommand m_command;
        private bool m_bAutoPage = true;
        private bool m_bFetchDeferred;

        public FreeFormPager()
        {
        }

        public FreeFormPager(SqliteCommand p_command)
        {
            m_command = p_command;
        }

        public event EventHandler<PagerEventArgs> AfterPage;

        public DataTable DataTable { get { return m_table; } }

        public DataRowCollection Rows { get { return m_table.Rows; } }

        /// <summary>
        /// Runs the command again into the table, then raises AfterPage.
        /// </summary>
        public void RefreshPage()
        {
            m_bFetchDeferred = false;
            m_table.Clear();
            if (m_command != null)
                new SqliteDataAdapter(m_command).Fill(m_table);
            if (AfterPage != null)
                AfterPage(this, new PagerEventArgs(this));
        }

        /// <summary>
        /// A grid that takes the pager asks for its page: at once, or when auto paging is back on.
        /// </summary>
        internal void Attach()
        {
            if (m_bAutoPage)
                RefreshPage();
            else
                m_bFetchDeferred = true;
        }

        public void DisableAutoPage()
        {
            m_bAutoPage = false;
        }

        public void EnableAutoPage()
        {
            m_bAutoPage = true;
            if (m_bFetchDeferred)
                RefreshPage();
        }

        public void AcceptChanges()
        {
            m_table.AcceptChanges();
        }

        public void SetClean()
        {
            m_table.AcceptChanges();
        }
    }
}
