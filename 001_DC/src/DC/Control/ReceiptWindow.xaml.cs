namespace DC.Control
{
	using System;
	using System.IO;
	using System.Text;
	using System.Windows;
	using System.ComponentModel;

	/// <summary>
	/// Class for receipt outputs.
	/// </summary>
	public partial class ReceiptWindow : Window
	{
		/// <summary>
		/// Variable for receipt.
		/// </summary>
		private string receip;

		/// <summary>
		/// Constructor for class ReceiptWindow.
		/// </summary>
		public ReceiptWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Name file for save.
		/// </summary>
		private static string defaultReceiptFileName = "Receipt.txt";
		private static string defaultReportFileName = "Report.txt";

		/// <summary>
		/// Signature of function.
		/// </summary>
		/// <param name="data">Data for output.</param>
		/// <param name="saveButton">Show the save button.</param>
		/// <param name="report">True: data is a report, false: data is a receipt.</param>
		public ReceiptWindow(string data, bool saveButton, bool report) : this(data)
		{
			// The chained constructor has already shown the data; report only chooses the file
			// name used by Save.
			this.report = report;
			if(saveButton)
			{
				// Shifts OK left to make room for Save: the XAML margin 150,5,150,5 becomes
				// 75,5,300,5.
				var _margin = this.OkButton.Margin;
				_margin.Left /= 2.0;
				_margin.Right *= 2.0;
				this.OkButton.Margin = _margin;

				this.SaveButton.Visibility = Visibility.Visible;
				this.SaveButton.IsEnabled = true;
			}
		}

		/// <summary>
		/// Signature of function. Constructor for receipt the parent class.
		/// </summary>
		/// <param name="data">Data for output.</param>
		public ReceiptWindow(String data) : this()
		{
			this.Closing += ReceiptCancelEventHandler;
			this.Initialization(data);
		}

		/// <summary>
		/// Function for initialization of data in the receipt windows.
		/// </summary>
		/// <param name="data">Data for output.</param>
		private void Initialization(string data)
		{
			// With null or empty data the text box stays empty and receip stays null, so Save
			// writes nothing.
			if(!string.IsNullOrEmpty(data))
			{
				this.receip = data;
				this.TextReceipt.Text = data;
			}
		}

		/// <summary>
		/// Handler for exit from the receipt.
		/// </summary>
		/// <param name="sender">Element that generates an event.</param>
		/// <param name="e">Event context.</param>
		private void ReceiptCancelEventHandler(object sender, CancelEventArgs e) { }

		/// <summary>
		/// Handler for event "button click".
		/// </summary>
		/// <param name="sender">Element that generates an event.</param>
		/// <param name="e">Event context.</param>
		private void OnButtonClick(Object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private bool report;
		private void OnSaveButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!string.IsNullOrEmpty(this.receip))
				{
					// Relative name, so the file lands in the current working directory:
					// Report.txt for reports, Receipt.txt for receipts.
					var defaultfile = this.report ? ReceiptWindow.defaultReportFileName : ReceiptWindow.defaultReceiptFileName;
					using(FileStream fs = new FileStream(defaultfile, FileMode.OpenOrCreate, FileAccess.Write))
					{
						using(StreamWriter sw = new StreamWriter(fs, Encoding.Default))
						{
							// OpenOrCreate does not truncate, so the old content is dropped here;
							// otherwise a shorter text would leave the tail of the previous file.
							fs.SetLength(0);
							// WriteLine adds a trailing line break; Encoding.Default is the system
							// ANSI code page on .NET Framework.
							sw.WriteLine(String.Format("{0}", this.receip));
						}
					}
				}
			}
			catch(Exception) { }
		}
	}
}
