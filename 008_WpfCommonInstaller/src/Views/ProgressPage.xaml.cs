using System.Windows.Controls;

namespace WpfCommonInstaller.Views
{
    public partial class ProgressPage : UserControl
    {
        /// <summary>
        /// The layout comes entirely from ProgressPage.xaml, and the constructor only loads it.
        /// </summary>
        public ProgressPage()
        {
            this.InitializeComponent();
        }
    }
}
