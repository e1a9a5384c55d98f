/*
 * Code-behind for the features page; the constructor only loads its XAML-defined content.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace WpfCommonInstaller.Views
{
    public partial class FeaturesPage : UserControl
    {
        public FeaturesPage()
        {
            this.InitializeComponent();
        }
    }
}
