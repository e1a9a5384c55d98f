using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DC.Updater.ViewModels;
using DualConnector.Helpers;

namespace DC.Updater
{
	/// <summary>
	/// Логика взаимодействия для UploadLogsView.xaml
	/// </summary>
	public partial class UploadLogsView : UserControl
	{
		private UploadLogsViewModel _model;

		public UploadLogsView()
		{
			InitializeComponent();
			DataContext = _model = new UploadLogsViewModel();
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Сервер"
		/// </summary>
		private void ServerButton_Click(object sender, RoutedEventArgs e)
		{
			// Allows only one log server window at a time; further clicks are ignored.
			if(Application.Current.Windows
				.OfType<LogServerParamView>()
				.FirstOrDefault() == null)
			{
				LogServerParamView logServerParam = new LogServerParamView();
				logServerParam.Show();
			}
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Настройка"
		/// </summary>
		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			if(Application.Current.Windows
				.OfType<LogParamView>()
				.FirstOrDefault() == null)
			{
				LogParamView logParam = new LogParamView();
				logParam.Show();
			}
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Выгрузить"
		/// </summary>
		private void UploadButton_Click(object sender, RoutedEventArgs e)
		{
			// Only FileNotFoundException is handled here. Any other exception from UploadLog
			// leaves the handler.
			try
			{
				_model.UploadLog();
			}
			catch(System.IO.FileNotFoundException erFile)
			{
				LogHelper.GetTrace.TraceError(erFile.Message);
				// In silent mode this overload logs the text instead of showing a dialog.
				App.MessageBoxShow(erFile.Message);
			}
		}
	}
}
