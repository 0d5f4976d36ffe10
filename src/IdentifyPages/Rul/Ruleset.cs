using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DCAppleLib;
using IdentifyPages.Rul.Properties;
using TDCOLib;

namespace IdentifyPages.Rul
{
    /// <summary>
    /// The main Ruleset class.
    /// </summary>
    /// <notes>
    /// DO NOT RENAME THIS CLASS.
    /// </notes>
    public class Ruleset : RulesetBase
    {
        #region Fields

        internal IDCAppInfo _appInfo = null;
        internal IDCOSetup _dcoSetup = null;
        private SettingsControl _sc = null;
        private bool settingsLoaded = false;
        private bool setupLocked = false;
        internal object UIResult = null;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// The ctor.
        /// </summary>
        public Ruleset()
        {
        }

        /// <summary>
        /// The dtor.
        /// </summary>
        ~Ruleset()
        {
            _appInfo = null;
            _dcoSetup = null;
            _sc = null;
            settingsLoaded = false;
            setupLocked = false;
        }

        #endregion // Constructor

        #region RulesetBase Methods

        /// <summary>
        /// Called when [can close rs].
        /// </summary>
        /// <returns></returns>
        public override bool CanCloseRS()
        {
            return _sc == null || _sc.OnCanCloseRS();
        }

        /// <summary>
        /// Settings count as loaded only once the control exists, has no ruleset yet, and both the
        /// app info and setup DCO have arrived; the first call meeting all four binds the control
        /// to this ruleset, later calls only report the flag.
        /// </summary>
        private bool CheckSettingsLoaded()
        {
            if (!settingsLoaded && _sc != null && _sc.Ruleset == null && _appInfo != null && _dcoSetup != null)
            {
                _sc.Ruleset = this;
                settingsLoaded = true;
            }
            return settingsLoaded;
        }

        /// <summary>
        /// Gets the Ruleset DCOMappings XML
        /// </summary>
        /// <param name="strRuleID"></param>
        /// <param name="openEvent"></param>
        /// <returns></returns>
        public override string GetDCOMap(string strRuleID, bool openEvent)
        {
            int ruleID;
            // A rule ID that is not a number or not valid for this event kind yields an empty map
            // rather than an error.
            if (!Int32.TryParse(strRuleID, out ruleID) || !DCOMap_IsValid(ruleID, openEvent)) return "";
            // Rule IDs are 1-based while DCOMAP_SETTINGS is 0-based, so rule "2" reads entry 1.
            return AppString(Consts.DCOMAP_SETTINGS[ruleID - 1], true);
        }

        /// <summary>
        /// Accepts only IDs 1 and 2 for open events and 3 for the close event, and only while they
        /// fall inside DCOMAP_SETTINGS; for example (2, false) is rejected.
        /// </summary>
        private bool DCOMap_IsValid(int ruleID, bool openEvent)
        {
            if (ruleID < 1 || ruleID > Consts.DCOMAP_SETTINGS.Length) return false;
            if ( openEvent && ruleID != 1 && ruleID != 2) return false; // DCOMaps 1/2 are open events (batch/page)
            if (!openEvent && ruleID != 3               ) return false; // DCOMap 3 is the close event (batch)
            return true;
        }

        /// <summary>
        /// Gets the ruleset.
        /// </summary>
        /// <returns></returns>
        public override string GetRuleset()
        {
            // The XML is rebuilt from saved settings, so unsaved edits in the control are not part
            // of the returned ruleset.
            XmlDocument xml = SettingsControlVm.ToRulesetXML_FromSavedSettings(this);
            // Re-parsing through XDocument gives an indented string instead of the single-line
            // OuterXml.
            return System.Xml.Linq.XDocument.Parse(xml.OuterXml).ToString(System.Xml.Linq.SaveOptions.None);
        }

        /// <summary>
        /// Gets the Ruleset control.
        /// </summary>
        /// <returns></returns>
        public override object GetRulesetControl()
        {
            // One control is reused for the life of the ruleset, so edits survive repeated calls.
            _sc = _sc ?? new SettingsControl();
            CheckSettingsLoaded();
            return _sc;
        }

        internal object Result { get { return UIResult; } set { UIResult = value; } }

        /// <summary>
        /// The result after the ShowRuleset method has been invoked.
        /// </summary>
        /// <returns></returns>
        public override object GetUIResult()
        {
            return Result;
        }

        /// <summary>
        /// Called when [get].
        /// </summary>
        /// <param name="strName">Name of the string.</param>
        /// <returns></returns>
        public override object OnGet(string strName)
        {
            return base.OnGet(strName);
        }

        /// <summary>
        /// Determines whether [is setup locked].
        /// </summary>
        /// <returns></returns>
        public bool IsSetupLocked()
        {
            return setupLocked;
        }

        /// <summary>
        /// Called when [new map].
        /// </summary>
        /// <param name="strRuleID">The string rule id.</param>
        /// <param name="oValue">The o value.</param>
        /// <param name="openEvent">If true, open event. If false, close.</param>
        public override void OnNewDCOMap(string strRuleID, string oValue, bool openEvent)
        {
            int ruleID = -1;
            // Blank values and invalid IDs are dropped before anything is stored, so a bad call
            // changes neither the app data nor the view model.
            if (String.IsNullOrWhiteSpace(oValue) || !Int32.TryParse(strRuleID, out ruleID) || !DCOMap_IsValid(ruleID, openEvent)) return;

            // The value is stored even when the control is not loaded yet; the view model is only
            // updated when it exists.
            AppData(Consts.DCOMAP_SETTINGS[ruleID - 1], oValue);

            SettingsControlVm scvm = CheckSettingsLoaded() ? (SettingsControlVm)_sc.DataContext : null;
            if (scvm == null) return;
            switch (ruleID)
            {
                case 1: scvm.Adv_DCOMap_Batch_Open = oValue; break;
                case 2: scvm.Adv_DCOMap_Page_Open = oValue; break;
                case 3: scvm.Adv_DCOMap_Batch_Close = oValue; break;
                default: break;
            }
        }

        /// <summary>
        /// Called when [set].
        /// </summary>
        /// <param name="strName">Name of the string.</param>
        /// <param name="oValue">The o value.</param>
        public override void OnSet(string strName, object oValue)
        {
            base.OnSet(strName, oValue);
            switch (strName)
            {
                case "Application":
                    // Values of another type are ignored and the previous app info is kept.
                    if (oValue != null && oValue is IDCAppInfo) _appInfo = oValue as IDCAppInfo;
                    CheckSettingsLoaded();
                    break;

                case "Close":
                    // Reloading on close discards unsaved edits in the control and shows the
                    // stored settings again.
                    if(CheckSettingsLoaded()) _sc.Load();
                    break;

                case "DCOLocked":
                    setupLocked = true;
                    break;

                case "DCOLocking":
                    setupLocked = true;
                    if (_sc != null)
                    {
                        // While the setup is being locked, the control is given no setup DCO.
                        _dcoSetup = null;
                        _sc.RefreshSetupDCO(_dcoSetup);
                    }
                    break;

                case "DCOUnlocked":
                    setupLocked = false;
                    break;

                case "Save":
                    if (_sc != null) _sc.SaveClick(null, null);
                    break;

                case "SetupDCO":
                    if (oValue != null && oValue is IDCOSetup) _dcoSetup = oValue as IDCOSetup;
                    // A null value clears the control's setup DCO, but _dcoSetup itself keeps its
                    // previous object.
                    if (CheckSettingsLoaded()) _sc.RefreshSetupDCO(oValue == null ? null : _dcoSetup);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the ruleset.
        /// </summary>
        /// <returns></returns>
        public override int ShowRuleset()
        {
            Frame ruleSetWindow = new Frame(this);

            bool? result = ruleSetWindow.ShowDialog();
            // A dialog that closes with true gives 1; false or no result gives 2.
            return result.HasValue && result.Value == true ? 1
                                                           : 2;
        }

        #endregion // RulesetBase Methods
    }
}
