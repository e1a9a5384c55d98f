/*
 * Lets the user review packages and features, pick the install folder and, in custom mode, the
 * connector, then hands the selection to the bootstrapper engine. Everything it edits lives in the
 * shared ParamsModel, so choices made on earlier pages arrive preselected and changes made here
 * remain after the page is left. Feature change handlers are attached in the constructor and
 * removed on every way off the page (back, install, cancel), because the features outlive the
 * page. Install attaches planning callbacks before calling Plan; these copy each package's request
 * state and each feature's state into the engine, and plan completion moves the shell to the
 * progress page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Interfaces;
using System.Windows.Forms;

namespace WpfCommonInstaller.ViewModels
{
    public class FeaturesPageViewModel : PageViewModel
    {
        private ICommand openFolderDialogCommand;
        private PackageViewModel _selectedConnector;
        private bool _canChangeConnector;
        private bool _canSetInstallFolder;
        /// <summary>
        /// Feature ids whose checking shows a warning in custom and configure modes.
        /// </summary>
        private List<string> _customWarningFeatures = new List<string>() { "SmartConnectorPlus" };

        public FeaturesPageViewModel(IShell shell)
            : base(shell)
        {
            BackCommand = new RelayCommand(Back);
            InstallCommand = new RelayCommand(Install);
            CancelCommand = new RelayCommand(Cancel);

            InitializeSelection();
            
            InitializeComponents();
        }


        private void InitializeSelection()
        {
        }

        private void UnsubscribeFeatureChecked(IEnumerable<FeatureViewModel> features)
        {
            foreach (var feature in features)
            {
                feature.IsCheckedChanged -= OnFeatureCheckedChanged;
            }
        }

        private void SubscribeFeatureChecked(IEnumerable<FeatureViewModel> features)
        {
            foreach (var feature in features)
            {
                feature.IsCheckedChanged += OnFeatureCheckedChanged;
            }
        }

        /// <summary>
        /// Walks every package in the shared model, so no feature keeps this page's handler after
        /// the page is left and a later toggle cannot raise a warning from a page no longer shown.
        /// </summary>
        private void UnsubscribeFeatureChecked()
        {
            foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
            {
                UnsubscribeFeatureChecked(package.Features);
            }
        }

        private void SubscribeFeatureChecked()
        {
            foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
            {
                SubscribeFeatureChecked(package.Features);
            }
        }

        /// <summary>
        /// Warns only when a listed feature becomes checked, never when it is unchecked, and only
        /// in custom or configure mode. The sender is cast directly, so the event must come from a
        /// FeatureViewModel.
        /// </summary>
        private void OnFeatureCheckedChanged(object sender, EventArgs e)
        {
            if (Shell.Bootstrapper.ParamsModel.ActionType == InstallActionType.Custom ||  Shell.Bootstrapper.ParamsModel.ActionType == InstallActionType.Configure)
            {
                var feature = (FeatureViewModel)sender;
                if (_customWarningFeatures.Contains(feature.Id))
                {
                    if (feature.IsChecked)
                    {
                        MessageBox.Show("ВНИМАНИЕ! Установка лишних компонент может привести к ошибкам в работе кассового решения.\n Рекомендуется воспользоваться режимом проверки интеграции!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }
        

        /// <summary>
        /// Инициализация компонентов страницы
        /// </summary>
        private void InitializeComponents()
        {
            // Removing before adding keeps at most one copy of this instance's handler on each
            // feature.
            UnsubscribeFeatureChecked();
            SubscribeFeatureChecked();
            // Action types not listed here leave CanChangeConnector at its default false.
            switch (Shell.Bootstrapper.ParamsModel.ActionType)
            {
                // Для экрана конфигурации:
                // - невозможность выбора коннектора
                case InstallActionType.Configure:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Настройка");
                    CanChangeConnector = false;
                    break;

                // Для экрана обычной установки:
                // - возможность выбора коннектора
                case InstallActionType.Custom:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Ручная установка");
                    CanChangeConnector = true;
                    break;

                case InstallActionType.Ikr:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Установка интеграционного решения");
                    CanChangeConnector = false;
                    break;
            }

            // The page shares the model's list and its package objects, so changes made through
            // the view are what the planning callbacks later read.
            Connectors = Shell.Bootstrapper.ParamsModel.Packages;


        }

        /// <summary>
        /// Reads and writes the model's install directory directly; Install copies this value into
        /// the engine variable.
        /// </summary>
        public string InstallDirectory
        {
            get { return Shell.Bootstrapper.ParamsModel.InstallDirectory; }
            set
            {
                Shell.Bootstrapper.ParamsModel.InstallDirectory = value;
                OnPropertyChanged("InstallDirectory");
            }
        }

        public bool CanChangeConnector
        {
            get
            {
                return _canChangeConnector;
            }
            set
            {
                _canChangeConnector = value;
                OnPropertyChanged("CanChangeConnector");
            }
        }
        public List<PackageViewModel> Connectors { get; private set; }
        /// <summary>
        /// The setter updates dependent state before raising its own change. Setting null throws a
        /// NullReferenceException, because OnSelectedConnectorChanged reads SelectedConnector.Id.
        /// </summary>
        public PackageViewModel SelectedConnector
        {
            get
            {
                return _selectedConnector;
            }
            set
            {
                _selectedConnector = value;
                OnSelectedConnectorChanged();
                OnPropertyChanged("SelectedConnector");
            }
        }
        public bool CanSetInstallFolder
        {
            set
            {
                _canSetInstallFolder = value;
                OnPropertyChanged("CanSetInstallFolder");
            }
            get
            {
                return _canSetInstallFolder;
            }
        }

        /// <summary>
        /// Only the one package id named in the switch allows choosing a folder; every other
        /// connector turns folder selection off.
        /// </summary>
        private void OnSelectedConnectorChanged()
        {
            switch (SelectedConnector.Id)
            {
                case "DualConnector":
                    CanSetInstallFolder = true;
                    break;
                default:
                    CanSetInstallFolder = false;
                    break;
            }
        }

        public RelayCommand BackCommand { get; }
        /// <summary>
        /// Returns to the page that leads here for the current mode; for any other action type the
        /// handlers are removed and no navigation happens.
        /// </summary>
        private void Back(Object o)
        {
            UnsubscribeFeatureChecked();
            switch (Shell.Bootstrapper.ParamsModel.ActionType)
            {
                case InstallActionType.Ikr:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Back to IKR");
                    Shell.Navigate(Pages.IkrPage);
                    break;

                case InstallActionType.Custom:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Back to Start Page");
                    Shell.Navigate(Pages.StartInstallPage);
                    break;

                case InstallActionType.Configure:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Back to MaintenanceStartPage");
                    Shell.Navigate(Pages.MaintenanceStartPage);
                    break;
            }
        }

        public RelayCommand InstallCommand { get; }
        /// <summary>
        /// The planning handlers must be attached before Plan, because the engine raises the
        /// planning events while it plans. The feature-change handlers are removed first because
        /// the page is being left.
        /// </summary>
        private void Install(Object o)
        {
            UnsubscribeFeatureChecked();

            // Written before planning, so the value is already in the engine when Plan runs.
            Shell.Bootstrapper.Engine.StringVariables["InstallDir"] = InstallDirectory;

            // Подписка на события
            Shell.Bootstrapper.PlanPackageBegin += SetPackagePlannedState;
            Shell.Bootstrapper.PlanMsiFeature += SetFeaturePlannedState;
            Shell.Bootstrapper.PlanComplete += BootstrapperOnPlanComplete;

            // В зависимости от запрошенного выполнять 
            switch (Shell.Bootstrapper.ParamsModel.ActionType)
            {
                // Configure modifies the existing install; every other action type, including ones
                // not listed, plans an install.
                case InstallActionType.Configure:
                    Shell.Bootstrapper.Engine.Plan(LaunchAction.Modify);
                    break;
                case InstallActionType.Ikr:
                case InstallActionType.Custom:
                    Shell.Bootstrapper.Engine.Plan(LaunchAction.Install);
                    break;
                default:
                    Shell.Bootstrapper.Engine.Plan(LaunchAction.Install);
                    break;
            }
        }

        private void BootstrapperOnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Detaches the feature-planning and completion handlers and then moves the shell to
            // the progress page.
            Shell.Bootstrapper.PlanMsiFeature -= SetFeaturePlannedState;
            Shell.Bootstrapper.PlanComplete -= BootstrapperOnPlanComplete;
            Shell.Bootstrapper.PlanComplete -= BootstrapperOnPlanComplete;

            Shell.Navigate(Pages.ProgressPage);
        }

        /// <summary>
        /// Looks up the feature by package id and feature id; First throws
        /// InvalidOperationException if the engine reports a package or feature missing from the
        /// model. Visible features are planned with their own FeatureState, while hidden ones are
        /// always installed locally. Example: a hidden feature whose FeatureState is Absent is
        /// still planned as Local.
        /// </summary>
        private void SetFeaturePlannedState(object sender, PlanMsiFeatureEventArgs e)
        {
            var feature = Shell.Bootstrapper.ParamsModel.Packages.First(p => p.Id == e.PackageId).Features
                            .First(feat => feat.Id == e.FeatureId);

            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("Feature {0} planned {1}", feature.Name, feature.FeatureState));
            
            e.State = feature.IsVisible ? feature.FeatureState : FeatureState.Local;
        }

        /// <summary>
        /// The package's request state comes from the view model. A package left out of Packages
        /// (Netfx35Full) keeps the engine's own plan.
        /// </summary>
        private void SetPackagePlannedState(object sender, PlanPackageBeginEventArgs e)
        {
            var pkgId = e.PackageId;
            var package = Shell.Bootstrapper.ParamsModel.Packages.FirstOrDefault(p => p.Id == pkgId);
            if (package == null)
                return;

            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("Package {0} planned {1}", package.Name, package.RequestState));
            // The state written into the event arguments is the state the engine plans for this
            // package.
            e.State = package.RequestState;
        }

        public RelayCommand CancelCommand { get; }
        /// <summary>
        /// Leaves without planning anything. The handlers are removed first because the shared
        /// features stay alive after the page is gone.
        /// </summary>
        private void Cancel(Object o)
        {
            UnsubscribeFeatureChecked();
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Cancel command");
            Shell.Exit();
        }

        /// <summary>
        /// The dialog is disposed when done. The folder changes only on OK, so cancelling keeps the
        /// current directory.
        /// </summary>
        private void OpenFolderDialog()
        {
            using (var dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    InstallDirectory = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Created on first read and cached, so every binding shares one command, which can always
        /// execute.
        /// </summary>
        public ICommand OpenFolderDialogCommand
        {
            get
            {
                return openFolderDialogCommand ?? (openFolderDialogCommand = new RelayCommand(
                                                                      param => this.OpenFolderDialog(),
                                                                      param => true));
            }
        }

    }
}
