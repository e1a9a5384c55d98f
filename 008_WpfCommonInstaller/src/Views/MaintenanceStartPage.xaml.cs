using System.Windows.Controls;

namespace WpfCommonInstaller.Views
{
    public partial class MaintenanceStartPage : UserControl
    {
        /// <summary>
        /// The layout comes entirely from MaintenanceStartPage.xaml, and the constructor only loads it.
        /// </summary>
        public MaintenanceStartPage()
        {
            this.InitializeComponent();
        }
    }
}
