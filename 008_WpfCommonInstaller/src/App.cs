using System.Windows;

namespace WpfCommonInstaller
{
    public partial class App : Application
    {
    }
}
