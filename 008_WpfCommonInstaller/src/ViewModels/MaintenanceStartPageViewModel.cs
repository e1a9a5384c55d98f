/*
 * Backs the maintenance page, whose commands choose uninstall, repair or configure. The
 * constructor marks packages and features as checked to mirror what the engine detected. Uninstall
 * and repair record the action type, subscribe to PlanComplete and ask the engine to plan. The
 * handler then unsubscribes and opens the progress page, which runs the apply. Configure only
 * records the action and opens the features page, without planning.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Interfaces;

namespace WpfCommonInstaller.ViewModels
{
    public class MaintenanceStartPageViewModel : PageViewModel
    {
        public MaintenanceStartPageViewModel(IShell shell): base(shell)
        {
            shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "MaintenanceStartPageViewModel created");
            
            UninstallCommand = new RelayCommand(Uninstall);
            RepairCommand = new RelayCommand(Repair);
            ConfigureCommand = new RelayCommand(Configure);
            ExitCommand = new RelayCommand(OnExitCommandExecute);
            SelectItems();
        }

        private void SelectItems()
        {
            // A package is checked only when it is detected as present, and a feature only when it
            // is detected as installed locally.
            foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
            {
                package.IsChecked = package.PackageState == PackageState.Present;
                foreach (var feature in package.Features)
                {
                    feature.IsChecked = feature.FeatureDetectedState == FeatureState.Local;
                }
            }
        }

        public RelayCommand UninstallCommand
        {
            get;
            private set;
        }

        public RelayCommand RepairCommand
        {
            get;
            private set;
        }

        public RelayCommand ConfigureCommand
        {
            get;
            private set;
        }

        private void Uninstall(object o)
        {
            Shell.Bootstrapper.ParamsModel.ActionType = InstallActionType.Uninstall;
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Uninstall Selected");
            // Subscribing before Plan makes sure the completion is caught. The handler detaches
            // itself, so a later plan does not navigate again from this page.
            Shell.Bootstrapper.PlanComplete += OnBootstrapperPlanComplete;
            Shell.Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        private void OnBootstrapperPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            Shell.Bootstrapper.PlanComplete -= OnBootstrapperPlanComplete;
            // Opening the progress page starts the apply, so this must run only after planning has
            // finished.
            Shell.Navigate(Pages.ProgressPage);
        }

        private void Repair(object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Repair Selected");
            Shell.Bootstrapper.ParamsModel.ActionType = InstallActionType.Repair;
            Shell.Bootstrapper.PlanComplete += OnBootstrapperPlanComplete;
            Shell.Bootstrapper.Engine.Plan(LaunchAction.Repair);
        }

        private void Configure(object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Configure Selected");
            Shell.Bootstrapper.ParamsModel.ActionType = InstallActionType.Configure;
            Shell.Navigate(Pages.FeaturesPage);
        }

        public RelayCommand ExitCommand
        {
            get;
            private set;
        }

        private void OnExitCommandExecute(object o)
        {
            Shell.Exit();
        }
    }
}
