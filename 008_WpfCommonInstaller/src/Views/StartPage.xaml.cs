using System.Windows.Controls;

namespace WpfCommonInstaller.Views
{
    public partial class StartPage : UserControl
    {
        /// <summary>
        /// The layout comes entirely from StartPage.xaml, and the constructor only loads it.
        /// </summary>
        public StartPage()
        {
            this.InitializeComponent();
        }
    }
}
