/*
 * Builds the closing page of the installer from the chosen action type and the bootstrapper's
 * action result. Both are read once in the constructor and turned into a title, a text and, after
 * a successful install, an optional entry that starts the installed application. Nothing is
 * re-read later, so FinalTitle and FinalText reflect the state at the moment the page was created.
 * The exit command then starts the selected entries and closes the shell, in that order. An
 * exception while starting them is logged and never keeps the installer open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Interfaces;

namespace WpfCommonInstaller.ViewModels
{
    public class EndPageViewModel : PageViewModel
    {
        private string _finalTitle;
        private string _finalText;
        private bool _finalExecute;
        /// <summary>
        /// Filled only by the constructor and empty at start, so the exit command has nothing to
        /// run unless a successful install added an entry.
        /// </summary>
        private List<RunApplicationViewModel> _runApplications = new List<RunApplicationViewModel>();

        public EndPageViewModel(IShell shell)
            : base(shell)
        {
            ExitCommand = new RelayCommand(OnExitCommandExecute);

            // Automatic, Ikr and Custom share one message set because all three end in an install.
            // An action type not handled below throws ArgumentOutOfRangeException, so a new enum
            // member needs a case here before this page can be built.
            switch (Shell.Bootstrapper.ParamsModel.ActionType)
            {
                case InstallActionType.Automatic:
                case InstallActionType.Ikr:
                case InstallActionType.Custom:
                    // Results that are only logged leave FinalTitle and FinalText unset (null).
                    switch (Shell.Bootstrapper.ActionResult)
                    {
                        // Действие выполнено успешно
                        case ActionResult.Success:
                            FinalText = "Установка всех компонентов выполнена успешно. Чтобы завершить установку, необходимо перезапустить компьютер.";
                            FinalTitle = "Установка выполнена";

                            // First throws InvalidOperationException when no package is checked,
                            // which aborts building the page, so this branch needs at least one
                            // checked package in the shared model.
                            var package = Shell.Bootstrapper.ParamsModel.Packages.First(p => p.IsChecked);
                            // The launch entry is offered only if the executable really exists in
                            // the install directory, so an install without it shows no launch
                            // option.
                            if (File.Exists(Path.Combine(Shell.Bootstrapper.ParamsModel.InstallDirectory, "DC Control.exe")))
                            {
                                // The working directory is set to the install directory so the
                                // started program resolves relative paths from there rather than
                                // from the installer's current folder.
                                var runApp = new RunApplicationViewModel(
                                    new ProcessStartInfo(Path.Combine(Shell.Bootstrapper.ParamsModel.InstallDirectory, "DC Control.exe"))
                                    {
                                        WorkingDirectory = Shell.Bootstrapper.ParamsModel.InstallDirectory,
                                    }
                                    , "Запустить DC Control");
                                // Only a custom install pre-checks the launch option; for
                                // automatic and Ikr installs it keeps whatever default
                                // RunApplicationViewModel gives it.
                                if (Shell.Bootstrapper.ParamsModel.ActionType == InstallActionType.Custom)
                                {
                                    runApp.IsChecked = true;
                                }
                                RunApplications.Add(runApp);
                            }
                            break;

                        // Необходимо пропустить оставшиеся действия для этого экрана,
                        // но разрешение на выполнение остается на текущем действии.
                        case ActionResult.SkipRemainingActions:
                            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "ActionResult.SkipRemainingActions not supported on endPage");
                            break;

                        // Прервано пользователем
                        case ActionResult.UserExit:
                            FinalText = "Процесс установки прерван пользователем. Все изменения отменены";
                            FinalTitle = "Установка прервана";
                            break;

                        // Ошибка установки
                        case ActionResult.Failure:
                            FinalText = "Не удалось выполнить установку выбранных компонентов";
                            FinalTitle = "Установка не выполнена";
                            break;

                        // Действие будет отменено при откате.
                        case ActionResult.NotExecuted:
                            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "ActionResult.NotExecuted not supported on endPage");
                            break;

                        default:
                            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Shell.Bootstrapper.ActionResult value out of range");
                            break;
                    }
                    break;
                // Uninstall never adds a launch entry, so its exit command only closes the shell.
                case InstallActionType.Uninstall:
                    switch (Shell.Bootstrapper.ActionResult)
                    {
                        // Действие выполнено успешно
                        case ActionResult.Success:
                            FinalText = "Удаление всех компонентов выполнено успешно";
                            FinalTitle = "Удаление выполнено";
                            break;
                        // Необходимо пропустить оставшиеся действия для этого экрана,
                        // но разрешение на выполнение остается на текущем действии.
                        case ActionResult.SkipRemainingActions:
                            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "ActionResult.SkipRemainingActions not supported on endPage");
                            break;

                        // Прервано пользователем
                        case ActionResult.UserExit:
                            FinalText = "Процесс удаления прерван пользователем.";
                            FinalTitle = "Удаление прервано";
                            break;

                        // Ошибка установки
                        case ActionResult.Failure:
                            FinalText = "Не удалось выполнить удаление программы. Обратитесь в службу поддержки.";
                            FinalTitle = "Удаление не выполнено";
                            break;

                        // Действие будет отменено при откате.
                        case ActionResult.NotExecuted:
                            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "ActionResult.NotExecuted not supported on endPage");
                            break;

                        default:
                            Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "Shell.Bootstrapper.ActionResult value out of range");
                            break;
                    }
                    break;
                // Repair is only logged, leaving the page without a title or text.
                case InstallActionType.Repair:
                    Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, "InstallActionType.Repair not supported on endPage");
                    break;

                case InstallActionType.Configure:
                    // Only three results are handled for configure; any other result leaves the
                    // page text unset without writing a log line.
                    switch (Shell.Bootstrapper.ActionResult)
                    {
                        // Действие выполнено успешно
                        case ActionResult.Success:
                            FinalText = "Настройка выполнена успешно";
                            FinalTitle = "Настройка завершена";
                            break;

                        // Прервано пользователем
                        case ActionResult.UserExit:
                            FinalText = "Настройка прервана пользователем";
                            FinalTitle = "Настройка завершена";
                            break;

                        // Ошибка установки
                        case ActionResult.Failure:
                            FinalText = "Не удалось выполнить настройку";
                            FinalTitle = "Установка не выполнена";
                            break;
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Exposes the backing list itself. A plain List raises no collection change notifications,
        /// so entries must be in place before the view binds, which filling it in the constructor
        /// ensures.
        /// </summary>
        public List<RunApplicationViewModel> RunApplications { get { return _runApplications; } }

        public string FinalTitle
        {
            get { return _finalTitle; }
            set
            {
                _finalTitle = value;
                OnPropertyChanged("FinalTitle");
            }
        }
        public string FinalText
        {
            get { return _finalText; }
            set
            {
                _finalText = value;
                OnPropertyChanged("FinalText");
            }
        }
        /// <summary>
        /// Plain auto-property with no change notification, so a value set after binding is not
        /// pushed to the view.
        /// </summary>
        public bool CanFinalExecute
        {
            get;
            set;
        }
        public bool FinalExecute
        {
            get { return _finalExecute; }
            set 
            { 
                _finalExecute = value;
                OnPropertyChanged("FinalExecute");
            }
        }
        public RelayCommand ExitCommand { get; }

        /// <summary>
        /// The whole loop sits in one try, so an exception from one Run stops the entries after it,
        /// is logged, and the shell still exits. Example: with entries A and B both checked, if A
        /// throws, B is not started but Exit still runs.
        /// </summary>
        private void OnExitCommandExecute(Object o)
        {
            try
            {
                foreach (var runApplication in RunApplications)
                {
                    // An entry runs when it is checked, or when it is hidden regardless of its
                    // IsChecked value.
                    if (runApplication.IsChecked || runApplication.Visibility == Visibility.Hidden)
                    {
                        Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("{0} {1} {2}", runApplication.StartInfo.FileName, runApplication.StartInfo.Arguments, runApplication.StartInfo.FileName.ToString()));
                        runApplication.Run();
                    }
                }
            }
            catch (Exception e)
            {
                Shell.Bootstrapper.Engine.Log(LogLevel.Verbose, e.ToString());
            }

            Shell.Exit();
        }
    }
}
