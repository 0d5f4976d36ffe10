/*
 * Holds every option of the Identify Pages rule as a bindable property. Values come from built-in
 * defaults and Properties.Settings, then from the name/value strings in a Ruleset, and are written
 * back to it. Load, Save, SettingsHaveChangedEx and RefreshAll walk the public instance properties
 * by reflection, so a new public property is picked up by them unless its name starts with Misc_.
 * Barcode options are also written into the setup DCO: batch-level variables while editing, and
 * per-page variables on Save. ToRulesetXML fills a resource template to produce the rule XML. The
 * host calls Load and then SettingsLoaded before edits count as changes.
 */
using DCAppleLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using TDCOLib;

namespace IdentifyPages.Rul {
    /// <summary>
    /// Implements INotifyPropertyChanged for binding. Instances built with bSilent true act as
    /// comparison or rendering copies: they raise no notifications and never fire ruleset events.
    /// </summary>
    public class SettingsControlVm : INotifyPropertyChanged {
        #region Constructor

        /// <summary>
        /// Creates a non-silent instance, so edits raise binding notifications and the ruleset's
        /// Updated event.
        /// </summary>
        public SettingsControlVm(IDCAppInfo appInfo, IDCOSetup dcoSetup, Ruleset ruleset) : this(appInfo, dcoSetup, ruleset, false) {
        }

        /// <summary>
        /// Looks up a default in Properties.Settings.Default, using the name of the property in the
        /// lambda as the setting key. Each Adv_ property therefore needs a same-named setting of
        /// matching type.
        /// </summary>
        private delegate T DefaultSettingValueDelegate<T>(Expression<Func<T>> expression);
        /// <summary>
        /// The cast unboxes the stored object, so a setting whose stored type is not bool throws
        /// InvalidCastException here. The char and int readers below work the same way.
        /// </summary>
        private DefaultSettingValueDelegate<bool> DefaultSettingValueBool = (expr) => {
            string propName = PropNameToString<bool>(expr);
            return (bool)Properties.Settings.Default[propName];
        };
        private DefaultSettingValueDelegate<char> DefaultSettingValueChar = (expr) => {
            string propName = PropNameToString<char>(expr);
            return (char)Properties.Settings.Default[propName];
        };
        private DefaultSettingValueDelegate<int> DefaultSettingValueInt = (expr) => {
            string propName = PropNameToString<int>(expr);
            return (int)Properties.Settings.Default[propName];
        };
        /// <summary>
        /// Strings go through ToString rather than a cast, so a setting of any stored type is
        /// accepted.
        /// </summary>
        private DefaultSettingValueDelegate<string> DefaultSettingValueString = (expr) => {
            string propName = PropNameToString<string>(expr);
            return Properties.Settings.Default[propName].ToString();
        };

        /// <summary>
        /// If any argument is null, the constructor returns after storing bSilent. Fields then keep
        /// their initializers and _ruleset stays null, which makes Save return at once. Otherwise
        /// Default runs before Misc_SetupDCO is assigned, so the setter's RefreshAll reports
        /// default values. Because _dcoSetup is still null at that point, the setter's
        /// same-reference check does not skip this first assignment.
        /// </summary>
        public SettingsControlVm(IDCAppInfo appInfo, IDCOSetup dcoSetup, Ruleset ruleset, bool bSilent) : base() {
            _bSilent = bSilent;
            if(appInfo == null || dcoSetup == null || ruleset == null) {
                return;
            }
            _dcAppInfo = appInfo;
            _ruleset = ruleset;
            Default();
            Misc_SetupDCO = dcoSetup;
        }

        /// <summary>
        /// Save and ToRulesetXML_FromSavedSettings force a garbage collection and wait for pending
        /// finalizers after dropping their reference to a copy of this class.
        /// </summary>
        ~SettingsControlVm() {
            _bcDCOSettingsHaveChanged = false;
            _bSilent = true;
            _cachedSetupDCO = null;
            _dcAppInfo = null;
            _dcoSetup = null;
            _ruleset = null;
            _scvmOrig = null;
            _settingsHaveChanged = false;
            _settingsLoaded = false;
            _settingsRefreshing = false;
            PropertyChanged = null;
        }

        #endregion // Constructor

        #region Member Variables

        // Non-property member variables used to hold the current state used by the UI.
        private IDCAppInfo _dcAppInfo;
        /// <summary>
        /// _barcodeEnabled, _bc_RegEx, _bc_Types and _bc_Mappings back properties whose setters,
        /// after SettingsLoaded, also rewrite the batch barcode variables in the setup DCO.
        /// _bc_Confidence and _bc_Orientation only raise notifications.
        /// </summary>
        private bool _barcodeEnabled;
        private bool _blankEnabled;
        private int _bc_Confidence;
        private ObservableCollection<BarcodeMapping> _bc_Mappings = new ObservableCollection<BarcodeMapping>();
        private int _bc_Orientation;
        private bool _bc_RegEx;
        /// <summary>
        /// Bit mask built by adding the Misc_BarcodeTypes values of the selected types. 0 means
        /// only the first list entry is selected.
        /// </summary>
        private int _bc_Types;
        private string _blank_PageType;
        private PageSide _blank_Side;
        private int _blank_SizeBytes;
        /// <summary>
        /// Set when barcode settings change after SettingsLoaded. Save writes per-page barcode
        /// variables into the setup file only while this is true, then clears it.
        /// </summary>
        private bool _bcDCOSettingsHaveChanged;
        /// <summary>
        /// When true, RaisePropertyChanged and RefreshAll return at once, and SettingsChanged never
        /// fires the ruleset's Updated event.
        /// </summary>
        private bool _bSilent;
        private bool _ccEnabled;
        private string _cc_KB;
        private string _cc_Language;
        private double _cc_ProblemValue;
        private bool _cc_UpdateKB;
        private string _cc_URL;
        /// <summary>
        /// Parsed copy of the setup DCO's XML, rebuilt whenever Misc_SetupDCO receives a new
        /// object. Misc_PageTypes reads page types from it.
        /// </summary>
        private XmlDocument _cachedSetupDCO;
        private bool _fp_AnalyzeImage;
        private string _fp_ApplicationID;
        private bool _fp_CreateNew;
        private string _fp_DefaultNewPageType;
        /// <summary>
        /// Assigned only in Default. FP_Directory has no setter, so Load skips it as not writable,
        /// while Save still writes it out.
        /// </summary>
        private string _fp_Directory;
        private bool _fp_PreserveOrigPageType;
        private double _fp_ProblemValue;
        /// <summary>
        /// Start and end of the fingerprint search area. Their setters keep the start at least 0.01
        /// below the end.
        /// </summary>
        private double _fp_SearchArea1;
        private double _fp_SearchArea2;
        private string _fp_URL;
        private bool _fpEnabled;
        private bool _keywordEnabled;
        private ObservableCollection<KeywordMapping> _keyword_Mappings = new ObservableCollection<KeywordMapping>();
        private bool _lastType_DefaultEnabled;
        private string _lastType_DefaultType;
        private bool _lastType_DefaultUntilSeparator;
        private bool _lastType_IgnorePageEnabled;
        private string _lastType_IgnorePageType;
        private bool _lastTypeEnabled;
        /// <summary>
        /// Unlike the other two mapping collections this field has no initializer, so it stays null
        /// until Default runs.
        /// </summary>
        private ObservableCollection<PageTypeMapping> _lastType_Mappings;
        private string _miscErrorMsg = "";
        private bool _recogEnabled;
        private bool _recog_FullEnabled;
        private bool _recog_RotateImage;
        private double _recog_Area;
        private bool _scanSrcEnabled;
        private string _scanSrc_MainPageType;
        private string _scanSrc_TrailingPageType;
        /// <summary>
        /// Set by SettingsChanged on the first edit, so the Updated event fires once per run of
        /// edits. Load and Save clear it.
        /// </summary>
        private bool _settingsHaveChanged;
        /// <summary>
        /// False until the host calls SettingsLoaded. While false, setters neither mark changes nor
        /// touch the setup DCO, which lets Load assign every property without side effects.
        /// </summary>
        private bool _settingsLoaded;
        /// <summary>
        /// True only while RefreshAll re-raises every property, so those notifications are not
        /// taken for edits.
        /// </summary>
        private bool _settingsRefreshing;
        private Ruleset _ruleset;
        /// <summary>
        /// Silent copy loaded from the ruleset, which SettingsHaveChangedEx compares against. Save
        /// sets it to null so the next comparison reloads the newly saved values.
        /// </summary>
        private SettingsControlVm _scvmOrig;

        // Non-property convenience variables.
        private static readonly PropertyInfo[] properties = typeof(SettingsControlVm).GetProperties(BindingFlags.Instance | BindingFlags.Public);
        /// <summary>
        /// Used by LoadSetting to find a single property by name.
        /// </summary>
        private static readonly Type MODEL_TYPE = typeof(SettingsControlVm);
        /// <summary>
        /// These three collection types get their own parsing, formatting and comparison in Load,
        /// Save and SettingsHaveChangedEx. Every other property goes through Convert.ChangeType and
        /// ToString.
        /// </summary>
        private static readonly Type BC_MAPPINGS_TYPE = typeof(ObservableCollection<BarcodeMapping>);
        private static readonly Type KEYWORD_MAPPINGS_TYPE = typeof(ObservableCollection<KeywordMapping>);
        private static readonly Type LAST_PAGE_MAPPINGS_TYPE = typeof(ObservableCollection<PageTypeMapping>);

        // Advanced settings whose defaults are read from the Properties.Settings.
        private bool _adv_BC_CaseSensitive;
        /// <summary>
        /// Delimiters of the saved barcode mappings string. DelimMappings separates rows, and
        /// DelimBarcodes separates a barcode from its page type within a row.
        /// </summary>
        private char _adv_BC_DelimBarcodes;
        private char _adv_BC_DelimMappings;
        /// <summary>
        /// The batch and page DCO map strings are passed unchanged into the rule template by
        /// ToRulesetXML.
        /// </summary>
        private string _adv_DCOMap_BOpen;
        private string _adv_DCOMap_BClose;
        private string _adv_DCOMap_POpen;
        private bool _adv_FP_BlackFP;
        private int _adv_FP_MaxOffset;
        private int _adv_FP_UploadFailure;
        private bool _adv_Recog_OCRS_ContinueOnFailureRetry;
        private int _adv_Recog_OCRS_Timeout_DCOProcessor1;
        private int _adv_Recog_OCRS_Timeout_DCOProcessor2;
        private int _adv_Recog_OCRS_Timeout_Engine1;
        private int _adv_Recog_OCRS_Timeout_Engine2;
        private string _adv_ScanSrc_SkipJobs;
        private string _adv_ScanSrc_Var;

        #endregion // Member Variables

        #region Nested Classes

        /// <summary>
        /// Load parses this enum from its saved name with Enum.Parse and Save writes the name, so
        /// renaming a member stops old saved values from loading. ToRulesetXML maps All, Odd and
        /// Even to 0, 1 and 2.
        /// </summary>
        public enum PageSide {
            All,
            Odd,
            Even
        }

        /// <summary>
        /// One row of the barcode table. SettingsHaveChangedEx compares tables through
        /// SequenceEqual, which uses this Equals.
        /// </summary>
        public class BarcodeMapping : INotifyPropertyChanged {
            private static readonly Type BARCODE_MAPPING_TYPE = typeof(BarcodeMapping);
            /// <summary>
            /// Static and public, so all rows share it. Load sets it to Adv_BC_DelimBarcodes so
            /// that ToString produces rows that Load can split again.
            /// </summary>
            public static char KEY_VALUE_SEPARATOR = '=';
            private string _barcodeValue;
            private string _pageType;

            /// <summary>
            /// A new row maps an empty barcode to page type Other. Save and SaveDCOBarcode skip
            /// rows whose barcode is blank.
            /// </summary>
            public BarcodeMapping() : this("", "Other") {
            }

            public BarcodeMapping(string barcode) : this(barcode, "Other") {
            }

            public BarcodeMapping(string barcode, string page) {
                _barcodeValue = barcode;
                _pageType = page;
            }

            public string Barcode {
                get { return _barcodeValue; }
                set {
                    _barcodeValue = value;
                    NotifyPropertyChanged(PropNameToString(() => Barcode));
                }
            }

            public override bool Equals(object obj) {
                // Exact type matching means an object of a derived class never equals a
                // BarcodeMapping.
                if(null == obj || null == obj.GetType() || BARCODE_MAPPING_TYPE != obj.GetType()) {
                    return false;
                }
                BarcodeMapping tmp = (BarcodeMapping)obj;
                return Barcode == tmp.Barcode && Page == tmp.Page;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string info) {
                if(null != PropertyChanged) {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }

            public string Page {
                get { return _pageType; }
                set {
                    _pageType = value;
                    NotifyPropertyChanged(PropNameToString(() => Page));
                }
            }

            /// <summary>
            /// Example: barcode 123 and page Invoice with separator '=' give 123=Invoice. Save
            /// writes this row format and Load reads it.
            /// </summary>
            public override string ToString() {
                return string.Format("{0}{1}{2}", _barcodeValue, KEY_VALUE_SEPARATOR, _pageType);
            }
        } // BarcodeMapping

        /// <summary>
        /// One row of the keyword table. Save stores it as a Mapping element with Keyword and
        /// PageType children, and ToRulesetXML_Keyword groups rows by page type.
        /// </summary>
        public class KeywordMapping : INotifyPropertyChanged {
            private static readonly Type KEYWORD_MAPPING_TYPE = typeof(KeywordMapping);
            public static char KEY_VALUE_SEPARATOR = '=';
            private string _keyword;
            private string _pageType;

            public KeywordMapping() : this("", "Other") {
            }

            public KeywordMapping(string keyword) : this(keyword, "Other") {
            }

            public KeywordMapping(string keyword, string page) {
                _keyword = keyword;
                _pageType = page;
            }

            public string Keyword {
                get { return _keyword; }
                set {
                    _keyword = value;
                    NotifyPropertyChanged(PropNameToString(() => Keyword));
                }
            }

            /// <summary>
            /// Same exact-type rule as BarcodeMapping.Equals. SettingsHaveChangedEx uses it when
            /// comparing keyword tables.
            /// </summary>
            public override bool Equals(object obj) {
                if(null == obj || null == obj.GetType() || KEYWORD_MAPPING_TYPE != obj.GetType()) {
                    return false;
                }
                KeywordMapping tmp = (KeywordMapping)obj;
                return Keyword == tmp.Keyword && PageType == tmp.PageType;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string info) {
                if(null != PropertyChanged) {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }

            public string PageType {
                get { return _pageType; }
                set {
                    _pageType = value;
                    NotifyPropertyChanged(PropNameToString(() => PageType));
                }
            }

            public override string ToString() {
                return string.Format("{0}{1}{2}", _keyword, KEY_VALUE_SEPARATOR, _pageType);
            }
        } // KeywordMapping

        /// <summary>
        /// One row of the last-page-type table, pairing LastType with PageType. Save stores it as a
        /// Mapping element with LastType and PageType children.
        /// </summary>
        public class PageTypeMapping : INotifyPropertyChanged {
            private static readonly Type PAGE_TYPE_MAPPING_TYPE = typeof(PageTypeMapping);
            private string _lastType;
            private string _pageType;

            /// <summary>
            /// A new row sets both sides to Other.
            /// </summary>
            public PageTypeMapping() : this("Other", "Other") {
            }

            public PageTypeMapping(string lastType) : this(lastType, "Other") {
            }

            public PageTypeMapping(string lastType, string pageType) {
                _lastType = lastType;
                _pageType = pageType;
            }

            public override bool Equals(object compareTo) {
                if(null == compareTo || null == compareTo.GetType() || PAGE_TYPE_MAPPING_TYPE != compareTo.GetType()) {
                    return false;
                }
                PageTypeMapping tmp = (PageTypeMapping)compareTo;
                return LastType == tmp.LastType && PageType == tmp.PageType;
            }

            public string LastType {
                get { return _lastType; }
                set {
                    _lastType = value;
                    NotifyPropertyChanged(PropNameToString(() => LastType));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string info) {
                if(null != PropertyChanged) {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }

            public string PageType {
                get { return _pageType; }
                set {
                    _pageType = value;
                    NotifyPropertyChanged(PropNameToString(() => PageType));
                }
            }

            /// <summary>
            /// Uses =&gt; as its separator. Nothing in this class parses this text back.
            /// </summary>
            public override string ToString() {
                return string.Format("{0}=>{1}", _lastType, _pageType);
            }
        } // PageTypeMapping

        #endregion // Nested Classes

        #region Public Properties

        // Properties belonging to the Identify Pages rule.
        #region Rule Properties

        public event PropertyChangedEventHandler PropertyChanged;

        #region Barcode Confidence

        /// <summary>
        /// Like BC_RegEx and BC_Types, this setter compares before assigning. Setting the same
        /// value again neither notifies nor rewrites the setup DCO.
        /// </summary>
        public bool BC_IsEnabled {
            get { return _barcodeEnabled; }
            set {
                if(_barcodeEnabled != value) {
                    _barcodeEnabled = value;
                    if(_settingsLoaded) {
                        _bcDCOSettingsHaveChanged = true;
                        SaveDCOBarcode();
                    }
                    RaisePropertyChanged(() => BC_IsEnabled);
                }
            }
        } // BC_IsEnabled

        /// <summary>
        /// A null assignment is ignored, so a binding cannot clear the collection. After
        /// SettingsLoaded, a replacement collection also rewrites the batch barcode variables in
        /// the setup DCO.
        /// </summary>
        public ObservableCollection<BarcodeMapping> BC_Mappings {
            get { return _bc_Mappings; }
            set {
                if(null == value) {
                    return;
                }
                _bc_Mappings = value;
                if(_settingsLoaded) {
                    _bcDCOSettingsHaveChanged = true;
                    SaveDCOBarcode();
                }
                RaisePropertyChanged(() => BC_Mappings);
            }
        } // BC_Mappings

        /// <summary>
        /// No equality check here: every assignment raises a notification, which after
        /// SettingsLoaded counts as an edit.
        /// </summary>
        public int BC_Orientation {
            get { return _bc_Orientation; }
            set {
                _bc_Orientation = value;
                RaisePropertyChanged(() => BC_Orientation);
            }
        } // BC_Orientation

        public bool BC_RegEx {
            get { return _bc_RegEx; }
            set {
                if(_bc_RegEx != value) {
                    _bc_RegEx = value;
                    if(_settingsLoaded) {
                        _bcDCOSettingsHaveChanged = true;
                        SaveDCOBarcode();
                    }
                    RaisePropertyChanged(() => BC_RegEx);
                }
            }
        } // BC_RegEx

        public int BC_ReqConfidence {
            get { return _bc_Confidence; }
            set {
                _bc_Confidence = value;
                RaisePropertyChanged(() => BC_ReqConfidence);
            }
        } // BC_ReqConfidence

        /// <summary>
        /// Syncs the barcode type list box with the BC_Types bit mask. With loadSettingsToUI true,
        /// item 0 is selected only when the mask is 0, and any other item is selected when all of
        /// its bits are set. With false, the mask is cleared and rebuilt by adding each selected
        /// item's value through the BC_Types setter; for example, items 1 and 3 selected add 1 and
        /// 4, giving 5. Item i is matched to the i-th key of _miscBarcodeTypes, so
        /// Misc_BarcodeTypes must already be built and shown in the same order.
        /// </summary>
        public void BC_Selection(ItemContainerGenerator icg, bool loadSettingsToUI) {
            if(null == icg) {
                return;
            }
            // Assigning the field bypasses the setter, so clearing the mask neither notifies nor
            // touches the setup DCO; the += calls below go through the setter.
            _bc_Types = loadSettingsToUI ? _bc_Types : 0;
            ReadOnlyCollection<object> icgItems = icg.Items;
            for(int i = 0; i < icgItems.Count; ++i) {
                ListBoxItem lbi = icg.ContainerFromIndex(i) as ListBoxItem;
                int barType = _miscBarcodeTypes[_miscBarcodeTypes.Keys.ElementAt(i)];
                bool isSelected = lbi.IsSelected;
                if(loadSettingsToUI) {
                    // Item 0 has value 0 in Misc_BarcodeTypes, so its selection follows an empty
                    // mask rather than a bit.
                    if(0 == i) {
                        lbi.IsSelected = (0 == _bc_Types);
                    } else {
                        lbi.IsSelected = (_bc_Types & barType) == barType;
                    }
                } else if(isSelected) {
                    BC_Types += barType;
                }
            }
        } // BC_Selection

        public int BC_Types {
            get { return _bc_Types; }
            set {
                if(_bc_Types != value) {
                    _bc_Types = value;
                    if(_settingsLoaded) {
                        _bcDCOSettingsHaveChanged = true;
                        SaveDCOBarcode();
                    }
                    RaisePropertyChanged(() => BC_Types);
                }
            }
        } // BC_Types

        #endregion // Barcode Confidence

        #region Blank Page Detection

        public bool Blank_IsEnabled {
            get { return _blankEnabled; }
            set {
                _blankEnabled = value;
                RaisePropertyChanged(() => Blank_IsEnabled);
            }
        } // Blank_IsEnabled

        public string Blank_PageType {
            get { return _blank_PageType; }
            set {
                _blank_PageType = value;
                RaisePropertyChanged(() => Blank_PageType);
            }
        } // Blank_PageType

        public PageSide Blank_Side {
            get { return _blank_Side; }
            set {
                if(_blank_Side != value) {
                    _blank_Side = value;
                    RaisePropertyChanged(() => Blank_Side);
                }
            }
        } // Blank_Side

        public int Blank_SizeBytes {
            get { return _blank_SizeBytes; }
            set {
                _blank_SizeBytes = value;
                RaisePropertyChanged(() => Blank_SizeBytes);
            }
        } // Blank_SizeBytes

        #endregion // Blank Page Detection

        #region Content Classification

        public bool CC_IsEnabled {
            get { return _ccEnabled; }
            set {
                _ccEnabled = value;
                RaisePropertyChanged(() => CC_IsEnabled);
            }
        } // CC_IsEnabled

        public string CC_KB {
            get { return _cc_KB; }
            set {
                _cc_KB = value;
                RaisePropertyChanged(() => CC_KB);
            }
        } // CC_KB

        public string CC_Language {
            get { return _cc_Language; }
            set {
                _cc_Language = value;
                RaisePropertyChanged(() => CC_Language);
            }
        } // CC_Language

        /// <summary>
        /// Rounded to two decimals, so 0.756 is stored as 0.76. FP_ProblemValue and Recog_Area
        /// round the same way.
        /// </summary>
        public double CC_ProblemValue {
            get { return _cc_ProblemValue; }
            set {
                _cc_ProblemValue = Math.Round(value, 2);
                RaisePropertyChanged(() => CC_ProblemValue);
            }
        } // CC_ProblemValue

        public bool CC_UpdateKB {
            get { return _cc_UpdateKB; }
            set {
                _cc_UpdateKB = value;
                RaisePropertyChanged(() => CC_UpdateKB);
            }
        } // CC_UpdateKB

        public string CC_URL {
            get { return _cc_URL; }
            set {
                _cc_URL = value;
                RaisePropertyChanged(() => CC_URL);
            }
        } // CC_URL

        #endregion // Content Classification

        #region Fingerprinting

        public bool FP_AnalyzeImage {
            get { return _fp_AnalyzeImage; }
            set {
                if(_fp_AnalyzeImage != value) {
                    _fp_AnalyzeImage = value;
                    RaisePropertyChanged(() => FP_AnalyzeImage);
                }
            }
        } // FP_AnalyzeImage

        public string FP_Application {
            get { return _fp_ApplicationID; }
            set {
                _fp_ApplicationID = value;
                RaisePropertyChanged(() => FP_Application);
            }
        } // FP_Application

        public bool FP_CreateNew {
            get { return _fp_CreateNew; }
            set {
                _fp_CreateNew = value;
                RaisePropertyChanged(() => FP_CreateNew);
            }
        } // FP_CreateNew

        public string FP_DefaultNewType {
            get { return _fp_DefaultNewPageType; }
            set {
                _fp_DefaultNewPageType = value;
                RaisePropertyChanged(() => FP_DefaultNewType);
            }
        } // FP_DefaultNewType

        /// <summary>
        /// Read-only. Its value comes from the application's fingerprint key, read in Default.
        /// </summary>
        public string FP_Directory {
            get { return _fp_Directory; }
        } // FP_Directory

        public bool FP_IsEnabled {
            get { return _fpEnabled; }
            set {
                _fpEnabled = value;
                RaisePropertyChanged(() => FP_IsEnabled);
            }
        } // FP_IsEnabled

        public bool FP_PreserveOrigPageType {
            get { return _fp_PreserveOrigPageType; }
            set {
                _fp_PreserveOrigPageType = value;
                RaisePropertyChanged(() => FP_PreserveOrigPageType);
            }
        } // FP_PreserveOrigPageType

        public double FP_ProblemValue {
            get { return _fp_ProblemValue; }
            set {
                _fp_ProblemValue = Math.Round(value, 2);
                RaisePropertyChanged(() => FP_ProblemValue);
            }
        } // FP_ProblemValue

        public double FP_SearchAreaBegin {
            get { return _fp_SearchArea1; }
            set {
                // Clamped below the current end, then rounded. Example: with end 0.3, assigning
                // 0.5 stores 0.29. For this reason Load sets FP_SearchAreaEnd before its
                // reflection loop, so a saved start above the default end is not clipped.
                _fp_SearchArea1 = Math.Round(Math.Min(value, FP_SearchAreaEnd - 0.01), 2);
                RaisePropertyChanged(() => FP_SearchAreaBegin);
            }
        } // FP_SearchAreaBegin

        public double FP_SearchAreaEnd {
            get { return _fp_SearchArea2; }
            set {
                // Mirrors the start's clamp. Example: with start 0.1, assigning 0.05 stores 0.11.
                _fp_SearchArea2 = Math.Round(Math.Max(value, FP_SearchAreaBegin + 0.01), 2);
                RaisePropertyChanged(() => FP_SearchAreaEnd);
            }
        } // FP_SearchAreaEnd

        public string FP_URL {
            get { return _fp_URL; }
            set {
                // Trimmed on assignment, so surrounding spaces never reach the rule template.
                // ToRulesetXML also checks whether the URL is blank.
                _fp_URL = value.Trim();
                RaisePropertyChanged(() => FP_URL);
            }
        } // FP_URL

        #endregion // Fingerprinting

        #region Keyword Classification

        public bool Keyword_IsEnabled {
            get { return _keywordEnabled; }
            set {
                _keywordEnabled = value;
                RaisePropertyChanged(() => Keyword_IsEnabled);
            }
        } // Keyword_IsEnabled

        /// <summary>
        /// A null assignment is ignored. Unlike BC_Mappings, a replacement only raises a
        /// notification and does not touch the setup DCO.
        /// </summary>
        public ObservableCollection<KeywordMapping> Keyword_Mappings {
            get { return _keyword_Mappings; }
            set {
                if(null == value) {
                    return;
                }
                _keyword_Mappings = value;
                RaisePropertyChanged(() => Keyword_Mappings);
            }
        } // Keyword_Mappings

        #endregion // Keyword Classification

        #region Last Page Type

        public bool LastType_DefaultEnabled {
            get { return _lastType_DefaultEnabled; }
            set {
                _lastType_DefaultEnabled = value;
                RaisePropertyChanged(() => LastType_DefaultEnabled);
            }
        } // LastType_DefaultEnabled

        public string LastType_DefaultType {
            get { return _lastType_DefaultType; }
            set {
                _lastType_DefaultType = value;
                RaisePropertyChanged(() => LastType_DefaultType);
            }
        } // LastType_DefaultType

        public bool LastType_DefaultUntilSeparator {
            get { return _lastType_DefaultUntilSeparator; }
            set {
                _lastType_DefaultUntilSeparator = value;
                RaisePropertyChanged(() => LastType_DefaultUntilSeparator);
            }
        } // LastType_DefaultUntilSeparator

        public bool LastType_IgnorePageEnabled {
            get { return _lastType_IgnorePageEnabled; }
            set {
                _lastType_IgnorePageEnabled = value;
                RaisePropertyChanged(() => LastType_IgnorePageEnabled);
            }
        } // LastType_IgnorePageEnabled

        public string LastType_IgnorePageType {
            get { return _lastType_IgnorePageType; }
            set {
                _lastType_IgnorePageType = value;
                RaisePropertyChanged(() => LastType_IgnorePageType);
            }
        } // LastType_IgnorePageType

        public bool LastType_IsEnabled {
            get { return _lastTypeEnabled; }
            set {
                _lastTypeEnabled = value;
                RaisePropertyChanged(() => LastType_IsEnabled);
            }
        } // LastType_IsEnabled

        /// <summary>
        /// A null assignment is ignored. A replacement only raises a notification; row handlers are
        /// attached by Load and ContentCollectionChanged.
        /// </summary>
        public ObservableCollection<PageTypeMapping> LastType_Mappings {
            get { return _lastType_Mappings; }
            set {
                if(null == value) {
                    return;
                }
                _lastType_Mappings = value;
                RaisePropertyChanged(() => LastType_Mappings);
            }
        } // LastType_Mappings

        #endregion // Last Page Type

        #region Recognition

        /// <summary>
        /// Also re-raises Misc_RecogWarn, because that value is computed from this property and
        /// Recog_IsFullEnabled.
        /// </summary>
        public bool Recog_IsEnabled {
            get { return _recogEnabled; }
            set {
                _recogEnabled = value;
                RaisePropertyChanged(() => Recog_IsEnabled);
                RaisePropertyChanged(() => Misc_RecogWarn);
            }
        } // Recog_IsEnabled

        public bool Recog_IsFullEnabled {
            get { return _recog_FullEnabled; }
            set {
                _recog_FullEnabled = value;
                RaisePropertyChanged(() => Recog_IsFullEnabled);
                RaisePropertyChanged(() => Misc_RecogWarn);
            }
        } // Recog_IsFullEnabled

        public double Recog_Area {
            get { return _recog_Area; }
            set {
                _recog_Area = Math.Round(value, 2);
                RaisePropertyChanged(() => Recog_Area);
            }
        } // Recog_Area

        public bool Recog_RotateImage {
            get { return _recog_RotateImage; }
            set {
                _recog_RotateImage = value;
                RaisePropertyChanged(() => Recog_RotateImage);
            }
        } // Recog_RotateImage

        #endregion // Recognition

        #region Scan Source Page Distinction

        public bool ScanSrc_IsEnabled {
            get { return _scanSrcEnabled; }
            set {
                _scanSrcEnabled = value;
                RaisePropertyChanged(() => ScanSrc_IsEnabled);
            }
        } // ScanSrc_IsEnabled

        public string ScanSrc_MainPageType {
            get { return _scanSrc_MainPageType; }
            set {
                _scanSrc_MainPageType = value;
                RaisePropertyChanged(() => ScanSrc_MainPageType);
            }
        } // ScanSrc_MainPageType

        public string ScanSrc_TrailingPageType {
            get { return _scanSrc_TrailingPageType; }
            set {
                _scanSrc_TrailingPageType = value;
                RaisePropertyChanged(() => ScanSrc_TrailingPageType);
            }
        } // ScanSrc_TrailingPageType

        #endregion // Scan Source Page Distinction

        #endregion // Rule Properties

        #region Advanced Properties

        /// <summary>
        /// Advanced properties have plain setters: they raise no notifications and never mark
        /// settings changed. Load, Save and SettingsHaveChangedEx still include them through
        /// reflection.
        /// </summary>
        public bool Adv_BC_CaseSensitive {
            get { return _adv_BC_CaseSensitive; }
            set { _adv_BC_CaseSensitive = value; }
        } // Adv_BC_CaseSensitive

        public char Adv_BC_DelimBarcodes {
            get { return _adv_BC_DelimBarcodes; }
            set { _adv_BC_DelimBarcodes = value; }
        } // Adv_BC_DelimBarcodes

        public char Adv_BC_DelimMappings {
            get { return _adv_BC_DelimMappings; }
            set { _adv_BC_DelimMappings = value; }
        } // Adv_BC_DelimMappings

        public string Adv_DCOMap_Batch_Close {
            get { return _adv_DCOMap_BClose; }
            set { _adv_DCOMap_BClose = value; }
        } // Adv_DCOMap_Batch_Close

        public string Adv_DCOMap_Batch_Open {
            get { return _adv_DCOMap_BOpen; }
            set { _adv_DCOMap_BOpen = value; }
        } // Adv_DCOMap_Batch_Open

        public string Adv_DCOMap_Page_Open {
            get { return _adv_DCOMap_POpen; }
            set { _adv_DCOMap_POpen = value; }
        } // Adv_DCOMap_Page_Open

        public bool Adv_FP_BlackFingerprints {
            get { return _adv_FP_BlackFP; }
            set { _adv_FP_BlackFP = value; }
        } // Adv_FP_BlackFingerprints

        public int Adv_FP_MaxOffset {
            get { return _adv_FP_MaxOffset; }
            set { _adv_FP_MaxOffset = value; }
        } // Adv_FP_MaxOffset

        public int Adv_FP_SvcUploadFailureThreshold {
            get { return _adv_FP_UploadFailure; }
            set { _adv_FP_UploadFailure = value; }
        } // Adv_FP_SvcUploadFailureThreshold

        public bool Adv_Recog_OCRS_ContinueOnFailureRetry {
            get { return _adv_Recog_OCRS_ContinueOnFailureRetry; }
            set { _adv_Recog_OCRS_ContinueOnFailureRetry = value; }
        } // Adv_Recog_OCRS_ContinueOnFailureRetry

        public int Adv_Recog_OCRS_Timeout_DCOProcessor1 {
            get { return _adv_Recog_OCRS_Timeout_DCOProcessor1; }
            set { _adv_Recog_OCRS_Timeout_DCOProcessor1 = value; }
        } // Adv_Recog_OCRS_Timeout_DCOProcessor1

        public int Adv_Recog_OCRS_Timeout_DCOProcessor2 {
            get { return _adv_Recog_OCRS_Timeout_DCOProcessor2; }
            set { _adv_Recog_OCRS_Timeout_DCOProcessor2 = value; }
        } // Adv_Recog_OCRS_Timeout_DCOProcessor2

        public int Adv_Recog_OCRS_Timeout_Engine1 {
            get { return _adv_Recog_OCRS_Timeout_Engine1; }
            set { _adv_Recog_OCRS_Timeout_Engine1 = value; }
        } // Adv_Recog_OCRS_Timeout_Engine1

        public int Adv_Recog_OCRS_Timeout_Engine2 {
            get { return _adv_Recog_OCRS_Timeout_Engine2; }
            set { _adv_Recog_OCRS_Timeout_Engine2 = value; }
        } // Adv_Recog_OCRS_Timeout_Engine2

        public string Adv_ScanSrc_SkipJobs {
            get { return _adv_ScanSrc_SkipJobs; }
            set { _adv_ScanSrc_SkipJobs = value; }
        } // Adv_ScanSrc_SkipJobs

        public string Adv_ScanSrc_VarName {
            get { return _adv_ScanSrc_Var; }
            set { _adv_ScanSrc_Var = value; }
        } // Adv_ScanSrc_VarName

        #endregion // Advanced Properties

        #region Miscellaneous Properties

        private List<string> _miscBarcodeOrientations;
        /// <summary>
        /// Built once from a comma-separated resource string and cached. The whole string is
        /// trimmed, but the individual entries are not.
        /// </summary>
        public List<string> Misc_BarcodeOrientations {
            get { return _miscBarcodeOrientations = _miscBarcodeOrientations ?? Properties.Resources.barOrientationCmbOptions.Trim().Split(',').ToList(); }
        } // Misc_BarcodeOrientations

        private Dictionary<string, int> _miscBarcodeTypes;
        /// <summary>
        /// Maps each barcode type name to a bit value. For i = 0, Math.Min(i, 1) is 0, so the first
        /// name gets 0; name i gets 2^(i-1). Example: four names get 0, 1, 2 and 4. A duplicate
        /// name makes Add throw.
        /// </summary>
        public Dictionary<string, int> Misc_BarcodeTypes {
            get {
                if(null != _miscBarcodeTypes) {
                    return _miscBarcodeTypes;
                }
                string[] barcodes = Properties.Resources.barTypesLstOptions.Trim().Split(',');
                _miscBarcodeTypes = new Dictionary<string, int>();
                for(int i = 0; i < barcodes.Length; ++i) {
                    _miscBarcodeTypes.Add(barcodes[i].Trim(), Math.Min(i, 1) * (int)Math.Pow(2, i - 1));
                }
                return _miscBarcodeTypes;
            }
        } // Misc_BarcodeTypes

        private Dictionary<string, string> _miscCCLangs;
        /// <summary>
        /// Keys come from Consts.LIST_CONTENT_CLASSIFICATION_LANGUAGES and display values from a
        /// resource list in the same order. A key without a translation shows itself; for example,
        /// three keys and two translations leave the third key mapped to itself. Built once and
        /// cached.
        /// </summary>
        public Dictionary<string, string> Misc_CCLanguages {
            get {
                if(null != _miscCCLangs) {
                    return _miscCCLangs;
                }
                _miscCCLangs = new Dictionary<string, string>();
                string[] transKeys = Consts.LIST_CONTENT_CLASSIFICATION_LANGUAGES;
                string[] transVals = Properties.Resources.ccLangCmbOptions.Trim().Split(',');
                for(int i = 0; i < transKeys.Length; ++i) {
                    _miscCCLangs.Add(transKeys[i], i >= transVals.Length ? transKeys[i] : transVals[i]);
                }
                return _miscCCLangs;
            }
        } // Misc_CCLanguages

        /// <summary>
        /// Never returns null. Load clears it and appends one paragraph for each property that
        /// failed to parse.
        /// </summary>
        public string Misc_ErrorMsg {
            get { return _miscErrorMsg ?? ""; }
            set {
                _miscErrorMsg = value;
                RaisePropertyChanged(() => Misc_ErrorMsg);
            }
        }

        private List<string> _miscPageTypes;
        /// <summary>
        /// Sorted type attributes of every /S/P node in the cached setup XML. It stays cached until
        /// Misc_SetupDCO receives a new setup object, which resets it to null.
        /// </summary>
        public List<string> Misc_PageTypes {
            get {
                if(null != _miscPageTypes) {
                    return _miscPageTypes;
                }
                _miscPageTypes = new List<string>();
                foreach(XmlNode dcoSetupNode in _cachedSetupDCO.SelectNodes("/S/P")) {
                    _miscPageTypes.Add(dcoSetupNode.Attributes["type"].Value);
                }
                _miscPageTypes.Sort();
                return _miscPageTypes;
            }
        } // Misc_PageTypes

        /// <summary>
        /// True when recognition or full recognition is off. The two recognition setters re-raise
        /// it because it is derived from them.
        /// </summary>
        public bool Misc_RecogWarn {
            get { return !Recog_IsEnabled || !Recog_IsFullEnabled; }
        } // Misc_RecogWarn

        private IDCOSetup _dcoSetup;
        /// <summary>
        /// Assigning the same object does nothing, and assigning null keeps the previously cached
        /// XML. A new setup object is parsed into _cachedSetupDCO and the page type cache is
        /// dropped so it rebuilds from the new XML. Every bound property is then re-raised.
        /// </summary>
        public IDCOSetup Misc_SetupDCO {
            get { return _dcoSetup; }
            set {
                if(object.ReferenceEquals(_dcoSetup, value)) {
                    return;
                }
                _dcoSetup = value;
                if(null == _dcoSetup) {
                    return;
                }
                _cachedSetupDCO = new XmlDocument();
                _cachedSetupDCO.LoadXml(_dcoSetup.XML);
                _miscPageTypes = null;
                RefreshAll();
            }
        } // Misc_SetupDCO

        #endregion // Miscellaneous Properties
        #endregion // Public Properties

        #region Public Functions

        /// <summary>
        /// Resets every field to its built-in or Properties.Settings default without raising
        /// notifications; callers follow with RefreshAll, directly or through Misc_SetupDCO. It
        /// creates new mapping collections, so event subscriptions must be attached again
        /// afterwards, as Load does.
        /// </summary>
        private void Default() {
            #region RUL Defaults

            _barcodeEnabled = false;
            _blankEnabled = true;
            _bc_Confidence = 7;
            _bc_Mappings = new ObservableCollection<BarcodeMapping>();
            _bc_Orientation = 0;
            _bc_RegEx = false;
            _bc_Types = 0;
            _blank_PageType = "Other";
            _blank_Side = PageSide.All;
            _blank_SizeBytes = 1500;
            _ccEnabled = false;
            _cc_KB = "";
            _cc_Language = "English";
            _cc_ProblemValue = 0.7;
            _cc_UpdateKB = false;
            _cc_URL = "";
            _fp_AnalyzeImage = true;
            string appName = null;
            if(null != _dcAppInfo) {
                appName = _dcAppInfo.Name;
            }
            // A missing or blank application name falls back to the @TYPE token.
            _fp_ApplicationID = string.IsNullOrWhiteSpace(appName) ? "@TYPE" : appName;
            _fp_CreateNew = false;
            _fp_DefaultNewPageType = "Other";
            string fpDirectory = "";
            if(null != _dcAppInfo) {
                // If there is no app info or the returned path is blank, the @APPPATH(fingerprint)
                // token is used instead.
                _dcAppInfo.GetKeyValue(@"*/fingerprint", EStorageMode.storeAsFSPath, false, out fpDirectory);
            }
            _fp_Directory = string.IsNullOrWhiteSpace(fpDirectory) ? @"@APPPATH(fingerprint)" : fpDirectory;
            _fp_PreserveOrigPageType = false;
            _fp_ProblemValue = 0.7;
            _fp_SearchArea1 = 0.1;
            _fp_SearchArea2 = 0.3;
            _fp_URL = "";
            _fpEnabled = true;
            _keywordEnabled = false;
            _keyword_Mappings = new ObservableCollection<KeywordMapping>();
            _lastType_DefaultEnabled = true;
            _lastType_DefaultType = "Other";
            _lastType_DefaultUntilSeparator = false;
            _lastType_IgnorePageEnabled = false;
            _lastType_IgnorePageType = "Other";
            _lastType_Mappings = new ObservableCollection<PageTypeMapping>();
            _lastTypeEnabled = false;
            _recogEnabled = true;
            _recog_Area = 1f;
            _recog_FullEnabled = false;
            _recog_RotateImage = true;
            _scanSrcEnabled = false;
            _scanSrc_MainPageType = "Other";
            _scanSrc_TrailingPageType = "Other";

            #endregion // RUL Defaults

            // Load user-editable name/value settings.
            _adv_BC_CaseSensitive = DefaultSettingValueBool(() => Adv_BC_CaseSensitive);
            _adv_BC_DelimBarcodes = DefaultSettingValueChar(() => Adv_BC_DelimBarcodes);
            _adv_BC_DelimMappings = DefaultSettingValueChar(() => Adv_BC_DelimMappings);
            _adv_DCOMap_BClose = DefaultSettingValueString(() => Adv_DCOMap_Batch_Close);
            _adv_DCOMap_BOpen = DefaultSettingValueString(() => Adv_DCOMap_Batch_Open);
            _adv_DCOMap_POpen = DefaultSettingValueString(() => Adv_DCOMap_Page_Open);
            _adv_FP_BlackFP = DefaultSettingValueBool(() => Adv_FP_BlackFingerprints);
            _adv_FP_MaxOffset = DefaultSettingValueInt(() => Adv_FP_MaxOffset);
            _adv_FP_UploadFailure = DefaultSettingValueInt(() => Adv_FP_SvcUploadFailureThreshold);
            _adv_Recog_OCRS_ContinueOnFailureRetry = DefaultSettingValueBool(() => Adv_Recog_OCRS_ContinueOnFailureRetry);
            _adv_Recog_OCRS_Timeout_DCOProcessor1 = DefaultSettingValueInt(() => Adv_Recog_OCRS_Timeout_DCOProcessor1);
            _adv_Recog_OCRS_Timeout_DCOProcessor2 = DefaultSettingValueInt(() => Adv_Recog_OCRS_Timeout_DCOProcessor2);
            _adv_Recog_OCRS_Timeout_Engine1 = DefaultSettingValueInt(() => Adv_Recog_OCRS_Timeout_Engine1);
            _adv_Recog_OCRS_Timeout_Engine2 = DefaultSettingValueInt(() => Adv_Recog_OCRS_Timeout_Engine2);
            _adv_ScanSrc_SkipJobs = DefaultSettingValueString(() => Adv_ScanSrc_SkipJobs);
            _adv_ScanSrc_Var = DefaultSettingValueString(() => Adv_ScanSrc_VarName);
        } // Default

        /// <summary>
        /// Reloads all settings from a ruleset. It resets defaults, reads each writable non-Misc_
        /// property from ruleset.AppString under its own name, wires change handlers, and re-raises
        /// every property. It clears _settingsLoaded, so the host must call SettingsLoaded again
        /// before edits are tracked. A null ruleset leaves the defaults in place and only refreshes
        /// bindings.
        /// </summary>
        public void Load(Ruleset ruleset) {
            _settingsLoaded = false;
            _settingsHaveChanged = false;
            _bcDCOSettingsHaveChanged = false;
            Default();
            if(null == ruleset) {
                // Still notify any listeners to refresh their use of properties.
                RefreshAll();
                return;
            }
            // Cleared only when a ruleset is given. Being a Misc_ property, this notification
            // never counts as an edit.
            Misc_ErrorMsg = "";
            // Get the default Locale string to use as a fall-back.
            string localeStr = ruleset.AppString("Locale");
            // Save passes its current culture to AppData under Locale and formats the other values
            // in that culture. Reading them with the same culture keeps decimal separators
            // consistent: 0,7 written under a comma-decimal culture parses back as 0.7.
            CultureInfo ci = null == localeStr ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(localeStr);
            // For this rule, there is an invisible internal setting that must be loaded before we set each
            // of the other data members.
            LoadSetting(ruleset, ci, PropNameToString(() => FP_SearchAreaEnd));

            // Iterate through each property and set it, if we can find a value for it.
            string val, name;
            Type type;
            foreach(PropertyInfo pi in properties) {
                name = pi.Name;
                type = pi.PropertyType;
                val = ruleset.AppString(name);
                // Skips Misc_ helpers, read-only properties such as FP_Directory, and names with
                // no stored value; these keep their defaults.
                if(name.StartsWith("Misc_") || !pi.CanWrite || null == val) {
                    continue;
                }
                // Each property is parsed in its own try block, so one bad value is reported and
                // the rest still load. Setters run during loading, so clamping, rounding and
                // trimming apply to saved values too. Because _settingsLoaded is false, none of
                // this counts as an edit or writes to the setup DCO.
                try {
                    if(type == BC_MAPPINGS_TYPE) {
                        ObservableCollection<BarcodeMapping> mappings = new ObservableCollection<BarcodeMapping>();
                        // Rows are split on Adv_BC_DelimMappings, then barcode and page on
                        // Adv_BC_DelimBarcodes. Blank rows and rows without the barcode delimiter
                        // are dropped, and pieces after the second are ignored. Example with '|'
                        // and '=': A=Invoice|B=Letter=X gives A to Invoice and B to Letter.
                        foreach(string mapping in val.Split(Adv_BC_DelimMappings)) {
                            if(string.IsNullOrWhiteSpace(mapping) || mapping.Split(Adv_BC_DelimBarcodes).Length < 2) {
                                continue;
                            }
                            BarcodeMapping bcMapping = new BarcodeMapping();
                            bcMapping.Barcode = mapping.Split(Adv_BC_DelimBarcodes)[0];
                            bcMapping.Page = mapping.Split(Adv_BC_DelimBarcodes)[1];
                            mappings.Add(bcMapping);
                        }
                        pi.SetValue(this, mappings);
                        continue;
                    } else if(type == KEYWORD_MAPPINGS_TYPE) {
                        ObservableCollection<KeywordMapping> KeywordMappings = new ObservableCollection<KeywordMapping>();
                        XmlDocument xmlKeywordMapping = new XmlDocument();
                        // Expects the XML that Save writes: Mapping elements, each with Keyword
                        // and PageType children. A Mapping missing either child leads to a null
                        // node, and the exception is caught and reported as a load error for this
                        // property.
                        xmlKeywordMapping.LoadXml(val);
                        foreach(XmlNode keywordMapping in xmlKeywordMapping.SelectNodes(".//Mapping")) {
                            KeywordMapping map = new KeywordMapping();
                            map.Keyword = keywordMapping.SelectSingleNode(".//Keyword").InnerText;
                            map.PageType = keywordMapping.SelectSingleNode(".//PageType").InnerText;
                            KeywordMappings.Add(map);
                        }
                        pi.SetValue(this, KeywordMappings);
                        continue;
                    } else if(type == LAST_PAGE_MAPPINGS_TYPE) {
                        ObservableCollection<PageTypeMapping> lastPageMappings = new ObservableCollection<PageTypeMapping>();
                        XmlDocument lastPageMapping = new XmlDocument();
                        lastPageMapping.LoadXml(val);
                        foreach(XmlNode pageTypeMapping in lastPageMapping.SelectNodes(".//Mapping")) {
                            PageTypeMapping map = new PageTypeMapping();
                            map.LastType = pageTypeMapping.SelectSingleNode(".//LastType").InnerText;
                            map.PageType = pageTypeMapping.SelectSingleNode(".//PageType").InnerText;
                            lastPageMappings.Add(map);
                        }
                        pi.SetValue(this, lastPageMappings);
                        continue;
                    } else if(type.IsEnum) {
                        // Enum values are stored by member name; for example, Odd loads as
                        // PageSide.Odd.
                        pi.SetValue(this, Enum.Parse(type, val));
                        continue;
                    }
                    // Remaining values convert with the load culture, for example True to bool or
                    // 0.7 to double. A char setting needs a one-character string. A value that
                    // does not convert throws and is reported.
                    pi.SetValue(this, Convert.ChangeType(val, type, ci));
                } catch(Exception ex) {
                    string setting = string.Format(Properties.Resources.msgBoxTextLoadError, name, val, ex.Message);
                    // Failures build up as paragraphs separated by blank lines. Each comes from
                    // the msgBoxTextLoadError resource with the property name, the raw value and
                    // the exception message.
                    Misc_ErrorMsg = Misc_ErrorMsg + Environment.NewLine + Environment.NewLine + setting;
                }
            }

            // Set our static values according to the settings that we've loaded.
            BarcodeMapping.KEY_VALUE_SEPARATOR = Adv_BC_DelimBarcodes;

            // Set collection changed notifications.
            BC_Mappings.CollectionChanged += ContentCollectionChangedBC;
            // The keyword and last-type tables use the plain handler, which only marks settings
            // changed. The barcode table's handler also refreshes the setup DCO's batch variables.
            Keyword_Mappings.CollectionChanged += ContentCollectionChanged;
            LastType_Mappings.CollectionChanged += ContentCollectionChanged;

            // Set notifications for all stored collection values.
            foreach(INotifyPropertyChanged item in BC_Mappings) {
                // Rows loaded above get their handlers here; rows added later are wired up by
                // ContentCollectionChanged.
                item.PropertyChanged += MappingPropertyChangedBC;
            }
            foreach(INotifyPropertyChanged item in Keyword_Mappings) {
                item.PropertyChanged += MappingPropertyChanged;
            }
            foreach(INotifyPropertyChanged item in LastType_Mappings) {
                item.PropertyChanged += MappingPropertyChanged;
            }

            // Refresh all of our bindings to ensure that the UI states match our current settings, and notify that we've
            // loaded necessary settings to the UI elements.
            RefreshAll();
        }

        /// <summary>
        /// Sets one property from its ruleset value, leaving it unchanged when the name is blank or
        /// no value is stored. Unlike Load's main loop it has no error handling, so a value that
        /// fails to convert throws out of Load.
        /// </summary>
        private void LoadSetting(Ruleset ruleset, CultureInfo culture, string name) {
            if(string.IsNullOrWhiteSpace(name)) {
                return;
            }
            string val = ruleset.AppString(name);
            if(null == val) {
                return;
            }
            PropertyInfo pi = MODEL_TYPE.GetProperty(name);
            Type type = pi.PropertyType;
            pi.SetValue(this, Convert.ChangeType(val, type, culture));
        }

        /// <summary>
        /// Writes every non-Misc_ property to the ruleset as a string under its own name, read-only
        /// ones included. Then it writes the barcode page variables into the setup DCO if they
        /// changed. It returns at once for an instance built without a ruleset. Afterwards the
        /// change flags are cleared and the comparison copy is dropped.
        /// </summary>
        public void Save() {
            if(null == _ruleset) {
                return;
            }
            // Written first so that Load can parse the culture-formatted values below with the
            // same culture.
            _ruleset.AppData("Locale", CultureInfo.CurrentCulture);

            // Iterate through each property and convert it to it's string value for correct storage.
            string name;
            Type type;
            foreach(PropertyInfo pi in properties) {
                name = pi.Name;
                type = pi.PropertyType;
                if(name.StartsWith("Misc_")) {
                    continue;
                }
                // Rows with a blank barcode are left out, and the rest are joined with
                // Adv_BC_DelimMappings via BarcodeMapping.ToString. Example with '|' and '=': rows
                // A to Invoice, blank to Letter and B to Other give A=Invoice|B=Other.
                if(type == BC_MAPPINGS_TYPE) {
                    string val = "";
                    foreach(BarcodeMapping mapping in BC_Mappings) {
                        if(string.IsNullOrWhiteSpace(mapping.Barcode)) {
                            continue;
                        }
                        val += mapping.ToString() + Adv_BC_DelimMappings;
                    }
                    // Remove the trailing delimiter if one was added.
                    val = val != "" ? val.Substring(0, val.Length - 1) : val;
                    _ruleset.AppData(name, val);
                    continue;
                } else if(type == KEYWORD_MAPPINGS_TYPE || type == LAST_PAGE_MAPPINGS_TYPE) {
                    // The keyword and last-type tables share one writer; isKeyword selects the
                    // source table and the key element name.
                    bool isKeyword = type == KEYWORD_MAPPINGS_TYPE;
                    int numberOfMappings = isKeyword ? Keyword_Mappings.Count : LastType_Mappings.Count;
                    XmlDocument tmpValue = new XmlDocument();
                    XmlNode mappingsRoot = tmpValue.CreateElement("Mappings");
                    tmpValue.AppendChild(mappingsRoot);
                    for(int i = 0; i < numberOfMappings; ++i) {
                        KeywordMapping keywordMapping = isKeyword ? Keyword_Mappings[i] : null;
                        PageTypeMapping lastPageMapping = isKeyword ? null : LastType_Mappings[i];
                        XmlNode mapping = tmpValue.CreateElement("Mapping");
                        XmlNode key = tmpValue.CreateElement(isKeyword ? "Keyword" : "LastType");
                        XmlNode value = tmpValue.CreateElement("PageType");
                        mappingsRoot.AppendChild(mapping);
                        mapping.AppendChild(key);
                        mapping.AppendChild(value);
                        key.InnerText = isKeyword ? keywordMapping.Keyword : lastPageMapping.LastType;
                        value.InnerText = isKeyword ? keywordMapping.PageType : lastPageMapping.PageType;
                    }
                    // Reparsing through XDocument produces indented text, with each Mapping on its
                    // own lines. Load reads it back with XmlDocument.
                    _ruleset.AppData(name, XDocument.Parse(tmpValue.DocumentElement.OuterXml).ToString(SaveOptions.None));
                    continue;
                }
                // Other properties use ToString in the current culture, for example True, 0.7 or
                // an enum member name.
                _ruleset.AppData(name, pi.GetValue(this).ToString());
            }

            // Save our DCO settings for barcode identification if we've changed them.
            string setupPath = null == _dcoSetup ? null : _dcoSetup.Path;
            // The setup file is written only when barcode settings changed since the last load or
            // save, the ruleset does not report the setup as locked, and the setup has a path.
            // ReadLock comes before the per-page update, UnlockIt comes after WriteSetup, and only
            // then is DCOChanged fired.
            if(_bcDCOSettingsHaveChanged && !_ruleset.IsSetupLocked() && null != setupPath) {
                _dcoSetup.ReadLock(setupPath);
                SaveDCOBarcode(false);
                _dcoSetup.WriteSetup(setupPath);
                _dcoSetup.UnlockIt();
                _ruleset.FireEvent(@"DCOChanged");
            }

            _settingsHaveChanged = false;
            _bcDCOSettingsHaveChanged = false;
            // Force a full refresh on the object, next time it is called for.
            _scvmOrig = null;
            // Force collection to save on what we use.
            GC.Collect();
            // Forces a collection and waits for pending finalizers after the comparison copy has
            // been dropped.
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Saves our settings to our back-end representation of the DCO on disk.
        /// </summary>
        private void SaveDCOBarcode(bool batchSettingsOnly = true) {
            // With the default true, only the four batch variables are written; barcode setters
            // and handlers call it this way after SettingsLoaded. Save passes false to also
            // rebuild each page's BarcodeIdentify variable. Does nothing without a setup object.
            if(null == _dcoSetup) {
                return;
            }
            // Iterate through each page and remove any existin barcode mappings, if specified.
            IDCOSetupNode batchNode = _dcoSetup.GetNode(0, 0);
            // Values are bool, char and int ToString results, for example True, the mapping
            // delimiter character, and a type mask such as 5.
            batchNode[@"BarcodePageID"] = BC_IsEnabled.ToString();
            batchNode[@"BarcodeRegEx"] = BC_RegEx.ToString();
            batchNode[@"BarcodeDelim"] = Adv_BC_DelimMappings.ToString();
            batchNode[@"BarcodeTypes"] = BC_Types.ToString();
            if(batchSettingsOnly) {
                return;
            }
            IDCOSetupNode pageNode;
            // Clears BarcodeIdentify on every page type listed in the cached setup XML first, so
            // removed or moved mappings do not remain. Page types with no matching node are
            // skipped.
            foreach(string pageType in Misc_PageTypes) {
                pageNode = _dcoSetup.GetNodeByName(2, pageType);
                if(null == pageNode) {
                    continue;
                }
                pageNode.DeleteVariableByName(@"BarcodeIdentify");
            }

            IDCOSetupNode mappingNode;
            string barVal;
            foreach(BarcodeMapping bcMap in BC_Mappings) {
                if(string.IsNullOrWhiteSpace(bcMap.Barcode)) {
                    continue;
                }
                // Get the page in the setup.dco for the mapping.
                mappingNode = _dcoSetup.GetNodeByName(2, bcMap.Page);
                if(null == mappingNode) {
                    continue;
                }
                barVal = mappingNode[@"BarcodeIdentify"];
                // Several barcodes for one page type are joined with Adv_BC_DelimMappings. Example
                // with '|': rows A to Invoice and B to Invoice leave Invoice with A|B. Rows with a
                // blank barcode, or with a page type not found in the setup, are skipped.
                mappingNode[@"BarcodeIdentify"] = string.IsNullOrWhiteSpace(barVal) ? bcMap.Barcode : barVal + Adv_BC_DelimMappings + bcMap.Barcode;
            }
        } // SaveDCOBarcode

        /// <summary>
        /// Keeps row subscriptions in step with the table: removed rows lose the handler, added
        /// rows gain it, and then settings are marked changed. Other actions, such as Reset or
        /// Replace, only mark the change.
        /// </summary>
        public void ContentCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Barcode rows get the handler that also marks the setup for writing.
            PropertyChangedEventHandler handler = sender == BC_Mappings ? (PropertyChangedEventHandler)MappingPropertyChangedBC : MappingPropertyChanged;
            // Handle events for adding/removing content.
            if(NotifyCollectionChangedAction.Remove == e.Action) {
                foreach(INotifyPropertyChanged item in e.OldItems) {
                    item.PropertyChanged -= handler;
                }
            } else if(NotifyCollectionChangedAction.Add == e.Action) {
                foreach(INotifyPropertyChanged item in e.NewItems) {
                    item.PropertyChanged += handler;
                }
            }
            SettingsChanged();
        }

        /// <summary>
        /// After SettingsLoaded, a change to the barcode table marks the DCO as changed and
        /// refreshes the batch variables before the shared handling runs.
        /// </summary>
        public void ContentCollectionChangedBC(object sender, NotifyCollectionChangedEventArgs e) {
            if(_settingsLoaded) {
                _bcDCOSettingsHaveChanged = true;
                SaveDCOBarcode(true);
            }
            ContentCollectionChanged(sender, e);
        }

        public void MappingPropertyChanged(object sender, PropertyChangedEventArgs e) {
            SettingsChanged();
        }

        /// <summary>
        /// Edits inside a barcode row, such as a new page type, are treated the same way as changes
        /// to the table itself.
        /// </summary>
        public void MappingPropertyChangedBC(object sender, PropertyChangedEventArgs e) {
            if(_settingsLoaded) {
                _bcDCOSettingsHaveChanged = true;
                SaveDCOBarcode(true);
            }
            SettingsChanged();
        }

        /// <summary>
        /// Fires the ruleset's Updated event once per run of edits; further changes are ignored
        /// until Load or Save clears _settingsHaveChanged. Silent copies never fire it.
        /// </summary>
        private void SettingsChanged() {
            if(!_settingsHaveChanged && !_bSilent) {
                _settingsHaveChanged = true;
                _ruleset.FireEvent(@"Updated");
            }
        }

        /// <summary>
        /// Reports only whether an edit happened since load or save, not whether values differ from
        /// what was saved; SettingsHaveChangedEx compares the values.
        /// </summary>
        public bool SettingsHaveChanged() {
            return _settingsHaveChanged;
        }

        /// <summary>
        /// Compares each writable non-Misc_ property with a silent copy loaded from the ruleset and
        /// returns true at the first difference. Collections are compared by count, then row by row
        /// with the rows' Equals, so reordering rows counts as a change. The copy is built on the
        /// first call and reused until Save drops it.
        /// </summary>
        public bool SettingsHaveChangedEx() {
            // We want to compare the settings in the UI, to what we've saved on disk.  In lieu of dealing
            // with the values directly in the UI, we'll create a silent instance that holds the settings
            // that we've loaded, and compare each property against it.
            if(null == _scvmOrig) {
                _scvmOrig = new SettingsControlVm(_dcAppInfo, _dcoSetup, _ruleset, true);
                _scvmOrig.Load(_ruleset);
            }
            Type type;
            ObservableCollection<BarcodeMapping> bcMaps;
            ObservableCollection<KeywordMapping> keyMaps;
            ObservableCollection<PageTypeMapping> pgeMaps;
            foreach(PropertyInfo prop in properties) {
                if(prop.Name.StartsWith("Misc_") || !prop.CanWrite) {
                    continue;
                }
                type = prop.PropertyType;
                if(BC_MAPPINGS_TYPE == type) {
                    bcMaps = (ObservableCollection<BarcodeMapping>)prop.GetValue(_scvmOrig);
                    if(BC_Mappings.Count != bcMaps.Count || !BC_Mappings.SequenceEqual(bcMaps)) {
                        return true;
                    }
                    continue;
                } else if(KEYWORD_MAPPINGS_TYPE == type) {
                    keyMaps = (ObservableCollection<KeywordMapping>)prop.GetValue(_scvmOrig);
                    if(Keyword_Mappings.Count != keyMaps.Count || !Keyword_Mappings.SequenceEqual(keyMaps)) {
                        return true;
                    }
                    continue;
                } else if(LAST_PAGE_MAPPINGS_TYPE == type) {
                    pgeMaps = (ObservableCollection<PageTypeMapping>)prop.GetValue(_scvmOrig);
                    if(LastType_Mappings.Count != pgeMaps.Count || !LastType_Mappings.SequenceEqual(pgeMaps)) {
                        return true;
                    }
                    continue;
                }
                // Scalar properties are compared with Equals on their boxed values, so 0.7 equals
                // 0.7 and strings compare by content.
                if(!prop.GetValue(this).Equals(prop.GetValue(_scvmOrig))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Until this is called, setters neither count as edits nor write barcode batch variables
        /// into the setup DCO. Load clears the flag again.
        /// </summary>
        public void SettingsLoaded() {
            _settingsLoaded = true;
        }

        // Transforms our current settings in the UI to an XmlDocument representation of what the RUL
        // file should contain.
        private XmlDocument ToRulesetXML() {
            // Fills the Ruleset resource template with string.Format, so arguments match
            // placeholders by position: inserting one shifts every later index. Bools render as
            // True or False, and many arguments are negated enable flags. Blank_Side becomes 0, 1
            // or 2 for All, Odd and Even.
            XmlDocument ret = new XmlDocument();
            string rulTemplate = string.Format(
                Properties.Resources.Ruleset,
                Properties.Resources.rulesetName, Properties.Resources.rulesetDesc,
                Adv_DCOMap_Batch_Open, Adv_DCOMap_Page_Open, Adv_DCOMap_Batch_Close,
                !Blank_IsEnabled, !ScanSrc_IsEnabled, ToRulesetXML_LastPageType(),
                !BC_IsEnabled || BC_Mappings.Count < 1, // The < 1 condition catches calls to Load without a ruleset, but doesn't hurt correct implementations.
                !Recog_IsEnabled || !Recog_IsFullEnabled, !FP_IsEnabled, ToRulesetXML_Keyword(), !CC_IsEnabled,
                Blank_SizeBytes, Blank_PageType, Blank_Side.Equals(PageSide.All) ? 0 : Blank_Side.Equals(PageSide.Odd) ? 1 : 2,
                Adv_ScanSrc_VarName, ScanSrc_MainPageType, ScanSrc_TrailingPageType,
                BC_Types, BC_ReqConfidence, ToRulesetXML_Barcode(),
                Adv_BC_DelimMappings, Adv_BC_DelimBarcodes, Adv_BC_CaseSensitive,
                CC_URL, CC_Language, CC_KB, CC_ProblemValue, !CC_UpdateKB,
                Recog_Area, !Recog_RotateImage || !Recog_IsEnabled, !Recog_IsFullEnabled || !Recog_IsEnabled || (FP_IsEnabled && !FP_AnalyzeImage), FP_SearchAreaBegin, FP_SearchAreaEnd,
                FP_ProblemValue, Adv_FP_MaxOffset == 6, Adv_FP_MaxOffset, FP_URL,
                FP_Application, Adv_FP_SvcUploadFailureThreshold, !FP_PreserveOrigPageType, !FP_IsEnabled || (!FP_AnalyzeImage && Recog_IsEnabled && Recog_IsFullEnabled), !Recog_IsEnabled || !Recog_IsFullEnabled || FP_AnalyzeImage || !FP_IsEnabled,
                Adv_FP_BlackFingerprints, !Adv_FP_BlackFingerprints, FP_CreateNew,
                FP_DefaultNewType, string.IsNullOrWhiteSpace(FP_URL) || !FP_IsEnabled,
                BC_Orientation, BC_Orientation == 0, Adv_Recog_OCRS_ContinueOnFailureRetry,
                Adv_Recog_OCRS_Timeout_DCOProcessor1, Adv_Recog_OCRS_Timeout_DCOProcessor2,
                Adv_Recog_OCRS_Timeout_Engine1, Adv_Recog_OCRS_Timeout_Engine2,
                string.IsNullOrWhiteSpace(Adv_ScanSrc_SkipJobs), ToRulesetXML_ScanSrcSkipJobNames(),
                !LastType_DefaultUntilSeparator
            );
            // LoadXml throws if the filled template is not well-formed XML, for example when a
            // value contains an unescaped <.
            ret.LoadXml(rulTemplate);
            // Disable the entire node if ALL the functions are disabled within the node.
            foreach(XmlNode child in ret.DocumentElement.ChildNodes) {
                // A disabled value of length 4 matches True or true but not False. A child whose
                // count of such func descendants equals its number of direct children therefore
                // gets disabled="true" itself.
                if(child.SelectNodes(@".//func[@disabled and string-length(@disabled)=4]").Count == child.ChildNodes.Count) {
                    XmlAttribute disAttr = ret.CreateAttribute(@"disabled");
                    disAttr.Value = "true";
                    child.Attributes.Append(disAttr);
                }
            }
            return ret;
        }

        // Creates and returns a string representation of the barcode mappings
        // held in the UI.
        private string ToRulesetXML_Barcode() {
            // Joins every row with Adv_BC_DelimMappings, including rows with a blank barcode;
            // Save, by contrast, filters those out.
            string ret = "";
            foreach(BarcodeMapping bcMap in BC_Mappings) {
                ret = ret + bcMap.ToString() + Adv_BC_DelimMappings;
            }
            // Remove the trailing delimiter if one was added.
            ret = ret.Length > 1 ? ret.Substring(0, ret.Length - 1) : ret;
            return ret;
        }

        /// <summary>
        /// Renders rule XML from what is stored in the ruleset rather than from an open editor. It
        /// builds a silent copy from the ruleset's app info and setup, loads it and formats it. The
        /// copy raises no events, but its Load still sets the shared
        /// BarcodeMapping.KEY_VALUE_SEPARATOR.
        /// </summary>
        public static XmlDocument ToRulesetXML_FromSavedSettings(Ruleset ruleset) {
            SettingsControlVm tmpSCVM = new SettingsControlVm(ruleset._appInfo, ruleset._dcoSetup, ruleset, true);
            tmpSCVM.Load(ruleset);
            XmlDocument ret = tmpSCVM.ToRulesetXML();
            tmpSCVM = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return ret;
        }

        // Note: This should return an Xml node, but we need to return a string so that we can
        // simply loop through each function node using SelectNodes, instead of having to handle
        // managing the Xml documents ourselves.
        private string ToRulesetXML_Keyword() {
            // Builds keyword functions from the Keyword resource template. Keywords are grouped by
            // page type, and each page type gets cloned functions holding up to 25 keywords at key
            // positions 1 to 25; position 0 holds the function's own value. Example: 30 keywords
            // for Invoice give '<base> Invoice1' with 25 keywords and '<base> Invoice2' with 5.
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(Properties.Resources.Keyword);

            // If we have nothing, return it before any additional work is done on it.
            if(0 == Keyword_Mappings.Count) {
                // With no mappings the template's functions are returned as they are, and the
                // Keyword_IsEnabled setting applied at the end is skipped.
                return xdoc.DocumentElement.InnerXml;
            }

            // Create a document that we'll return.  If we didn't, we wouldn't be able to resize our node
            // list, leaving us with unused nodes to disable when they should have input.
            XmlDocument retval = new XmlDocument();
            XmlNode tmpXDocRoot = retval.CreateElement(@"Keywords");
            retval.AppendChild(tmpXDocRoot);

            // We have X amount of mappings, and Y amount of functions.  We need to split X amongst
            // Z amount of functions (where Z is the lowest possible number), so that X/Z is less
            // than Y until Y == 0.

            // Our XmlNode that we'll be working with.
            XmlNode keyNode = xdoc.DocumentElement.FirstChild;
            // The template's first function is the prototype, and its name is the base of every
            // generated function name.
            string nodeNameBase = keyNode.Attributes[@"name"].Value;

            // Save key-value pairs.
            Dictionary<string, List<string>> pageKeywordMap = new Dictionary<string, List<string>>();
            foreach(KeywordMapping keyMap in Keyword_Mappings) {
                if(!pageKeywordMap.ContainsKey(keyMap.PageType)) {
                    pageKeywordMap.Add(keyMap.PageType, new List<string>());
                }
                pageKeywordMap[keyMap.PageType].Add(keyMap.Keyword);
            }

            // Iterate through each key-page type mapping.
            int funcNum, funcIdx;
            XmlNode funcNode, funcKeys, funcRetVal, funcPgeTypeVal;
            foreach(string pageType in pageKeywordMap.Keys) {
                funcNum = 1;
                funcIdx = 1;
                funcNode = retval.ImportNode(keyNode, true);
                // The name and the first key value both take the page type plus a counter, such as
                // Invoice1; the third child's last node gets the bare page type.
                funcNode.Attributes[@"name"].Value = string.Format("{0} {1}{2}", nodeNameBase, pageType, funcNum);

                funcKeys = funcNode.FirstChild;
                funcRetVal = funcNode.ChildNodes[1];
                funcPgeTypeVal = funcNode.ChildNodes[2];
                funcKeys.FirstChild.Attributes[@"v"].Value = pageType + funcNum;
                funcRetVal.LastChild.Attributes[@"v"].Value = pageType + funcNum;
                funcPgeTypeVal.LastChild.Attributes[@"v"].Value = pageType;

                // Now, iterate through the keywords for that page type and add them according to
                // how many are allowed into a function.
                foreach(string keyword in pageKeywordMap[pageType]) {
                    // After 25 keywords the current function is appended and a fresh clone is
                    // started, with the counter increased and the keyword position reset to 1.
                    if(funcIdx > 25) {
                        // Add the already filled function to our document.
                        tmpXDocRoot.AppendChild(funcNode);

                        // Create a new node for our next function.
                        funcNode = retval.ImportNode(keyNode, true);
                        ++funcNum;
                        funcNode.Attributes[@"name"].Value = string.Format("{0} {1}{2}", nodeNameBase, pageType, funcNum);

                        funcKeys = funcNode.FirstChild;
                        funcRetVal = funcNode.ChildNodes[1];
                        funcPgeTypeVal = funcNode.ChildNodes[2];
                        funcKeys.FirstChild.Attributes[@"v"].Value = pageType + funcNum;
                        funcRetVal.LastChild.Attributes[@"v"].Value = pageType + funcNum;
                        funcPgeTypeVal.LastChild.Attributes[@"v"].Value = pageType;
                        funcIdx = 1;
                    }
                    // Key positions after the last keyword keep whatever the template holds.
                    funcKeys.ChildNodes[funcIdx++].Attributes[@"v"].Value = keyword;
                }
                tmpXDocRoot.AppendChild(funcNode);
            }

            // Disable our nodes if we should.
            foreach(XmlNode func in tmpXDocRoot.ChildNodes) {
                // Every generated function gets disabled set to True or False from
                // Keyword_IsEnabled; ToRulesetXML's length-4 test then sees it.
                func.Attributes[@"disabled"].Value = (!Keyword_IsEnabled).ToString();
            }

            return retval.DocumentElement.InnerXml;
        }

        // Creates and returns a string representation of the last page type mapping functions
        // used in the document to input mappings.
        private string ToRulesetXML_LastPageType() {
            // Builds last-page-type functions from the LastPageType template. Its first child is
            // the default-type function, its second the default-until-separator function, and its
            // last child is cloned once per mapping.
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(Properties.Resources.LastPageType);
            XmlDocument xdocRoot = new XmlDocument();
            XmlNode tmpXDocRoot = xdocRoot.CreateElement(@"LastPageType");
            xdocRoot.AppendChild(tmpXDocRoot);

            // Replicate our default user setting before appending to the node list.
            XmlNode currentNode = xdocRoot.ImportNode(xdoc.DocumentElement.FirstChild, true);
            // Disabled unless both the feature and this default option are on. Both cloned default
            // functions receive LastType_DefaultType.
            currentNode.Attributes[@"disabled"].Value = (!LastType_DefaultEnabled || !LastType_IsEnabled).ToString();
            currentNode.LastChild.ChildNodes[2].Attributes[@"v"].Value = LastType_DefaultType;
            tmpXDocRoot.AppendChild(currentNode);

            // Replicate the unknown page type default user setting before appending to the node list.
            currentNode = xdocRoot.ImportNode(xdoc.DocumentElement.ChildNodes[1], true);
            currentNode.Attributes[@"disabled"].Value = (!LastType_DefaultUntilSeparator || !LastType_IsEnabled).ToString();
            currentNode.LastChild.ChildNodes[2].Attributes[@"v"].Value = LastType_DefaultType;
            tmpXDocRoot.AppendChild(currentNode);

            // Get each node and do the transformation needed to get it ready to be a viable node
            // for use by PreQualification.
            XmlNode docNode = xdoc.DocumentElement.LastChild;
            Dictionary<string, int> docsPerPageType = new Dictionary<string, int>();
            // Each mapping gets a clone whose name is suffixed with its LastType and a
            // per-LastType counter; for example, two Invoice mappings give '<name> Invoice1' and
            // '<name> Invoice2'.
            foreach(PageTypeMapping pgMap in LastType_Mappings) {
                currentNode = xdocRoot.ImportNode(docNode, true);
                string pageType = pgMap.LastType;
                if(!docsPerPageType.ContainsKey(pageType)) {
                    docsPerPageType.Add(pageType, 0);
                }
                // Increment doc count.
                docsPerPageType[pageType] = docsPerPageType[pageType] + 1;

                // Handle the biz logic.
                currentNode.Attributes[@"name"].Value = string.Format("{0} {1}{2}", currentNode.Attributes["name"].Value, pageType, docsPerPageType[pageType]);
                currentNode.Attributes[@"disabled"].Value = (!LastType_IsEnabled).ToString();
                currentNode.FirstChild.ChildNodes[0].Attributes[@"v"].Value = pgMap.LastType;
                // When the ignore-page option is off, the ignore slot is written as empty text.
                currentNode.FirstChild.ChildNodes[2].Attributes[@"v"].Value = LastType_IgnorePageEnabled ? LastType_IgnorePageType : "";
                currentNode.ChildNodes[1].ChildNodes[2].Attributes[@"v"].Value = pgMap.PageType;

                // Add it to the list of nodes that we'll return.
                tmpXDocRoot.AppendChild(currentNode);
            }

            // Return a string representation of what we want.
            return xdocRoot.DocumentElement.InnerXml;
        } // ToRulesetXML_LastPageType

        // Creates and returns a string representation of the scan source functions
        // for each job name that should be skipped.
        private string ToRulesetXML_ScanSrcSkipJobNames() {
            // Returns the ScanSrc template as it is when no skip jobs are set. Otherwise the
            // template's first child is cloned once per non-blank comma-separated job name:
            // JobA,,JobB gives two functions. Names are not trimmed, so in 'JobA, JobB' the second
            // name keeps its leading space.
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(Properties.Resources.ScanSrc);
            if(string.IsNullOrWhiteSpace(Adv_ScanSrc_SkipJobs)) {
                return xdoc.DocumentElement.InnerXml;
            }
            XmlDocument ret = new XmlDocument();
            XmlNode tmpXDocRoot = ret.CreateElement(@"ScanSrc");
            ret.AppendChild(tmpXDocRoot);
            XmlNode tmpScrNode = xdoc.DocumentElement.FirstChild;
            string[] jobNames = Adv_ScanSrc_SkipJobs.Split(',');
            foreach(string jobName in jobNames) {
                if(string.IsNullOrWhiteSpace(jobName)) {
                    continue;
                }
                XmlNode currentNode = ret.ImportNode(tmpScrNode, true);
                currentNode.LastChild.Attributes[@"v"].Value = jobName;
                tmpXDocRoot.AppendChild(currentNode);
            }
            return ret.DocumentElement.InnerXml;
        }

        #endregion // Public Functions

        #region Private Functions

        /// <summary>
        /// Returns the member name from a lambda such as () =&gt; BC_Types, so notification names
        /// and settings keys follow renames. Any other lambda body, such as a method call, throws
        /// InvalidCastException.
        /// </summary>
        public static string PropNameToString<T>(Expression<Func<T>> expression) {
            return ((MemberExpression)expression.Body).Member.Name;
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression) {
            RaisePropertyChanged(PropNameToString(expression));
        }

        /// <summary>
        /// Silent copies notify nobody. Otherwise the change counts as an edit only after
        /// SettingsLoaded, outside RefreshAll, when no edit is already pending, and for non-Misc_
        /// properties.
        /// </summary>
        protected void RaisePropertyChanged(string propName) {
            if(_bSilent) {
                return;
            }
            if(null != PropertyChanged) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
            if(_settingsLoaded && !_settingsRefreshing && !_settingsHaveChanged && !propName.StartsWith("Misc_")) {
                SettingsChanged();
            }
        }

        /// <summary>
        /// Re-raises PropertyChanged for every public property except Misc_SetupDCO, so bindings
        /// re-read all values after Default or Load. _settingsRefreshing keeps these notifications
        /// from counting as edits.
        /// </summary>
        private void RefreshAll() {
            if(_bSilent) {
                return;
            }
            _settingsRefreshing = true;
            string dcoPropName = PropNameToString(() => Misc_SetupDCO);
            foreach(PropertyInfo pi in properties) {
                if(pi.Name == dcoPropName) {
                    continue;
                }
                RaisePropertyChanged(pi.Name);
            }
            _settingsRefreshing = false;
        }

        #endregion // Private Functions
    }
}
