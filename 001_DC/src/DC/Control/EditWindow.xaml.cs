/*
 * Shows a TestSettings object as text boxes and a check box, lets the user change them, and writes
 * the parsed values back into Settings when OK is pressed. The constructor fills the controls from
 * Settings. The default button only refills the controls, so nothing reaches Settings until the OK
 * handler runs.
 */
namespace DC.Control
{
	using System.Windows;
	using System.Globalization;
	using DC.Shared.Models;
	using System.Windows.Controls;
	using System.Linq.Expressions;
	using DC.Shared.Infrastructure;

	/// <summary>
	/// Window with user interface of operation settings.
	/// </summary>
	public partial class EditWindow : Window
	{
		/// <summary>
		/// Property. Settings of control.
		/// </summary>
		public TestSettings Settings { get; }

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="settings">Settings of control.</param>
		public EditWindow(TestSettings settings)
		{
			// This must run first so the named controls exist, and Settings must be set before
			// Initialization, which reads it.
			InitializeComponent();
			this.Settings = settings;
			this.Initialization();
		}

		/// <summary>
		/// OK button handler: stores the entered values and closes the window.
		/// </summary>
		private void OnButtonClick(object sender, RoutedEventArgs e)
		{
			int tempValue;
			// NumberStyles.None accepts only plain digits, so "-5", " 5" or "1,000" fail; a failed
			// or empty box leaves that setting's old value unchanged.
			if(int.TryParse(TextBoxAmount.Text, NumberStyles.None, System.Globalization.NumberFormatInfo.InvariantInfo, out tempValue))
			{
				this.Settings.Amount = tempValue;
			}
			if(int.TryParse(TextBoxCurrency.Text, NumberStyles.None, System.Globalization.NumberFormatInfo.InvariantInfo, out tempValue))
			{
				this.Settings.Currency = tempValue;
			}
			if(int.TryParse(TextBoxTimeOut1.Text, NumberStyles.None, System.Globalization.NumberFormatInfo.InvariantInfo, out tempValue))
			{
				this.Settings.TimeOut1 = tempValue;
			}
			if(int.TryParse(TextBoxTimeOut2.Text, NumberStyles.None, System.Globalization.NumberFormatInfo.InvariantInfo, out tempValue))
			{
				this.Settings.TimeOut2 = tempValue;
			}
			if(int.TryParse(TextBoxInterval.Text, NumberStyles.None, System.Globalization.NumberFormatInfo.InvariantInfo, out tempValue))
			{
				this.Settings.Interval = tempValue;
			}
			// An empty terminal ID box keeps the stored ID instead of clearing it.
			if(!string.IsNullOrEmpty(TextBoxTerminalID.Text))
			{
				this.Settings.TerminalId = TextBoxTerminalID.Text;
			}
			if(int.TryParse(TextBoxKeyType.Text, NumberStyles.None, System.Globalization.NumberFormatInfo.InvariantInfo, out tempValue))
			{
				this.Settings.KeyType = tempValue;
			}
			// An indeterminate (null) check box state counts as unchecked.
			this.Settings.AdditionalFields = this.CheckBoxOperationVoid.IsChecked ?? false;
			this.Close();
		}

		/// <summary>
		/// Set settings parameters in window elements
		/// </summary>
		private void Initialization()
		{
			this.TextBoxTerminalID.Text = this.Settings.TerminalId;
			this.TextBoxAmount.Text = this.Settings.Amount.ToString();
			this.TextBoxCurrency.Text = this.Settings.Currency.ToString();
			this.TextBoxTimeOut1.Text = this.Settings.TimeOut1.ToString();
			this.TextBoxTimeOut2.Text = this.Settings.TimeOut2.ToString();
			this.TextBoxInterval.Text = this.Settings.Interval.ToString();
			this.TextBoxKeyType.Text = this.Settings.KeyType.ToString();
			this.CheckBoxOperationVoid.IsChecked = this.Settings.AdditionalFields;
		}

		/// <summary>
		/// Default settings button handler
		/// </summary>
		private void OnButtonDefaultClick(object sender, RoutedEventArgs e)
		{
			// Writes only to the controls and leaves the terminal ID box as it is; the values
			// reach Settings only if OK is pressed afterwards.
			this.TextBoxAmount.Text = "1";
			this.TextBoxCurrency.Text = "643";
			this.TextBoxTimeOut1.Text = "60000";
			this.TextBoxTimeOut2.Text = "60000";
			this.TextBoxInterval.Text = "2000";
			this.TextBoxKeyType.Text = "1";
			this.CheckBoxOperationVoid.IsChecked = true;
		}
	}
}
