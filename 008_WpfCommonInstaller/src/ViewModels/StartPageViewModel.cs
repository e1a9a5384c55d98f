/*
 * Backs the first page, which offers an automatic install, the Ikr page or custom feature
 * selection. The constructor checks one package by id, together with its features up to the
 * default install level. Automatic install attaches planning handlers that copy each package's
 * RequestState and each feature's state into the engine's plan. On PlanComplete it opens the
 * progress page, which runs the apply. The other two commands only record the action type and
 * navigate.
 */
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Interfaces;

namespace WpfCommonInstaller.ViewModels
{
    public class StartPageViewModel : PageViewModel
    {
        public StartPageViewModel(IShell shell)
            : base(shell)
        {
            shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "StartPageViewModel created");
            AutomaticallyInstallCommand = new RelayCommand(AutomaticallyInstall);
            ShowIkrCommand = new RelayCommand(ShowIkr);
            ShowFeaturesCommand = new RelayCommand(ShowFeatures);
            ExitCommand = new RelayCommand(OnExitCommandExecute);
            SelectItems(_defaultInstallLevel);
        }

        /// <summary>
        /// Features whose Level is at or below this value are preselected. With 3, a Level 2
        /// feature is checked and a Level 4 one is not.
        /// </summary>
        private static int _defaultInstallLevel = 3;

        public RelayCommand AutomaticallyInstallCommand
        {
            get;
            private set;
        }

        public RelayCommand ShowIkrCommand
        {
            get;
            private set;
        }

        public RelayCommand ShowFeaturesCommand
        {
            get;
            private set;
        }

        private void AutomaticallyInstall(object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "AutomaticallyInstall Selected");
            Shell.Bootstrapper.ParamsModel.ActionType = InstallActionType.Automatic;
            
            // These handlers feed the states chosen in the view models into planning; all three
            // are detached once the plan is complete.
            Shell.Bootstrapper.PlanPackageBegin += SetPackagePlannedState;
            Shell.Bootstrapper.PlanMsiFeature += SetFeaturePlannedState;
            Shell.Bootstrapper.PlanComplete += BootstrapperOnPlanComplete;
            
            Shell.Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        private void SelectItems(int level)
        {
            // Only packages with one fixed id are checked; all others are unchecked, and if no
            // package has that id, none is checked.
            foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
            {
                package.IsChecked = package.Id == "DualConnector";
                foreach (var feature in package.Features)
                {
                    // Features of unchecked packages are always cleared, whatever their level.
                    feature.IsChecked = package.IsChecked && (feature.Level <= level);
                }
            }

        }

        void SetFeaturePlannedState(object sender, PlanMsiFeatureEventArgs e)
        {
            // Looks up the view model that matches the engine's package and feature ids.
            FeatureViewModel featureViewModel = Shell.Bootstrapper.ParamsModel.Packages.First(p => p.Id == e.PackageId).Features.First(feat => feat.Id == e.FeatureId);
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("Feature {0} planned {1}", featureViewModel.Name, featureViewModel.FeatureState));
            // Hidden features are always installed locally; only visible ones take the state
            // chosen in the view model.
            e.State = featureViewModel.IsVisible ? featureViewModel.FeatureState : FeatureState.Local;
        }

        void SetPackagePlannedState(object sender, PlanPackageBeginEventArgs e)
        {
            string pkgId = e.PackageId;
            var package = Shell.Bootstrapper.ParamsModel.Packages.FirstOrDefault(p => p.Id == pkgId);
            // A package left out of Packages (Netfx35Full) keeps the engine's own plan.
            if (package == null)
                return;
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("Package {0} planned {1}", package.Name, package.RequestState));
            // The engine plans the package with whatever RequestState its view model holds at
            // planning time.
            e.State = package.RequestState;
            
        }

        private void BootstrapperOnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // The progress page starts Apply as soon as it opens, so navigation waits for planning
            // to finish.
            Shell.Bootstrapper.PlanComplete -= BootstrapperOnPlanComplete;
            Shell.Bootstrapper.PlanPackageBegin -= SetPackagePlannedState;
            Shell.Bootstrapper.PlanMsiFeature -= SetFeaturePlannedState;
            Shell.Navigate(Pages.ProgressPage);
        }

        private void ShowIkr(object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "ShowIkr Selected");
            Shell.Bootstrapper.ParamsModel.ActionType = InstallActionType.Ikr;
            // No plan is requested here; only the action type is recorded.
            Shell.Navigate(Pages.IkrPage);
        }

        private void ShowFeatures(object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Custom Install Selected");
            Shell.Bootstrapper.ParamsModel.ActionType = InstallActionType.Custom;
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
