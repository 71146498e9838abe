/*
 * Provides base and concrete applets for editing the preferences of a delinquency dashboard item.
 * InitView takes the item's config and a dictionary of pending preferences, then loads the user
 * control at PageUrl. InitialLoad fills the title, refresh rate, view dropdown and filter boxes,
 * and it uses pending values before the user's saved preferences. The state methods carry both
 * objects across requests under fixed keys. StorePreferences copies the current control values
 * into the dictionary it is given.
 */
using System;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System.Collections.Generic;

namespace Welririx.Billing
{
    public abstract class EditMyWelririxDelinquencyBaseApplet : ContainedVisualApplet, IMyWelririxPreferenceApplet
    {
        private const string ViewDropDown = "ddbViewSetting";

        private MyWelririxItemUserConfig _config;
        protected Dictionary<string, object> _tempPreferences;

        public abstract string PreferenceView { get; }

        /// <summary>
        /// Needs _config and _tempPreferences already set by InitView or RetrieveStateSettings; if
        /// either is null, the lines below throw.
        /// </summary>
        protected override Result InitialLoad()
        {
            ((EditBox)FindControl("eb_DashboardTitle")).Text = _config.Title;
            ((EditBox)FindControl("eb_DashboardRefresh")).Text = _config.RefreshRate.ToString();

            DropDownBox ddb = FindControl<DropDownBox>(ViewDropDown);
            if (ddb != null)
            {
                // A pending value in _tempPreferences wins over the saved user preference; when
                // neither exists the dropdown keeps its default selection.
                if (_tempPreferences.ContainsKey(PreferenceView))
                    ddb.SelectedValue = _tempPreferences[PreferenceView].ToString();
                else if (CurrentUser.Preferences.Get(PreferenceView) != null)
                    ddb.SelectedValue = CurrentUser.Preferences.Get(PreferenceView).ToString();
            }

            return base.InitialLoad();
        }

        #region IMyWelririxPreferenceApplet implementation
        /// <summary>
        /// Keeps the caller's config and dictionary objects themselves; InitialLoad reads them and
        /// SaveStateSettings persists them.
        /// </summary>
        public Result InitView(MyWelririxItemUserConfig config, Dictionary<string, object> tempPreferences)
        {
            _config = config;
            _tempPreferences = tempPreferences;

            // PageUrl is supplied by each subclass, so this loads the subclass's own user control
            // into UserControlContainer1.
            return SwapView("UserControlContainer1", PageUrl);
        }
        #endregion

        //save any values the user has typed in
        protected override void SaveStateSettings()
        {
            SaveStateValue("dashboardConfig", _config);
            SaveStateValue("temppref", _tempPreferences);
            base.SaveStateSettings();
        }

        //rebuild any required state
        protected override Result RetrieveStateSettings()
        {
            // These keys must match the ones written in SaveStateSettings and cleared in
            // CleanUpStateSettings, or the state comes back null.
            _config = (MyWelririxItemUserConfig)GetStateValue("dashboardConfig");
            _tempPreferences = GetStateValue<Dictionary<string, object>>("temppref");
            return base.RetrieveStateSettings();
        }

        protected override void CleanUpStateSettings()
        {
            ClearStateValue("dashboardConfig");
            ClearStateValue("temppref");
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Only a non-null dropdown value is written, added or overwritten under PreferenceView; a
        /// null value leaves any existing entry in prefs unchanged.
        /// </summary>
        public virtual Result StorePreferences(Dictionary<string, object> prefs)
        {
            string selectedView = GetControlValContaining<string>(ViewDropDown);
            if (selectedView != null)
                if (prefs.ContainsKey(PreferenceView))
                    prefs[PreferenceView] = selectedView;
                else
                    prefs.Add(PreferenceView, selectedView);

            return Result.Success;
        }
    }

    public class EditMyWelririxDelinquencyApplet : EditMyWelririxDelinquencyBaseApplet
    {
        /// <summary>
        /// Preference keys shared by InitialLoadEditBox on the read side and
        /// StorePreferenceForControl on the write side, each paired with one edit box ID.
        /// </summary>
        public static string ManageDelinquencyPreferenceView = "MyWelririxManageDelinquencyViewSettings";
        public static string ManageDelinquencyScheme = "MyWelririxManageDelinquencyScheme";
        public static string ManageDelinquencyMilestone = "MyWelririxManageDelinquencyMilestone";
        public static string ManageDelinquencyClass = "MyWelririxManageDelinquencyClass";
        public static string ManageDelinquencyCycle = "MyWelririxManageDelinquencyCycle";
        public static string ManageDelinquencyBalanceFrom = "MyWelririxManageDelinquencyBalanceFrom";
        public static string ManageDelinquencyBalanceTo = "MyWelririxManageDelinquencyBalanceTo";


        public override string PreferenceView { get { return ManageDelinquencyPreferenceView; } }

        protected override string PageUrl { get { return PagePath + "/EditMyWelririxDelinquencyPrefs.ascx"; } }

        protected override Result InitialLoad()
        {

            // Blanks a balance bound unless it parses as a decimal greater than zero: "250.50" is
            // kept, while "0", "-10" and "abc" all become "".
            Func<string, string> fixBalanceFilters = x =>
            {
                decimal r;
                if (decimal.TryParse(x, out r))
                    if (r > 0)
                        return x;

                return "";
            };

            InitialLoadEditBox("ebScheme", ManageDelinquencyScheme, null);
            InitialLoadEditBox("ebMilestone", ManageDelinquencyMilestone, null);
            InitialLoadEditBox("ebClass", ManageDelinquencyClass, null);
            InitialLoadEditBox("ebCycle", ManageDelinquencyCycle, null);
            InitialLoadEditBox("ebBalanceFrom", ManageDelinquencyBalanceFrom, fixBalanceFilters);
            InitialLoadEditBox("ebBalanceTo", ManageDelinquencyBalanceTo, fixBalanceFilters);
            

            // Runs after the filter boxes are filled; the base then sets the title, refresh rate
            // and view dropdown.
            return base.InitialLoad();
        }

        /// <summary>
        /// Uses the same precedence as the base: the pending value first, then the saved
        /// preference, otherwise the box is left as it is. A null modifier passes the text through
        /// unchanged.
        /// </summary>
        private void InitialLoadEditBox(string editBoxId, string preferenceIdentifier, Func<string, string> modifier)
        {
            if (modifier == null)
                modifier = x => x;

            EditBox eb = FindControl<EditBox>(editBoxId);

            if (eb != null)
                if (_tempPreferences.ContainsKey(preferenceIdentifier))
                    eb.Text = modifier(_tempPreferences[preferenceIdentifier].ToString());
                else if (CurrentUser.Preferences.Get(preferenceIdentifier) != null)
                    eb.Text = modifier(CurrentUser.Preferences.Get(preferenceIdentifier).ToString());
        }

        /// <summary>
        /// Writes the six filter values before the base adds the view selection, so one call fills
        /// prefs with the filters and the view setting together.
        /// </summary>
        public override Result StorePreferences(Dictionary<string, object> prefs)
        {
            StorePreferenceForControl(prefs, "ebScheme", ManageDelinquencyScheme);
            StorePreferenceForControl(prefs, "ebMilestone", ManageDelinquencyMilestone);
            StorePreferenceForControl(prefs, "ebClass", ManageDelinquencyClass);
            StorePreferenceForControl(prefs, "ebCycle", ManageDelinquencyCycle);
            StorePreferenceForControl(prefs, "ebBalanceFrom", ManageDelinquencyBalanceFrom);
            StorePreferenceForControl(prefs, "ebBalanceTo", ManageDelinquencyBalanceTo);

            return base.StorePreferences(prefs);
        }

        private void StorePreferenceForControl(Dictionary<string, object> prefs, string controlId, string preferenceIdentifier)
        {
            // The balance values are stored as typed, without the positive-decimal check that
            // InitialLoad applies when reading them back.
            string selectedValue = Converter.CastToString(GetControlValContaining(controlId));

            if (selectedValue != null)
                if (prefs.ContainsKey(preferenceIdentifier))
                    prefs[preferenceIdentifier] = selectedValue;
                else
                    prefs.Add(preferenceIdentifier, selectedValue);
        }
    }
}
