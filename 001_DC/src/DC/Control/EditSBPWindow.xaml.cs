/*
 * Shows a dialog that edits a TestSettingsSBP object in place. The constructor fills the text
 * boxes from the given settings, and the default button overwrites the numeric boxes with fixed
 * values. The confirm button copies back each box that parses into that same object, then closes.
 * The caller sees the changes through its own reference.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DC.Control.Models;

namespace DC.Control
{
    /// <summary>
    /// Interaction logic for EditSBPWindow.xaml
    /// </summary>
    public partial class EditSBPWindow : Window
    {
        public EditSBPWindow(TestSettingsSBP settings)
        {
            InitializeComponent();

            Settings = settings;

            // Must run after InitializeComponent and the Settings assignment, because it reads
            // both the named text boxes and Settings.
            Initialization();            
        }

        public TestSettingsSBP Settings { get; }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // NumberStyles.None accepts plain digits only, so text like " 5", "-5" or "1,000"
            // fails to parse and leaves that setting unchanged.
            int value;
            if (int.TryParse(TextBoxAmount.Text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                Settings.Amount = value;
            }

            if (int.TryParse(TextBoxCurrency.Text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                Settings.Currency = value;
            }

            if (int.TryParse(TextBoxTimeOut.Text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                Settings.TimeOut = value;
            }

            if (int.TryParse(TextBoxCodelifetime.Text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                Settings.Codelifetime = value;
            }

            if (int.TryParse(TextBoxInterval.Text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                Settings.Interval = value;
            }

            // An empty box keeps the previous terminal id instead of clearing it.
            if (!string.IsNullOrEmpty(TextBoxTerminalID.Text))
            {
                Settings.TerminalId = TextBoxTerminalID.Text;
            }

            Close();
        }

        private void Initialization()
        {                 
            TextBoxTerminalID.Text = Settings.TerminalId;
            TextBoxAmount.Text = Settings.Amount.ToString();
            TextBoxCurrency.Text = Settings.Currency.ToString();
            TextBoxTimeOut.Text = Settings.TimeOut.ToString();
            TextBoxCodelifetime.Text = Settings.Codelifetime.ToString();
            TextBoxInterval.Text = Settings.Interval.ToString();
        }

        /// <summary>
        /// Only fills the boxes and leaves the terminal id box as is; nothing reaches Settings
        /// until the confirm button is clicked.
        /// </summary>
        private void OnButtonDefaultClick(object sender, RoutedEventArgs e)
        {
            TextBoxAmount.Text = "1";
            TextBoxCurrency.Text = "643";
            TextBoxTimeOut.Text = "120000";
            TextBoxCodelifetime.Text = "10";
            TextBoxInterval.Text = "2000";
        }
    }
}
