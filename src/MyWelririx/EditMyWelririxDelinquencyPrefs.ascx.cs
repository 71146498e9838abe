using System;
using Welririx.Core;
using Welririx.Core.Prefs;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.MyWelririx
{
    /// <summary>
    /// Code-behind for the settings panel. The base applet finds its edit boxes by the IDs
    /// eb_DashboardTitle and eb_DashboardRefresh, so these fields and the markup must keep those
    /// IDs.
    /// </summary>
    public abstract class EditMyWelririxDelinquencyPrefs : System.Web.UI.UserControl
    {
        protected Welririx.UI.Web.Controls.EditBox eb_DashboardTitle;
        protected Welririx.UI.Web.Controls.ColorSelector BkColor;
        protected Welririx.UI.Web.Controls.Label BkColorLabel;
        protected Welririx.UI.Web.Controls.EditBox eb_DashboardRefresh;

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so Page_Load is attached before the Load
            // event can fire.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
        private void Page_Load(object sender, System.EventArgs e)
        {
            
        }
    }
}
