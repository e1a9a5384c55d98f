/*
 * Sets up the integration mode. On creation it checks only the default connector package and its
 * low-level features. The values given to ConnectorId and ConnectorAdditionId then decide what
 * Install selects before it moves on to the features page. CanInstall combines the initialised
 * flag with a recognised connector id, so each setter it depends on also raises its change. Back
 * and Cancel leave the selection as it is.
 */
using System;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Infrastructure.IKR.Connectors;
using WpfCommonInstaller.Interfaces;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WpfCommonInstaller.ViewModels
{
    public class IkrPageViewModel : PageViewModel
    {
        private string _currentConnectorVersion;
        private string _currentConnectionsType;
        private string _currentConnectionsScheme;
        private string _additionalInfo;
        private bool _ikrInitialised;
        private ConnectorsId _connectorId;
        private ConnectorsAdditionId _connectorAdditionId;							
        /// <summary>
        /// Install level used for the default selection. It is static, so every instance starts
        /// from the same value.
        /// </summary>
        private static int _defaultInstallLevel = 3;

        public IkrPageViewModel(IShell shell) : base(shell)
        {
            BackCommand = new RelayCommand(Back);
            InstallCommand = new RelayCommand(Install);
            CancelCommand = new RelayCommand(Cancel);
            // Runs in the constructor, so creating the page again resets any selection made
            // earlier on the shared packages.
            SelectItems(_defaultInstallLevel);
        }


        public string CurrentConnectorVersion
        {
            get
            {
                return _currentConnectorVersion;
            }
            set
            {
                // Assigning an equal value raises no change notification; the other text setters
                // below follow the same rule.
                if (_currentConnectorVersion == value) return;
                _currentConnectorVersion = value;
                OnPropertyChanged("CurrentConnectorVersion");
            }
        }
        public string CurrentConnectionsType
        {
            get
            {
                return _currentConnectionsType;
            }
            set
            {
                if (_currentConnectionsType == value) return;
                _currentConnectionsType = value;
                OnPropertyChanged("CurrentConnectionsType");
            }
        }
        public string CurrentConnectionsScheme
        {
            get
            {
                return _currentConnectionsScheme;
            }
            set
            {
                if (_currentConnectionsScheme == value) return;
                _currentConnectionsScheme = value;
                OnPropertyChanged("CurrentConnectionsScheme");
            }
        }
        public string AdditionalInfo
        {
            get
            {
                return _additionalInfo;
            }
            set
            {
                if (_additionalInfo == value) return;
                _additionalInfo = value;
                OnPropertyChanged("AdditionalInfo");
            }
        }

         
        public RelayCommand BackCommand { get; private set; }
        private void Back(Object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Back to StartInstallPage");                    
            Shell.Navigate(Pages.StartInstallPage);
        }

        public RelayCommand InstallCommand { get; private set; }

        /// <summary>
        /// Maps the connector id to a package id. Any unlisted id gives an empty string, which
        /// makes CanInstall false and makes Install return without changing anything.
        /// </summary>
        private string GetConnectorPackageIdentifier()
        {
            switch (ConnectorId)
            {
                case ConnectorsId.DUALConnector:
                    return "DualConnector";
                case ConnectorsId.SmartConnector:
                    return "SmartConnector";
                case ConnectorsId.SmartConnector_1_3_16:
                    return "SmartConnector1316";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Checks only the default connector package. Its features are checked when their Level is
        /// at most the given level, and every feature is enabled. Features of other packages end up
        /// unchecked because their package is not checked. Example: with level 3, a Level 2 feature
        /// is checked and a Level 4 one is not.
        /// </summary>
        private void SelectItems(int level)
        {
            foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
            {
                package.IsChecked = (package.Id == "DualConnector");
                foreach (var feature in package.Features)
                {
                    feature.IsChecked = package.IsChecked && (feature.Level <= level);
                    feature.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Maps the addition id to a feature id, or to an empty string when there is no addition.
        /// </summary>
        private string GetConnectorAdditionId()
        {
            switch (ConnectorAdditionId)
            {
                case ConnectorsAdditionId.SmartConnectorPlus:
                    return "SmartConnectorPlus";
                default:
                    return string.Empty;
            }
        }

        private void Install(Object o)
        {
            var connId = GetConnectorPackageIdentifier();

            if (string.IsNullOrEmpty(connId))
                return;

            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("Выбран коннектор {0}", connId));

            // Exactly the packages whose id equals connId become checked. Feature checks left by
            // SelectItems are kept, except that the requested addition feature is forced on.
            foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
            {
                package.IsChecked = (package.Id == connId);
                var connAddId = GetConnectorAdditionId();


                foreach (var feature in package.Features)
                {
                    // This feature is always disabled here; when it is also the requested
                    // addition, the next check turns it on as well.
                    if (feature.Id.Equals("SmartConnectorPlus"))
                    {
                        feature.IsEnabled = false;
                    }
                    if (!string.IsNullOrEmpty(connAddId) && feature.Id.Equals(connAddId))
                    {
                        feature.IsChecked = true;
                        feature.IsEnabled = false;
                    }
                }
            }

            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Run Install command");
            Shell.Navigate(Pages.FeaturesPage);
        }

        public RelayCommand CancelCommand { get; private set; }

        /// <summary>
        /// Also notifies CanInstall, since that value is computed from this flag.
        /// </summary>
        public bool IkrInitialised
        {
            get { return _ikrInitialised; }
            set
            {
                _ikrInitialised = value; 
                OnPropertyChanged("IkrInitialised");
                OnPropertyChanged("CanInstall");
            }
        }

        public bool CanInstall { get { return _ikrInitialised && !string.IsNullOrEmpty(GetConnectorPackageIdentifier()); } }

        /// <summary>
        /// Also notifies CanInstall, since the mapped package id decides whether install is
        /// possible.
        /// </summary>
        public ConnectorsId ConnectorId
        {
            get { return _connectorId; }
            set
            {
                _connectorId = value;
                OnPropertyChanged("ConnectorId");
                OnPropertyChanged("CanInstall");
            }
        }

        /// <summary>
        /// Does not affect CanInstall, so only its own change is raised.
        /// </summary>
        public ConnectorsAdditionId ConnectorAdditionId
        {
            get { return _connectorAdditionId; }
            set
            {
                _connectorAdditionId = value;
                OnPropertyChanged("ConnectorAdditionId");
            }
        }
        
        private void Cancel(Object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Cancel command");           
            Shell.Exit();
        }
    }
}
