/*
 * A WPF settings user control that stays disabled until a Ruleset is assigned through the Ruleset
 * property. That setter reads the multi-expand option, creates or reuses a SettingsControlVm as
 * the DataContext, loads saved settings and enables the UI. Handlers edit the view model's
 * barcode, keyword and last-page-type mapping collections by adding, removing or swapping rows by
 * index, and grow their ListViews to show up to seven rows. Opening a section by expander,
 * checkbox or jump box collapses the others unless multi-expand is on. The Ruleset drives Load,
 * OnCanCloseRS, RefreshSetupDCO and SaveClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IdentifyPages.Rul
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Set only through the Ruleset property, which also builds scvm; before that, Load and
        /// OnCanCloseRS return early.
        /// </summary>
        internal Ruleset ruleset;
        /// <summary>
        /// Created on the first Ruleset assignment and kept on later ones, so bindings to the
        /// DataContext survive reassignment.
        /// </summary>
        private SettingsControlVm scvm;

        /// <summary>
        /// While false, BarcodeTypes_SelectionChanged ignores events, so selections made while
        /// LoadBarcodeTypes restores saved settings are not sent back as user changes.
        /// </summary>
        private bool barcodeTypesLoaded = false;
        /// <summary>
        /// One flag per mappings list; once a list holds seven or more rows,
        /// ListViewMappingsDisplayHelper stops resizing it.
        /// </summary>
        private bool bcMappingsDisplayMaxReached = false;
        private bool kwMappingsDisplayMaxReached = false;
        private bool lptMappingsDisplayMaxReached = false;
        /// <summary>
        /// When true, opening a section leaves the other open sections open; read from the
        /// Adv_UI_ExpandMulti setting in the Ruleset setter.
        /// </summary>
        private bool expandMulti = false;

        /// <summary>
        /// Parallel lists: the checkbox at index i belongs to the expander at index i. The jump
        /// box's SelectedIndex also indexes listExpSections, so its items must follow the same
        /// order.
        /// </summary>
        private List<Expander> listExpSections;
        private List<CheckBox> listChkSections;

        #endregion // Fields

        #region Constructor(s)

        /// <summary>
        /// The static constructor.
        /// </summary>
        static SettingsControl()
        {
            // Sets the tooltip show duration to Int32.MaxValue milliseconds for every
            // DependencyObject, so tooltips stay up while hovered; the empty catch ignores a
            // failed override, for example when the metadata was already overridden.
            try
            {   // https://stackoverflow.com/a/2587950
                System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(
                    typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            }
            catch { }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsControl"/> class.
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();

            // The eight sections in display order; the checkbox list below must match it entry for
            // entry.
            listExpSections = new List<Expander>() { expBlank, expScanSrc, expBarcodes,
                                                     expRecog, expFingerprints, expKeywords, expCC, expLastType};
            listChkSections = new List<CheckBox>() { chkBlank, chkScanSrc, chkBarcode,
                                                     chkRecognition, chkFingerprint, chkKeyword, chkCC, chkLastType};

            // Kept disabled until the Ruleset setter has a view model to bind and has loaded it.
            MainUserControl.IsEnabled = false;
            // https://stackoverflow.com/a/13670709
            lstBCMappings.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ListViewHeaderColumnThumb_DragDelta), true);
            // As with the barcode list above, handledEventsToo is true, so the width clamp still
            // runs after the column header has handled the drag itself.
            lstKeyMappings.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ListViewHeaderColumnThumb_DragDelta), true);
            lstPTMappings.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ListViewHeaderColumnThumb_DragDelta), true);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // SettingsLoaded is kept out of Load because Load also runs from the Ruleset setter,
            // from the ruleset's "Close" notification and after discarding changes.
            scvm.SettingsLoaded(); // Don't put in Load() which is used by ruleset.CheckSettingsLoaded(); 
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SettingsControl"/> class.
        /// </summary>
        ~SettingsControl()
        {
            barcodeTypesLoaded = false;
            bcMappingsDisplayMaxReached = false;
            expandMulti = false;
            kwMappingsDisplayMaxReached = false;
            listChkSections = null;
            listExpSections = null;
            lptMappingsDisplayMaxReached = false;
            ruleset = null;
            scvm = null;
        }

        #endregion // Constructor(s)
        #region Barcode Events

        private void BarcodeTypes_Loaded(object sender, RoutedEventArgs e)
        {
            // Item containers may not exist yet here; LoadBarcodeTypes then returns early and is
            // retried whenever Load runs.
            LoadBarcodeTypes();
        }

        private void BarcodeTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped before the first completed load and while saved selections are being
            // restored.
            if (!barcodeTypesLoaded) return;
            ListBox listBox = (ListBox)sender;

            // Passes false, the opposite of the restore path in LoadBarcodeTypes.
            UpdateBarcodesSelection(listBox.ItemContainerGenerator, false);
        }

        #endregion // Barcode Events

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null || listExpSections == null) return;
            CheckBox chkBox = (CheckBox)sender;

            // Only checking a box opens its section; unchecking leaves the expanders as they are.
            if (chkBox.IsChecked == true)
            {
                // Relies on the two section lists being in the same order.
                int i = listChkSections.IndexOf(chkBox);
                Expander_Expanded(listExpSections[i], null);
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender == null || listExpSections == null) return;
            Expander exp = (Expander)sender;

            foreach (Expander ex in listExpSections)
            {
                // Example: with expandMulti false, expanding expRecog collapses all seven others;
                // with it true, open sections stay open and only exp is forced open.
                ex.IsExpanded = (ex == exp) || (expandMulti && ex.IsExpanded);
            }
        }

        /// <summary>
        /// Helper to walk the visual tree to get a specific descendant.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static System.Windows.Media.Visual GetDescendantByType(System.Windows.Media.Visual element, Type type)
        {
            // Depth-first search returning the first visual whose runtime type equals type
            // exactly; subclasses of type do not match.
            if (element == null) return null;
            if (element.GetType() == type) return element;

            System.Windows.Media.Visual foundElement = null;
            // ApplyTemplate builds a templated control's visual children so they can be searched
            // before layout has run.
            if (element is FrameworkElement) (element as FrameworkElement).ApplyTemplate();
            // The first non-null result from a child's subtree ends the loop.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                System.Windows.Media.Visual visual = System.Windows.Media.VisualTreeHelper.GetChild(element, i) as System.Windows.Media.Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null) break;
            }

            return foundElement;
        }

        private double GetListViewDisplaySize(ListView lv, int displayNum)
        {
            // -1 tells the caller that containers are not generated yet or the list is empty, so
            // no size can be measured.
            if (lv.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated || !lv.HasItems) return -1;

            // Acquire the Header & SCV before referencing
            GridViewHeaderRowPresenter gvhrp = GetDescendantByType(lv, typeof(GridViewHeaderRowPresenter)) as GridViewHeaderRowPresenter;
            // Takes the header row presenter's first child as the column header to measure.
            GridViewColumnHeader gvh = System.Windows.Media.VisualTreeHelper.GetChild(gvhrp, 0) as GridViewColumnHeader;
            if (gvh == null) return lv.MinHeight;

            ListViewItem lvi = lv.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
            if (lvi != null)
            {
                // Uses the first row's height for every row. Example: row 22, header 25, 10 items,
                // displayNum 7 gives 22 * 7 + 25 = 179.
                return lvi.ActualHeight * Math.Min(displayNum, lv.Items.Count) + gvh.ActualHeight;
            }
            return lv.MinHeight;
        }

        private void JumpBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null || listExpSections == null) return;
            var cb = (ComboBox)sender;
            // The selected index opens the matching section directly.
            Expander_Expanded(listExpSections[cb.SelectedIndex], null);
        }

        /// <summary>
        /// Handles the DragDelta event of the ListViewHeaderColumnThumb control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private void ListViewHeaderColumnThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A column resize gripper's TemplatedParent is its GridViewColumnHeader; drags from
            // other thumbs return at the null check.
            System.Windows.Controls.Primitives.Thumb t = e.OriginalSource as System.Windows.Controls.Primitives.Thumb;
            GridViewColumnHeader gvColumnHeader = t.TemplatedParent as GridViewColumnHeader;
            if (gvColumnHeader == null) return;

            // Keeps a dragged column within its header's limits. Example: MinWidth 50 and a drag
            // down to 40 sets Width to 65; above MaxWidth the width is set to MaxWidth exactly.
            if (gvColumnHeader.Column.ActualWidth < gvColumnHeader.MinWidth)
                {  // add a little more padding for the scrollbar column
                gvColumnHeader.Column.Width = gvColumnHeader.MinWidth + 15;
            }
            else if (gvColumnHeader.Column.ActualWidth > gvColumnHeader.MaxWidth)
            { gvColumnHeader.Column.Width = gvColumnHeader.MaxWidth; }
        }

        private void ListViewMappings_Loaded(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;

            // Each list passes its own flag by ref so the helper updates the matching field.
            if (lv == lstBCMappings) ListViewMappingsDisplayHelper(lv, ref bcMappingsDisplayMaxReached);
            else if (lv == lstKeyMappings) ListViewMappingsDisplayHelper(lv, ref kwMappingsDisplayMaxReached);
            else if (lv == lstPTMappings) ListViewMappingsDisplayHelper(lv, ref lptMappingsDisplayMaxReached);
            else throw new ArgumentException("Unknown ListView");
        }

        private void ListViewMappingsDisplayHelper(ListView listView, ref bool displayMaxReached)
        {
            if (displayMaxReached) return;
            // Asks for the height of seven rows, or fewer if the list holds fewer.
            double dlvd = GetListViewDisplaySize(listView, 7);
            if (dlvd != -1)
            {
                // The list only grows. Example: computed 179, MinHeight 100, ActualHeight 150
                // gives 189, so Height becomes 189. With ActualHeight 200 the result is 210, and
                // since 210 - 10 equals ActualHeight, Height stays unchanged.
                dlvd = Math.Max(Math.Max(dlvd, listView.MinHeight), listView.ActualHeight) + 10;
                listView.Height = dlvd - 10 == listView.ActualHeight ? listView.Height : dlvd;

                // Once seven rows are showing, later calls return at once, and rows beyond seven
                // scroll.
                displayMaxReached = listView.Items.Count >= 7;
            }
        }

        private void LoadBarcodeTypes()
        {
            ListBox lb = lstBCTypes;
            // Cleared first so selection events raised while restoring are ignored, and stays
            // false if loading returns early.
            barcodeTypesLoaded = false;
            // Wait for UI element to get generated before readjusting the height to fit the list
            if (lb.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated || !lb.HasItems) return;
            // Average item height times ten, capped at MaxHeight. Example: ActualHeight 60 with 3
            // items gives 20 * 10 = 200, unless MaxHeight is smaller.
            lb.Height = Math.Min(lb.MaxHeight, (lb.ActualHeight / lb.Items.Count) * 10);
            UpdateBarcodesSelection(lb.ItemContainerGenerator, true);
            barcodeTypesLoaded = true;
        }

        #region Mappings Events
        #region BC

        private void BarcodeMappingsAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds an empty row, then lets the list grow toward seven visible rows.
            scvm.BC_Mappings.Add(new SettingsControlVm.BarcodeMapping());
            ListViewMappingsDisplayHelper(lstBCMappings, ref bcMappingsDisplayMaxReached);
        }

        private void BarcodeMappingsMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // The button's CommandParameter carries the row index as a boxed int.
            int rowIdx = (int)((Button)sender).CommandParameter;

            // The last row has no row below it to swap with.
            if (rowIdx == scvm.BC_Mappings.Count - 1) return;

            var itemToMove = scvm.BC_Mappings[rowIdx];
            scvm.BC_Mappings[rowIdx] = scvm.BC_Mappings[rowIdx + 1];
            scvm.BC_Mappings[rowIdx + 1] = itemToMove;
        }

        private void BarcodeMappingsMoveUp_Click(object sender, RoutedEventArgs e)
        {
            int rowIdx = (int)((Button)sender).CommandParameter;

            // The first row has no row above it to swap with.
            if (rowIdx == 0) return;

            var itemToMove = scvm.BC_Mappings[rowIdx];
            scvm.BC_Mappings[rowIdx] = scvm.BC_Mappings[rowIdx - 1];
            scvm.BC_Mappings[rowIdx - 1] = itemToMove;
        }

        private void BarcodeMappingsRemove_Click(object sender, RoutedEventArgs e)
        {
            // Removing a row does not shrink the list or reset its display flag.
            scvm.BC_Mappings.RemoveAt((int)((Button)sender).CommandParameter);
        }

        #endregion // BC
        #region KEY

        private void KeywordMappingsAdd_Click(object sender, RoutedEventArgs e)
        {
            // Same add-then-resize step as for barcode mappings, on Keyword_Mappings.
            scvm.Keyword_Mappings.Add(new SettingsControlVm.KeywordMapping());
            ListViewMappingsDisplayHelper(lstKeyMappings, ref kwMappingsDisplayMaxReached);
        }

        private void KeywordMappingsMoveDown_Click(object sender, RoutedEventArgs e)
        {
            int rowIdx = (int)((Button)sender).CommandParameter;

            // Same bounds check and swap as the barcode move-down, on Keyword_Mappings.
            if (rowIdx == scvm.Keyword_Mappings.Count - 1) return;

            var itemToMove = scvm.Keyword_Mappings[rowIdx];
            scvm.Keyword_Mappings[rowIdx] = scvm.Keyword_Mappings[rowIdx + 1];
            scvm.Keyword_Mappings[rowIdx + 1] = itemToMove;
        }

        private void KeywordMappingsMoveUp_Click(object sender, RoutedEventArgs e)
        {
            int rowIdx = (int)((Button)sender).CommandParameter;

            if (rowIdx == 0) return;

            var itemToMove = scvm.Keyword_Mappings[rowIdx];
            scvm.Keyword_Mappings[rowIdx] = scvm.Keyword_Mappings[rowIdx - 1];
            scvm.Keyword_Mappings[rowIdx - 1] = itemToMove;
        }

        private void KeywordMappingsRemove_Click(object sender, RoutedEventArgs e)
        {
            scvm.Keyword_Mappings.RemoveAt((int)((Button)sender).CommandParameter);
        }

        #endregion // KEY
        #region LPT

        private void LastTypeMappingsAdd_Click(object sender, RoutedEventArgs e)
        {
            // Same add-then-resize step, on LastType_Mappings with a PageTypeMapping row.
            scvm.LastType_Mappings.Add(new SettingsControlVm.PageTypeMapping());
            ListViewMappingsDisplayHelper(lstPTMappings, ref lptMappingsDisplayMaxReached);
        }

        private void LastTypeMappingsMoveDown_Click(object sender, RoutedEventArgs e)
        {
            int rowIdx = (int)((Button)sender).CommandParameter;

            if (rowIdx == scvm.LastType_Mappings.Count - 1) return;

            var itemToMove = scvm.LastType_Mappings[rowIdx];
            scvm.LastType_Mappings[rowIdx] = scvm.LastType_Mappings[rowIdx + 1];
            scvm.LastType_Mappings[rowIdx + 1] = itemToMove;
        }

        private void LastTypeMappingsMoveUp_Click(object sender, RoutedEventArgs e)
        {
            int rowIdx = (int)((Button)sender).CommandParameter;

            if (rowIdx == 0) return;

            var itemToMove = scvm.LastType_Mappings[rowIdx];
            scvm.LastType_Mappings[rowIdx] = scvm.LastType_Mappings[rowIdx - 1];
            scvm.LastType_Mappings[rowIdx - 1] = itemToMove;
        }

        private void LastTypeMappingsRemove_Click(object sender, RoutedEventArgs e)
        {
            scvm.LastType_Mappings.RemoveAt((int)((Button)sender).CommandParameter);
        }

        #endregion // LPT
        #region Event Helper Functions

        private void PopupErrorClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Misc_ErrorMsg resets the view model's error text.
            scvm.Misc_ErrorMsg = "";
        }

        private void UpdateBarcodesSelection(ItemContainerGenerator icg, bool loadSavedSettingsToUI)
        {
            scvm.BC_Selection(icg, loadSavedSettingsToUI);
        }

        #endregion // Event Helper Functions
        #endregion // Mappings Events
        #region Internal Methods

        /// <summary>
        /// Loads this instance.
        /// </summary>
        internal void Load()
        {
            // Returns early until a Ruleset is assigned.
            if (ruleset == null || scvm == null) return;

            scvm.Load(ruleset);
            // Re-applies saved barcode selections once the list's containers exist.
            LoadBarcodeTypes();
        }

        /// <summary>
        /// Called when [can close rs].
        /// </summary>
        /// <returns></returns>
        internal bool OnCanCloseRS()
        {
            // With no ruleset, view model or parent, closing is allowed without a prompt.
            if (ruleset == null || scvm == null || this.Parent == null) return true;
            bool canClose = true;

            if (scvm.SettingsHaveChangedEx())
            {
                // Yes saves, No reloads the saved settings and drops the edits, Cancel keeps the
                // ruleset open; only Cancel returns false.
                MessageBoxResult mbr = MessageBox.Show(string.Format(Properties.Resources.msgBoxTextSaveChanges, Properties.Resources.rulesetName),
                    Properties.Resources.msgBoxTitleSaveChanges, MessageBoxButton.YesNoCancel);
                if (mbr == MessageBoxResult.Yes)
                {
                    SaveClick(null, null);
                }
                else if (mbr == MessageBoxResult.No)
                {
                    Load();
                }
                canClose = mbr != MessageBoxResult.Cancel;
            }

            return canClose;
        }

        internal void RefreshSetupDCO(TDCOLib.IDCOSetup setupDCO)
        {
            // Ignored before the view model exists; the ruleset passes null when its setup DCO is
            // being locked or cleared.
            if (scvm != null) scvm.Misc_SetupDCO = setupDCO;
        }

        #endregion // Internal Methods
        #region Internal Properties

        /// <summary>
        /// The Rule-set associated with this instance of the control.
        /// </summary>
        internal Ruleset Ruleset { get { return ruleset; }
            set
            {
                ruleset = value;
                string expandMultiSetting = ruleset.AppString("Adv_UI_ExpandMulti", true);
                // A value that is not "true" or "false", blank included, keeps the current setting.
                bool expandMultiValue;
                expandMulti = Boolean.TryParse(expandMultiSetting, out expandMultiValue) ? expandMultiValue : expandMulti;

                // Uses the app info and setup DCO held by the ruleset, which CheckSettingsLoaded
                // checks are both non-null before assigning this property.
                scvm = scvm ?? new SettingsControlVm(ruleset._appInfo, ruleset._dcoSetup, ruleset);
                this.DataContext = scvm;

                Load(); // SettingsControl_Loaded happens too early, this is called after ruleset assignment

                // The UI becomes usable only after the view model holds loaded settings.
                MainUserControl.IsEnabled = true;
            }
        }

        #endregion // Internal Properties

        internal void SaveClick(object sender, RoutedEventArgs e)
        {
            // Nothing to save before a Ruleset is assigned.
            if (scvm == null) return;

            scvm.Save();
            // Fires "Save" on the ruleset with DialogResult.OK only after the view model has
            // saved.
            this.Ruleset.FireEvent("Save", System.Windows.Forms.DialogResult.OK);
        }
    }
}
