using WpfCommonInstaller.Interfaces;

namespace WpfCommonInstaller.ViewModels
{
    /// <summary>
    /// Base class for every wizard page. It gives each page the shared shell for navigation, exit
    /// and bootstrapper access.
    /// </summary>
    public class PageViewModel : ViewModel
    {
        public IShell Shell { get; }

        public PageViewModel(IShell shell)
        {
            Shell = shell;
        }
    }
}
