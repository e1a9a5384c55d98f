using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DC.Updater.ViewModels;

namespace DC.Updater
{
	/// <summary>
	/// Логика взаимодействия для UpdaterView.xaml
	/// </summary>
	public partial class UpdaterView : UserControl
	{
		private UpdaterViewModel _updaterViewModel;

		public UpdaterView()
		{
			InitializeComponent();
			InitializeControls();
			// This view builds its own UpdaterViewModel. It is not the MainWindowModel that App
			// passes to the window.
			DataContext = _updaterViewModel = new UpdaterViewModel();
		}

		/// <summary>
		/// Items are appended to any already present. Items[0] is selected whenever the box is
		/// non-empty afterwards, and that may be an older item. An empty list on an empty box
		/// leaves nothing selected.
		/// </summary>
		public static void InitializeCombobox(ComboBox comboBox, List<string> list)
		{
			foreach (var item in list)
			{
				comboBox.Items.Add(item);
			}
			if(comboBox.Items.Count > 0)
			{
				comboBox.SelectedItem = comboBox.Items[0];
			}
		}

		private void InitializeControls()
		{

		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Обновить"
		/// </summary>
		private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
		{
			// Файл с настройками обновления
			string versionFile = "version.xml";
			// Вызов метода обновления
			_updaterViewModel.GetUpdate(versionFile, false);
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Сервер"
		/// </summary>
		private void ButtonServer_Click(object sender, RoutedEventArgs e)
		{
			// Keeps at most one server settings window. A second click does nothing and does not
			// bring the open window forward.
			if(Application.Current.Windows
				.OfType<UpdateServerParam>()
				.FirstOrDefault() == null)
			{
				UpdateServerParam updateServerParam = new UpdateServerParam();
				updateServerParam.Show();
			}
		}

		/// <summary>
		/// Обработчик события нажатия на кнопку "Откатить"
		/// </summary>
		private void ButtonDowngrade_Click(object sender, RoutedEventArgs e)
		{
			// Файл с настройками отката
			string versionFile = "oldVersion.xml";
			// Вызов метода обновления программы
			_updaterViewModel.GetUpdate(versionFile, true);
		}
	}
}
