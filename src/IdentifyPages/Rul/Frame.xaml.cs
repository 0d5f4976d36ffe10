using System.Windows;

namespace IdentifyPages.Rul
{
    /// <summary>
    /// The window that ShowRuleset opens: the ruleset's control above a Save and a Cancel button.
    /// </summary>
    public partial class Frame : Window
    {
        private readonly Ruleset ruleset;

        /// <summary>
        /// Initializes a new instance of the <see cref="Frame"/> class.
        /// </summary>
        /// <param name="ruleset">The ruleset whose control is shown.</param>
        public Frame(Ruleset ruleset)
        {
            InitializeComponent();
            this.ruleset = ruleset;
            Title = Properties.Resources.rulesetName;
            RulesetContent.Content = ruleset.GetRulesetControl();
            // The control lives as long as the ruleset: let it go so that the next window can show it.
            Closed += (sender, e) => RulesetContent.Content = null;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Save the way the host does.
            ruleset.Set("Save", null);
            ruleset.Result = System.Windows.Forms.DialogResult.OK;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ruleset.Result = System.Windows.Forms.DialogResult.Cancel;
            DialogResult = false;
        }
    }
}
