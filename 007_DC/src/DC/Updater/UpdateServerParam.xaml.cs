/*
 * Opens a window bound to its own new UpdateServerParamModel. Its Close button only closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using DC.Updater.ViewModels;

namespace DC.Updater
{
    /// <summary>
    /// Логика взаимодействия для UpdateServerParam.xaml
    /// </summary>
    public partial class UpdateServerParam : Window
    {
        public UpdateServerParam()
        {
            InitializeComponent();
            DataContext = new UpdateServerParamModel();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
