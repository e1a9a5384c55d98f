/*
 * Base for installer page view models: it keeps the shell each page uses for navigation and
 * bootstrapper access, and builds the matching page model for a Pages value.
 */
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Interfaces;

namespace WpfCommonInstaller.ViewModels
{
    public class PageViewModel : ViewModel
    {
        public IShell Shell { get; }

        public PageViewModel(IShell shell)
        {
            Shell = shell;
        }

        /// <summary>
        /// The view model of a page; each starts its part of the flow as it is made.
        /// </summary>
        public static PageViewModel Create(Pages page, IShell shell)
        {
            switch (page)
            {
                case Pages.StartInstallPage:
                    return new StartPageViewModel(shell);
                case Pages.IkrPage:
                    return new IkrPageViewModel(shell);
                case Pages.FeaturesPage:
                    return new FeaturesPageViewModel(shell);
                case Pages.ProgressPage:
                    return new ProgressPageViewModel(shell);
                case Pages.EndPage:
                    return new EndPageViewModel(shell);
                // Any page not listed above, such as the maintenance start page, gets the
                // maintenance start model.
                default:
                    return new MaintenanceStartPageViewModel(shell);
            }
        }
    }
}
