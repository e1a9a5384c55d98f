/*
 * Runs the apply phase of the bootstrapper and reports its progress to the view. The constructor
 * picks a status text from the action type, attaches handlers to the engine's apply events and
 * calls Apply at once, so the page must be opened only after a plan has completed. Progress events
 * update the two percentage properties and carry a pending user cancel back to the engine. When
 * the apply completes, every handler is detached, the outcome is stored in the bootstrapper's
 * ActionResult, per-user registry marker keys are removed or created, and the end page is shown.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Interfaces;
using ActionResult = Microsoft.Deployment.WindowsInstaller.ActionResult;

namespace WpfCommonInstaller.ViewModels
{
    public class ProgressPageViewModel : PageViewModel
    {
        /// <summary>
        /// Same object as Shell.Bootstrapper, captured for the logging calls.
        /// </summary>
        private readonly BootstrapperApplication _bootstrapper;
        private string _currentlyProcessingPackageName;
        private int _currentComponentProgressPercentage;
        private int _overallProgressPercentage;
        /// <summary>
        /// Set by the cancel command. The engine learns of it only through the progress handler and
        /// the final result.
        /// </summary>
        private bool _isCancelled;
        private string _operationText;

        public ProgressPageViewModel(IShell shell)
            : base(shell)
        {
            CancelCommand = new RelayCommand(Cancel);
            _bootstrapper = shell.Bootstrapper;
            _bootstrapper.Engine.Log(LogLevel.Verbose,
                "ProgressPage Open, Action= " + shell.Bootstrapper.ParamsModel.ActionType);

            // Repair and Configure leave OperationText null. Any other action type throws, so a
            // new InstallActionType value needs a case here before this page can open.
            switch (Shell.Bootstrapper.ParamsModel.ActionType)
            {
                case InstallActionType.Automatic:
                    OperationText = "Установка Dual Connector в автоматическом режиме";
                    break;

                case InstallActionType.Ikr:
                    OperationText = "Установка выбранного коннектора и инструментов";
                    break;

                case InstallActionType.Custom:
                    OperationText = "Установка выбранного коннектора и инструментов";
                    break;

                case InstallActionType.Uninstall:
                    OperationText = "Удаление коннекторов из системы";
                    break;

                case InstallActionType.Repair:
                case InstallActionType.Configure:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Handlers are attached before Apply is called so that events raised during the apply
            // reach this page.
            Shell.Bootstrapper.ExecuteMsiMessage += EventProviderOnExecuteMsiMessage;
            Shell.Bootstrapper.Progress += EventProviderOnProgress;
            Shell.Bootstrapper.ExecuteComplete += EventProviderOnExecuteComplete;
            Shell.Bootstrapper.ExecuteFilesInUse += EventProviderOnExecuteFilesInUse;
            Shell.Bootstrapper.ExecutePackageBegin += EventProviderOnExecutePackageBegin;
            Shell.Bootstrapper.ExecutePackageComplete += EventProviderOnExecutePackageComplete;
            Shell.Bootstrapper.ApplyComplete += OnBootstrapperApplyComplete;
            Shell.Bootstrapper.ApplyBegin += OnBootstrapperApplyBegin;

            // IntPtr.Zero gives the engine no parent window handle.
            Shell.Bootstrapper.Engine.Apply(IntPtr.Zero);
        }

        public string CurrentlyProcessingPackageName
        {
            get { return _currentlyProcessingPackageName; }
            set
            {
                _currentlyProcessingPackageName = value;
                OnPropertyChanged("CurrentlyProcessingPackageName");
            }
        }

        private void OnBootstrapperApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            _bootstrapper.Engine.Log(LogLevel.Verbose, "Apply Complete");
            // Detaching every handler stops the bootstrapper, which outlives this page, from
            // calling into it or keeping it alive.
            Shell.Bootstrapper.ExecuteMsiMessage -= EventProviderOnExecuteMsiMessage;
            Shell.Bootstrapper.Progress -= EventProviderOnProgress;
            Shell.Bootstrapper.ExecuteComplete -= EventProviderOnExecuteComplete;
            Shell.Bootstrapper.ExecuteFilesInUse -= EventProviderOnExecuteFilesInUse;
            Shell.Bootstrapper.ExecutePackageBegin -= EventProviderOnExecutePackageBegin;
            Shell.Bootstrapper.ExecutePackageComplete -= EventProviderOnExecutePackageComplete;
            Shell.Bootstrapper.ApplyComplete -= OnBootstrapperApplyComplete;
            Shell.Bootstrapper.ApplyBegin -= OnBootstrapperApplyBegin;

            // A user cancel takes precedence over the status. Otherwise a non-negative HRESULT
            // counts as success.
            if (IsCancelled)
            {
                Shell.Bootstrapper.ActionResult = ActionResult.UserExit;
            }
            else
            {
                Shell.Bootstrapper.ActionResult = Hresult.Succeeded(e.Status) ? ActionResult.Success : ActionResult.Failure;
            }

            // On uninstall, the marker key of each package in Packages is removed, whether it is
            // checked or not. An exception stops the loop, so later packages keep their keys, and
            // the exception is only logged.
            if (Shell.Bootstrapper.ParamsModel.ActionType == InstallActionType.Uninstall)
            {
                try
                {
                    foreach (var package in Shell.Bootstrapper.ParamsModel.Packages)
                    {
                        // The key is opened only to test that it exists; a missing key comes back
                        // null and is skipped.
                        using (var key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\LANLARA\{0}", package.Id), true))
                        {
                            if (key != null)
                            {
                                Registry.CurrentUser.DeleteSubKey(String.Format(@"Software\LANLARA\{0}", package.Id));
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "FAILED delete connector registration" + exception);
                }
            }
            else
            {
                // For any other action, the marker goes to the first checked package. For an
                // automatic install, that is the package StartPageViewModel.SelectItems checks.
                PackageViewModel packageViewModel =
                    Shell.Bootstrapper.ParamsModel.Packages.First(c => c.IsChecked);
                Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("Register connector {0}", packageViewModel.Id));
                try
                {
                    // The key is created only when it cannot be opened, so an existing key and its
                    // values stay as they are.
                    if (Registry.CurrentUser.OpenSubKey(String.Format(@"Software\LANLARA\{0}", packageViewModel.Id), true) ==
                        null)
                    {
                        Registry.CurrentUser.CreateSubKey(String.Format(@"Software\LANLARA\{0}", packageViewModel.Id));
                    }
                }
                catch (Exception exception)
                {
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("FAILED Register connector {0}", packageViewModel.Id) + exception.ToString());
                }
            }

            // The end page opens whatever the outcome, after ActionResult has been set.
            Shell.Navigate(Pages.EndPage);
        }

        public string OperationText
        {
            get
            {
                return _operationText;
            }
            set
            {
                _operationText = value;
                OnPropertyChanged("OperationText");
            }
        }

        private void EventProviderOnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
        }

        private void EventProviderOnExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
        }

        private void EventProviderOnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            string inFlightPkgId = e.PackageId;
            PackageViewModel packageViewModel = Shell.Bootstrapper.ParamsModel.Packages.FirstOrDefault(pkg => pkg.Id == inFlightPkgId);
            // An id not found in Packages shows an empty name instead of failing.
            CurrentlyProcessingPackageName = packageViewModel == null ? String.Empty : packageViewModel.Name;
        }

        private void EventProviderOnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            StringBuilder files = new StringBuilder("The following files are in use. Please close the applications that are using them." + Environment.NewLine);

            foreach (string file in e.Files)
            {
                files.AppendLine(" - " + file);
            }

            // Pressing OK leaves e.Result as the engine supplied it. Pressing Cancel or closing
            // the box sets Result.Cancel.
            if (MessageBox.Show(files.ToString(), "Files In Use", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                e.Result = Result.Cancel;
            }
        }

        private void EventProviderOnProgress(object sender, ProgressEventArgs e)
        {
            // The engine reports a per-package and an overall percentage, and both are forwarded
            // to bound properties.
            CurrentComponentProgressPercentage = e.ProgressPercentage;
            OverallProgressPercentage = e.OverallPercentage;

            // A cancel is returned here, so it takes effect at the engine's next progress report
            // rather than when the button is pressed.
            if (IsCancelled)
            {
                e.Result = Result.Cancel;
            }
        }

        public int OverallProgressPercentage
        {
            get
            {
                return _overallProgressPercentage;
            }

            set
            {
                _overallProgressPercentage = value;
                OnPropertyChanged("OverallProgressPercentage");
            }
        }

        public int CurrentComponentProgressPercentage
        {
            get
            {
                return _currentComponentProgressPercentage;
            }

            set
            {
                _currentComponentProgressPercentage = value;
                OnPropertyChanged("CurrentComponentProgressPercentage");
            }
        }

        private void EventProviderOnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Every MSI message is written to the bundle log at verbose level; none is shown to
            // the user.
            _bootstrapper.Engine.Log(LogLevel.Verbose, e.Message);
        }

        private void OnBootstrapperApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            _bootstrapper.Engine.Log(LogLevel.Verbose, "Apply Begin");
        }

        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }
            set
            {
                // Nothing in this class resets the flag, so once cancelled, the page stays
                // cancelled.
                _isCancelled = value;
                OnPropertyChanged("IsCancelled");
            }
        }

        public RelayCommand CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only logs and records the request; the running apply keeps going until the flag is
        /// polled.
        /// </summary>
        private void Cancel(object o)
        {
            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "User Cancel Install");
            IsCancelled = true;
        }
    }
}
