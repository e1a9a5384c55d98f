using System.Reflection;
using System.Windows;
using DC.Shared.Helpers;
using DC.Updater.Models;
using DC.Updater.ViewModels;
using DualConnector.Helpers;

namespace DC.Updater
{
	/// <summary>
	/// Логика взаимодействия для App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Поля
		/// <summary>
		/// The trace source is named after the declaring class, here App.
		/// </summary>
		private static TraceSourceHelper _traceHelper = new TraceSourceHelper(MethodBase.GetCurrentMethod().DeclaringType.Name);
		private LogHelper _logHelper;
		private System.Diagnostics.SourceSwitch sourceSwitch = new System.Diagnostics.SourceSwitch("SourceSwitch", "Verbose");
		#endregion

		
		/// <summary>
		/// Static so that MessageBoxShow can skip dialogs. It is only set while the arguments are
		/// parsed, which happens after MainWindowModel is built, so messages raised during that
		/// construction are never suppressed.
		/// </summary>
		public static bool silentMode = false;
		// Флаги запуска
		private const string FLAG_OPTIONS = "-options";
		private const string FLAG_VERBOSE = "-verbose";
		private const string FLAG_HELP_1 = "--help";
		private const string FLAG_HELP_2 = "-help";
		private const string FLAG_HELP_3 = "/?";
		private const string FLAG_HELP_4 = "-h";
		public const string FLAG_SILENT_1 = "--silent";
		public const string FLAG_SILENT_2 = "-s";
		public const string FLAG_DOWNLOAD = "-d";
		public const string FLAG_UPLOAD = "-u";
		// Строки сообщений
		public const string CAPTION = "DC Updater";
		private const string HELP_TEXT = "DCUpdater Version {0}. \r\nDualConnector Updater Help";

		private void App_Startup(object sender, StartupEventArgs e)
		{
			// Флаг вывода текста помощи
			bool helpWriteText = false;

			// Флаг запуска обновления в тихом режиме
			bool silentDownload = false;
			
			// Флаг выгрузки логов в тихом режиме
			bool silentUpload = false;
			// Обработчик события "Выход из программы"
			Current.Exit += Current_Exit;

			// Загрузчик файла конфигурации
			string loadConfigPath = System.IO.Path.Combine(PathsHelper.GetInstallFolder(), "updater");
			// Инициализация объекта LogHelper, по умолчанию пишется общий лог и лог программы
			if (_logHelper == null)
			{
				_logHelper = new LogHelper(_traceHelper);
			}
			// Logging is initialised before the model is created so the model can write to the
			// log.
			_logHelper.Initialise(loadConfigPath);

            #region Обработка модели
			// Создаём объект модели
			var mainWindowModel = new MainWindowModel(ref _logHelper);
			// Если файл конфигурации не загрузился, программа закрывается
			if (MainWindowModel.Configuration == null)
			{
				Current.Shutdown();
				return;
			}
            #endregion

            #region Обработка параметров запуска программы
			// Обработка параметров запуска программы
			for(int i = 0; i != e.Args.Length; i++)
			{
				if((e.Args[i] == FLAG_OPTIONS) || e.Args[i] == FLAG_VERBOSE)
				{

				}
				else if(e.Args[i] == FLAG_SILENT_1)
				{
					silentMode = true;
					
				}
				else if(e.Args[i] == FLAG_SILENT_2)
				{
					silentMode = true;
					
				}
				else if(e.Args[i] == FLAG_UPLOAD)
				{
					silentUpload = true;
				}
				else if(e.Args[i] == FLAG_DOWNLOAD)
				{
					silentDownload = true;
				}
				else if(e.Args[i] == FLAG_HELP_1)
				{
					helpWriteText = true;
					break;
				}
				else if(e.Args[i] == FLAG_HELP_2)
				{
					helpWriteText = true;
					break;
				}
				else if(e.Args[i] == FLAG_HELP_3)
				{
					helpWriteText = true;
					break;
				}
				else if(e.Args[i] == FLAG_HELP_4)
				{
					helpWriteText = true;
					break;
				}
				
			}
			#endregion

			// A missing OrgName opens a modal dialog and then exits. In silent mode it only
			// exits, so a run from a scheduled task does not wait for a person.
			if(string.IsNullOrEmpty(MainWindowModel.Configuration?.OrgName))
			{
				if(!silentMode)
				{
					OrgDialogView window = new OrgDialogView(mainWindowModel);
					window.ShowDialog();
				}
				Current.Shutdown();
				return;
			}
			// The window is built in every mode but only shown in interactive mode.
			var mainWindow = new MainWindow();
			
			mainWindow.SetModel(mainWindowModel);
			
			
			#region Запуск программы
			
			// Help takes priority over silent mode.
			if(helpWriteText == true)
			{
				MessageBox.Show(string.Format(HELP_TEXT, Assembly.GetExecutingAssembly().GetName().Version), Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				Current.Shutdown();
			}
			else if(silentMode)
			{
				LogHelper.GetTrace.TraceInformation("Запуск в тихом режиме");
				// When both -d and -u are given, only the update runs.
				if(silentDownload)
				{
					UpdaterViewModel updaterView = new UpdaterViewModel();
					// Файл с настройками обновления
					string versionFile = "version.xml";
					// Вызов метода обновления
					updaterView.GetUpdate(versionFile, false);
				}
				else if(silentUpload)
				{
					UploadLogsViewModel uploadLogs = new UploadLogsViewModel();
					uploadLogs.UploadLog();
				}
				
				// Выгрузка из памяти экземпляра класса
				Current?.Shutdown();
			}
			else
			{
				mainWindow.Show();
			}
			#endregion // Запуск программы
		}

		/// <summary>
		/// Обработчик события выхода из программы
		/// </summary>
		private void Current_Exit(object sender, ExitEventArgs e)
		{
			LogHelper.GetTrace.TraceInformation("Завершение работы программы");
			LogHelper.Flush();
		}

		/// <summary>
		/// Метод отображает модальное окно
		/// </summary>
		/// <param name="messageBoxText">Текст сообщения</param>
		/// <param name="button">Кнопки, которые отображается в модальном окне: OK, Yes, No, Cancel</param>
		/// <returns>возвращается нажатая клавиша</returns>
		public static MessageBoxResult MessageBoxShow(string messageBoxText, MessageBoxButton button)
		{
			// Unlike the single-text overload, this one and the custom Yes/No overloads below
			// always show a dialog, even in silent mode.
			return MessageBox.Show(messageBoxText, App.CAPTION, button);
		}

		public static void MessageBoxShow(string messageBoxText, string caption = "DC Updater")
		{
			if(silentMode)
			{
				LogHelper.GetTrace.TraceInformation("Message: {0}", messageBoxText);
				return;
			}
			MessageBox.Show(messageBoxText, caption);
		}

		public static MessageBoxResult MessageBoxShow(string messageBoxText, string buttonYes, string buttonNo)
		{
			return CustomMessageBox.ShowYesNo(messageBoxText, App.CAPTION, buttonYes, buttonNo);
		}
		public static MessageBoxResult MessageBoxShow(string messageBoxText, string buttonYes, string buttonNo, string buttonCancel)
		{
			MessageBoxResult _Result;
			// A null cancel text gives a dialog with two buttons only.
			if (buttonCancel != null)
			{
				_Result = CustomMessageBox.ShowYesNoCancel(messageBoxText, App.CAPTION, buttonYes, buttonNo, buttonCancel);
			}
			else
			{
				_Result = CustomMessageBox.ShowYesNo(messageBoxText, App.CAPTION, buttonYes, buttonNo);
			}
			return _Result;
		}
	}
}
