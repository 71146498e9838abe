// Stand-in of the Welririx platform (Welririx.UI.Web): the applet bases and dashboard contracts with only
// the members that the billing applets call. It is not the platform itself; the host is the example.
namespace Welririx.UI.Web.Events
{
    using Welririx.Core;

    public delegate Result EventDelegate(params object[] p_aArgs);
}

namespace Welririx.Core.Jobs
{
    using System.Collections.Specialized;
    using Welririx.Core.AccessControl;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;

    /// <summary>
    /// A dashboard to-do list: it builds and updates its grid and offers its action commands.
    /// </summary>
    public interface IToDoList
    {
        Result InitView(object p_oKey);

        Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters);

        Result OnValidate();

        Result PopulateToDoListActionCommands(MenuCommandCollection p_commands);

        Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters);
    }
}

namespace Welririx.UI.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.Core.Logging;
    using Welririx.UI.Web.Events;

    /// <summary>
    /// A child applet that an applet asked the host to open, with the handler to run when it closes.
    /// </summary>
    public class ChildAppletRequest
    {
        public ChildAppletRequest(string p_sMoniker, EventDelegate p_onClose, object[] p_aArguments)
        {
            Moniker = p_sMoniker;
            OnClose = p_onClose;
            Arguments = p_aArguments;
        }

        public string Moniker { get; private set; }

        public EventDelegate OnClose { get; private set; }

        public object[] Arguments { get; private set; }
    }

    /// <summary>
    /// An applet of a page. The host makes a new instance for each request and hands it the user, the
    /// state bag (the same one each time, as a session would) and the values posted with the request.
    /// </summary>
    public class VisualApplet : UserControl
    {
        private IDictionary<string, object> m_state = new Dictionary<string, object>();
        private readonly IDictionary<string, object> m_posted = new Dictionary<string, object>();

        public IAccessUser CurrentUser { get; set; }

        public IDictionary<string, object> State { get { return m_state; } set { m_state = value; } }

        public IDictionary<string, object> PostedValues { get { return m_posted; } }

        /// <summary>
        /// The child applet asked for, which the host opens.
        /// </summary>
        public ChildAppletRequest ChildApplet { get; private set; }

        /// <summary>
        /// The message box text asked for, which the host shows.
        /// </summary>
        public string MessageBoxText { get; private set; }

        /// <summary>
        /// The host starts a request: a first request loads, a postback rebuilds the saved state.
        /// </summary>
        public Result BeginRequest(bool p_bPostBack)
        {
            return p_bPostBack ? RetrieveStateSettings() : InitialLoad();
        }

        /// <summary>
        /// The host ends a request: the applet saves what the next request needs.
        /// </summary>
        public void EndRequest()
        {
            SaveStateSettings();
        }

        /// <summary>
        /// The host closes the applet: its state is dropped.
        /// </summary>
        public void Close()
        {
            CleanUpStateSettings();
        }

        protected virtual Result InitialLoad()
        {
            return Result.Success;
        }

        protected virtual void SaveStateSettings()
        {
        }

        protected virtual Result RetrieveStateSettings()
        {
            return Result.Success;
        }

        protected virtual void CleanUpStateSettings()
        {
        }

        protected void SaveStateValue(string p_sKey, object p_oValue)
        {
            m_state[p_sKey] = p_oValue;
        }

        protected object GetStateValue(string p_sKey)
        {
            object l_oValue;
            return m_state.TryGetValue(p_sKey, out l_oValue) ? l_oValue : null;
        }

        protected T GetStateValue<T>(string p_sKey)
        {
            object l_oValue = GetStateValue(p_sKey);
            return l_oValue is T ? (T)l_oValue : default(T);
        }

        protected void ClearStateValue(string p_sKey)
        {
            m_state.Remove(p_sKey);
        }

        protected object NewComponent(string p_sMoniker, IAccessUser p_user)
        {
            return ServerApplication.NewComponent(p_sMoniker, p_user);
        }

        protected Result CallChildApplet(string p_sMoniker, EventDelegate p_onClose, object[] p_aArguments)
        {
            ChildApplet = new ChildAppletRequest(p_sMoniker, p_onClose, p_aArguments);
            return Result.Success;
        }

        protected Result OpenMessageBox(string p_sText)
        {
            MessageBoxText = p_sText;
            return Result.Success;
        }

        /// <summary>
        /// The posted value whose name contains the ID, or null.
        /// </summary>
        protected object GetControlValueContaining(string p_sId)
        {
            foreach (KeyValuePair<string, object> l_posted in m_posted)
            {
                if (l_posted.Key.Contains(p_sId))
                    return l_posted.Value;
            }
            return null;
        }
    }

    /// <summary>
    /// An applet that shows a view (.ascx) of the MyWelririx folder inside a container.
    /// </summary>
    public abstract class ContainedVisualApplet : VisualApplet
    {
        protected abstract string PageUrl { get; }

        protected string PagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyWelririx"); }
        }

        /// <summary>
        /// Loads the view into the container: each Welririx control of the view that runs at the
        /// server is created with its ID.
        /// </summary>
        protected Result SwapView(string p_sContainerId, string p_sUrl)
        {
            Control l_container = FindControl(p_sContainerId);
            if (l_container == null)
            {
                l_container = new PlaceHolder();
                l_container.ID = p_sContainerId;
                Controls.Add(l_container);
            }
            l_container.Controls.Clear();
            try
            {
                foreach (Match l_tag in Regex.Matches(File.ReadAllText(p_sUrl), "<welririx:(\\w+)[^>]*?\\sid=\"(\\w+)\"[^>]*?runat=\"server\""))
                {
                    Control l_control = (Control)Activator.CreateInstance(typeof(ContainedVisualApplet).Assembly.GetType("Welririx.UI.Web.Controls." + l_tag.Groups[1].Value, true));
                    l_control.ID = l_tag.Groups[2].Value;
                    l_container.Controls.Add(l_control);
                }
            }
            catch (Exception e)
            {
                return new Result(this, 1L, ResultSeverity.Error, e);
            }
            return Result.Success;
        }

        protected T FindControl<T>(string p_sId) where T : Control
        {
            return FindControl(p_sId) as T;
        }

        protected object GetControlValContaining(string p_sId)
        {
            return GetControlValueContaining(p_sId);
        }

        protected T GetControlValContaining<T>(string p_sId)
        {
            object l_oValue = GetControlValueContaining(p_sId);
            return l_oValue is T ? (T)l_oValue : default(T);
        }
    }

    /// <summary>
    /// A dashboard panel where the user edits an item's preferences.
    /// </summary>
    public interface IMyWelririxPreferenceApplet
    {
        Result InitView(MyWelririxItemUserConfig p_config, Dictionary<string, object> p_tempPreferences);

        Result StorePreferences(Dictionary<string, object> p_prefs);
    }

    /// <summary>
    /// A dashboard item's title and refresh rate.
    /// </summary>
    public class MyWelririxItemUserConfig
    {
        public string Title { get; set; }

        public int RefreshRate { get; set; }
    }

    /// <summary>
    /// A menu entry: the host runs the handler of that name with the grid's ID.
    /// </summary>
    public class MenuCommand
    {
        public MenuCommand(string p_sCaption, string p_sHandler)
        {
            Caption = p_sCaption;
            Handler = p_sHandler;
        }

        public string Caption { get; private set; }

        public string Handler { get; private set; }
    }

    public class MenuCommandCollection : List<MenuCommand>
    {
    }
}
