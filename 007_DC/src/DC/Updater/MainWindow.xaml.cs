/*
 * Hosts the updater's main settings window around a MainWindowModel supplied through SetModel
 * after construction, which also becomes the DataContext for bindings. Save runs four model steps
 * and reports failures in a logged message box. Closing the window calls the model's Close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using DC.Updater.Models;
using DC.Updater.ViewModels;
using DualConnector.Helpers;

namespace DC.Updater
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private MainWindowModel _model;
		public MainWindow()
		{
			InitializeComponent();
			Closing += MainWindow_Closing;
			main();
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// The null-conditional call lets the window close even if SetModel was never called.
			_model?.Close();
		}

		internal void SetModel(MainWindowModel model)
		{
			DataContext = _model = model;
		}

		private void main()
		{
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Сохранить"
		/// </summary>
		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			// The four calls run in sequence, so an exception in one skips the rest. A
			// FileNotFoundException is reported as the missing task scheduler library.
			try
			{
				_model.SaveConfig();
				_model.SaveRegistry();
				_model.UpdateSchtasks();
				_model.UploadSchtasks();
			}
			catch(FileNotFoundException fileErr)
			{
				LogHelper.GetTrace.TraceError(fileErr.Message);
				App.MessageBoxShow("Ошибка: нет файла Microsoft.Win32.TaskScheduler.dll");
			}
			catch(Exception err)
			{
				LogHelper.GetTrace.TraceError(err.Message);
				App.MessageBoxShow(err.Message);
			}
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Выход"
		/// </summary>
		private void ButtonExit_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}
	}
}
