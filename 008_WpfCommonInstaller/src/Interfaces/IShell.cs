using WpfCommonInstaller.Enums;

namespace WpfCommonInstaller.Interfaces
{
    /// <summary>
    /// The wizard's window as its pages see it: the bootstrapper, page navigation and exit.
    /// </summary>
    public interface IShell
    {
        ConnectorsBootstrapApplication Bootstrapper { get; }

        void Navigate(Pages page);

        void Exit();
    }
}
