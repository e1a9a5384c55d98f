/*
 * Window for choosing a log folder. It creates its own LogParamViewModel as DataContext, and the
 * browse button writes the chosen folder into the model's Path.
 */
using System.Windows;
using DC.Updater.ViewModels;

namespace DC.Updater
{
    /// <summary>
    /// LogParamView.xaml 的交互逻辑
    /// </summary>
    public partial class LogParamView : Window
    {
        private LogParamViewModel _model;
        public LogParamView()
        {
            InitializeComponent();
            DataContext = _model = new LogParamViewModel();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms folder dialog is disposed by the using block. A cancelled dialog leaves
            // Path unchanged.
            using (var fd = new System.Windows.Forms.FolderBrowserDialog())
            {
                var result = fd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    _model.Path = fd.SelectedPath;
                }
            }
        }
    }
}
