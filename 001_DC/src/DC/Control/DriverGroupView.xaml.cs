/*
 * User control whose close button closes the application's main window rather than just removing
 * this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace DC.Control
{
    /// <summary>
    /// Interaction logic for DriverGroupView.xaml
    /// </summary>
    public partial class DriverGroupView : UserControl
    {
        public DriverGroupView()
        {
            this.InitializeComponent();
        }
    
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }
    }
}
