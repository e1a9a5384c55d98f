/*
 * Code-behind for the end page; the constructor only loads its XAML content.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace WpfCommonInstaller.Views
{
    public partial class EndPage : UserControl
    {
        public EndPage()
        {
            this.InitializeComponent();
        }
    }
}
