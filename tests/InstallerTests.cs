/*
 * Drives ConnectorsBootstrapApplication with no Burn engine and no WPF window. EngineStandIn
 * implements IBootstrapperEngine in memory and is placed into the application by reflection. It
 * keeps string variables and log lines, and replays Detect and Plan as callbacks over four fixed
 * packages, recording what the application requests; Apply only sets a flag, and a test calls
 * RunApply to play it. ShellStandIn takes over navigation, choosing the first page from the
 * detection result. The tests walk the page view models through start, features, IKR, maintenance,
 * progress and end pages, and check planned states, titles, ActionResult and the silent exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Infrastructure.IKR.Connectors;
using WpfCommonInstaller.Interfaces;
using WpfCommonInstaller.ViewModels;
using WpfCommonInstaller.Views;
using Xunit;

namespace DC.Tests
{
    /// <summary>
    /// Stand-in of the WiX Burn engine (test helper, not the real one): variables, Log, Quit, and
    /// Detect / Plan / Apply raising the application's callbacks for the packages and features of
    /// BootstrapperApplicationData.xml. Apply only records the request; RunApply plays it, as the
    /// real engine applies later on its own thread.
    /// </summary>
    public class EngineStandIn : IBootstrapperEngine
    {
        /// <summary>
        /// The HRESULTs the variable getters return for an unknown name and for a buffer that is
        /// too small.
        /// </summary>
        private const int E_NOTFOUND = unchecked((int)0x80070490), E_MOREDATA = unchecked((int)0x800700EA);
        private readonly IBootstrapperApplication _ba;
        /// <summary>
        /// Only string variables are kept; the numeric and version getters always report not found.
        /// </summary>
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        /// <summary>
        /// Detect and Plan walk the packages in this order. Netfx35Full has no entry in _features,
        /// so it raises no feature callbacks.
        /// </summary>
        private readonly string[] _packages = { "Netfx35Full", "DualConnector", "SmartConnector", "SmartConnector1316" };
        private readonly Dictionary<string, string[]> _features = new Dictionary<string, string[]>
        {
            ["DualConnector"] = new[] { "Core", "DCControl", "EmailPlugIn" },
            ["SmartConnector"] = new[] { "SmartCore", "SmartConnectorPlus" },
            ["SmartConnector1316"] = new[] { "Smart1316Core" },
        };
        /// <summary>
        /// Set by Apply and cleared by RunApply. RunApply asserts it, so a test can only play an
        /// apply the application actually requested.
        /// </summary>
        private bool _applyRequested;

        /// <summary>
        /// Every engine Log message, in order; the silent test polls it for "Apply Begin".
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public readonly Dictionary<string, RequestState> PlannedPackages = new Dictionary<string, RequestState>();
        public readonly Dictionary<string, FeatureState> PlannedFeatures = new Dictionary<string, FeatureState>();
        /// <summary>
        /// Installed decides whether detection reports packages Present and features Local.
        /// FailApply makes RunApply end with a failure status.
        /// </summary>
        public bool Installed, FailApply;
        public int DetectStatus;
        public LaunchAction PlannedAction;
        /// <summary>
        /// Stays null until Quit. Quitted lets a test block until the application has called Quit.
        /// </summary>
        public int? ExitCode;
        public readonly ManualResetEventSlim Quitted = new ManualResetEventSlim();

        /// <summary>Creates the application as the engine does, with this engine and the command line.</summary>
        public EngineStandIn(ConnectorsBootstrapApplication ba, LaunchAction action, Display display)
        {
            _ba = ba;
            // Engine's non-public constructor wraps an IBootstrapperEngine. Once set on the
            // application, every call through ba.Engine lands in this object.
            var engine = typeof(Engine).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(IBootstrapperEngine) }, null).Invoke(new object[] { this });
            typeof(BootstrapperApplication).GetProperty("Engine").SetValue(ba, engine);
            // Command is a struct in BootstrapperCore, so it is boxed once. Each
            // FieldInfo.SetValue then writes into that same box, and the box is what gets
            // assigned.
            object command = new Command();
            // No command line: BootstrapperCore splits one with shell32, which is Windows only.
            foreach (var field in new[] { ("action", (object)action), ("display", display) })
                typeof(Command).GetField(field.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, field.Item2);
            typeof(BootstrapperApplication).GetProperty("Command").SetValue(ba, command);
        }

        /// <summary>
        /// Returns null for an unset variable; tests use it to read InstallDir.
        /// </summary>
        public string this[string name] => _strings.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// Follows a two-call buffer pattern. For "abcd", a call with no buffer, or with length
        /// below 5, sets length to 5 and returns E_MOREDATA. A call with length 5 copies the four
        /// characters plus a terminator, sets length to 4 and returns 0.
        /// </summary>
        public int GetVariableString(string name, IntPtr value, ref int length)
        {
            if (!_strings.TryGetValue(name, out var text))
                return E_NOTFOUND;
            if (value == IntPtr.Zero || length < text.Length + 1)
            {
                length = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((text + "\0").ToCharArray(), 0, value, text.Length + 1);
            length = text.Length;
            return 0;
        }

        /// <summary>
        /// The pointer is read as a null-terminated UTF-16 string.
        /// </summary>
        public void SetVariableString(string name, IntPtr value) => _strings[name] = Marshal.PtrToStringUni(value);
        void IBootstrapperEngine.Log(LogLevel level, string message) => Log.Add(message);

        public void Quit(int exitCode)
        {
            ExitCode = exitCode;
            Quitted.Set();
        }

        public void Detect(IntPtr hwndParent)
        {
            // The package count is passed first. Every package then reports Present or Absent, and
            // each of its features Local or Absent, depending only on Installed.
            _ba.OnDetectBegin(Installed, _packages.Length);
            foreach (var package in _packages)
            {
                _ba.OnDetectPackageBegin(package);
                if (_features.TryGetValue(package, out var features))
                    foreach (var feature in features)
                        _ba.OnDetectMsiFeature(package, feature, Installed ? FeatureState.Local : FeatureState.Absent);
                _ba.OnDetectPackageComplete(package, 0, Installed ? PackageState.Present : PackageState.Absent);
            }
            // DetectStatus is passed unchanged. A negative value sends the interactive shell to
            // the end page and makes a silent run quit with that status.
            _ba.OnDetectComplete(DetectStatus);
        }

        public void Plan(LaunchAction action)
        {
            PlannedAction = action;
            _ba.OnPlanBegin(_packages.Length);
            foreach (var package in _packages)
            {
                // Default request by action: Uninstall gives Absent, Repair gives Repair, and any
                // other action (Install, Modify) gives Present. The application may change it
                // through the ref argument before it is recorded.
                var state = action == LaunchAction.Uninstall ? RequestState.Absent : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                _ba.OnPlanPackageBegin(package, ref state);
                PlannedPackages[package] = state;
                if (_features.TryGetValue(package, out var features))
                    foreach (var feature in features)
                    {
                        // Features default to Absent when their package is Absent and to Local
                        // otherwise; the application can override each one, and the final value is
                        // recorded per feature id.
                        var featureState = state == RequestState.Absent ? FeatureState.Absent : FeatureState.Local;
                        _ba.OnPlanMsiFeature(package, feature, ref featureState);
                        PlannedFeatures[feature] = featureState;
                    }
                // Reports a current state of Absent and no execute or rollback action for every
                // package.
                _ba.OnPlanPackageComplete(package, 0, PackageState.Absent, state, ActionState.None, ActionState.None);
            }
            _ba.OnPlanComplete(0);
        }

        /// <summary>
        /// Only records the request, so planning returns to the test before anything executes.
        /// </summary>
        public void Apply(IntPtr hwndParent) => _applyRequested = true;

        /// <summary>Plays the requested apply: each planned package with its progress, cancel honoured.</summary>
        public void RunApply()
        {
            Assert.True(_applyRequested);
            _applyRequested = false;
            var status = 0;
            // Packages run in PlannedPackages order, each with one progress report of 50 and 50.
            _ba.OnApplyBegin();
            _ba.OnExecuteBegin(PlannedPackages.Count);
            foreach (var package in PlannedPackages.Keys)
            {
                _ba.OnExecutePackageBegin(package, true);
                // A Cancel answer to progress stops the loop with a nonzero status. FailApply sets
                // a different status only when nothing was cancelled.
                if (_ba.OnProgress(50, 50) == Result.Cancel)
                {
                    status = unchecked((int)0x80070642);
                    break;
                }
                _ba.OnExecutePackageComplete(package, 0, ApplyRestart.None, 0);
            }
            if (status == 0 && FailApply)
                status = unchecked((int)0x80004005);
            // The execute and apply completions receive the same status. The application derives
            // its ActionResult and the silent exit code from it.
            _ba.OnExecuteComplete(status);
            _ba.OnApplyComplete(status, ApplyRestart.None);
        }

        public void GetPackageCount(out int count) => count = _packages.Length;
        public int GetVariableNumeric(string name, out long value) { value = 0; return E_NOTFOUND; }
        public int GetVariableVersion(string name, out long value) { value = 0; return E_NOTFOUND; }
        /// <summary>
        /// Calls these tests do not expect throw NotSupportedException, so an unplanned call fails
        /// the test instead of passing silently.
        /// </summary>
        public int FormatString(string format, System.Text.StringBuilder result, ref int length) => throw new NotSupportedException();
        public int EscapeString(string value, System.Text.StringBuilder result, ref int length) => throw new NotSupportedException();
        public void EvaluateCondition(string condition, out bool value) => throw new NotSupportedException();
        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int progressPercentage, int overallPercentage, out int result) => throw new NotSupportedException();
        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize) => throw new NotSupportedException();
        public void SetLocalSource(string packageOrContainerId, string payloadId, string path) => throw new NotSupportedException();
        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password) => throw new NotSupportedException();
        public void SetVariableNumeric(string name, long value) => throw new NotSupportedException();
        public void SetVariableVersion(string name, long value) => throw new NotSupportedException();
        public void CloseSplashScreen() { }
        /// <summary>
        /// Reports success without doing anything, so any elevation request proceeds.
        /// </summary>
        public int Elevate(IntPtr hwndParent) => 0;
        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout) => throw new NotSupportedException();
    }

    /// <summary>What MainView does for the pages (it is a WPF window, which Mono cannot load): the first page after detection and navigation.</summary>
    public class ShellStandIn : IShell
    {
        public ShellStandIn(ConnectorsBootstrapApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
            // After detection, a negative status leads to EndPage. Otherwise DetectState Present
            // leads to MaintenanceStartPage, and anything else to StartInstallPage.
            bootstrapper.DetectComplete += (s, e) => Navigate(e.Status < 0 ? Pages.EndPage : bootstrapper.DetectState == DetectionState.Present ? Pages.MaintenanceStartPage : Pages.StartInstallPage);
        }

        public ConnectorsBootstrapApplication Bootstrapper { get; }
        public PageViewModel Page;

        /// <summary>
        /// Every navigation builds a new page model from the page enum, and that model becomes
        /// Page.
        /// </summary>
        public void Navigate(Pages page) => Page = PageViewModel.Create(page, this);
        public void Exit() { }
    }

    public class InstallerTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test starts with a fresh
        /// application.
        /// </summary>
        private readonly ConnectorsBootstrapApplication _ba = new ConnectorsBootstrapApplication();
        private EngineStandIn _engine;
        private ShellStandIn _shell;

        /// <summary>The interactive start: Run as the engine calls it, then MainView's detection.</summary>
        private T Start<T>(bool installed, LaunchAction action = LaunchAction.Install) where T : PageViewModel
        {
            // Display.Full makes the application follow the interactive page flow rather than
            // applying on its own.
            _engine = new EngineStandIn(_ba, action, Display.Full) { Installed = installed };
            // Run initialises and subscribes its handlers, then stops at MainView, a WPF window that Mono cannot load.
            var run = typeof(ConnectorsBootstrapApplication).GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic);
            // Assert.Throws requires Run to fail at the window; if it ever returned normally, the
            // test would fail here.
            Assert.Throws<TargetInvocationException>(() => run.Invoke(_ba, null));
            // The shell subscribes after Run has set up its handlers and before Detect, so its
            // DetectComplete handler picks the first page.
            _shell = new ShellStandIn(_ba);
            // Detection runs synchronously in this engine, so the page is set by the time Detect
            // returns.
            _ba.Engine.Detect();
            return Assert.IsType<T>(_shell.Page);
        }

        private EndPageViewModel Finish()
        {
            // Planning must already have moved the shell to the progress page; RunApply then plays
            // the apply, which ends on the end page.
            Assert.IsType<ProgressPageViewModel>(_shell.Page);
            _engine.RunApply();
            // Its Exit starts the checked programs through WPF types, which Mono lacks; Run then
            // quits with ActionResult as the exit code.
            return Assert.IsType<EndPageViewModel>(_shell.Page);
        }

        [Fact]
        public void TheEnginesFactoryFindsTheApplication()
        {
            // Both static and instance flags are passed so the lookup is found either way. The
            // factory must resolve the application type from the "WpfCommonInstaller" assembly.
            var lookup = typeof(BootstrapperApplicationFactory).GetMethod("GetBootstrapperApplicationTypeFromAssembly", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            Assert.Equal(typeof(ConnectorsBootstrapApplication), lookup.Invoke(new BootstrapperApplicationFactory(), new object[] { "WpfCommonInstaller" }));
            // Netfx35Full is detected as a package but never offered in the application's package
            // list.
            Assert.DoesNotContain(_ba.ParamsModelOrInit().Packages, p => p.Id == "Netfx35Full");
        }

        [Fact]
        public void AutomaticInstallPlansTheDefaultConnector()
        {
            // Automatic install plans DualConnector and Netfx35Full as Present and SmartConnector
            // as Absent. Core and DCControl are Local, and EmailPlugIn is Absent.
            Start<StartPageViewModel>(false).AutomaticallyInstallCommand.Execute(null);
            Assert.Equal(LaunchAction.Install, _engine.PlannedAction);
            Assert.Equal((RequestState.Present, RequestState.Absent, RequestState.Present), (_engine.PlannedPackages["DualConnector"], _engine.PlannedPackages["SmartConnector"], _engine.PlannedPackages["Netfx35Full"]));
            Assert.Equal((FeatureState.Local, FeatureState.Local, FeatureState.Absent), (_engine.PlannedFeatures["Core"], _engine.PlannedFeatures["DCControl"], _engine.PlannedFeatures["EmailPlugIn"]));
            var end = Finish();
            // ActionResult must be 0 after a successful automatic install.
            Assert.Equal(("Установка выполнена", 0), (end.FinalTitle, (int)_ba.ActionResult));
        }

        [Fact]
        public void CustomInstallTakesTheFeaturesAndFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dc-install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // A "DC Control.exe" in the chosen folder makes the end page offer exactly one program
            // to run, already checked.
            File.WriteAllText(Path.Combine(folder, "DC Control.exe"), "");
            Start<StartPageViewModel>(false).ShowFeaturesCommand.Execute(null);
            var features = Assert.IsType<FeaturesPageViewModel>(_shell.Page);
            Assert.True(features.CanChangeConnector);
            features.InstallDirectory = folder;
            features.Connectors.Single(p => p.Id == "DualConnector").Features.Single(f => f.Id == "EmailPlugIn").IsChecked = true;
            features.InstallCommand.Execute(null);
            // The features page writes the chosen folder to the InstallDir engine variable, and
            // the checked EmailPlugIn is planned Local.
            Assert.Equal((folder, FeatureState.Local), (_engine["InstallDir"], _engine.PlannedFeatures["EmailPlugIn"]));
            var end = Finish();
            Assert.True(end.RunApplications.Single().IsChecked);
        }

        [Fact]
        public void IkrInstallsTheConnectorItFound()
        {
            Start<StartPageViewModel>(false).ShowIkrCommand.Execute(null);
            var ikr = Assert.IsType<IkrPageViewModel>(_shell.Page);
            // As IkrPage does: the form's Initialized once, then its answers on every change.
            var form = new IkrFormControl();
            ikr.IkrInitialised = form.Initialized;
            form.InformationChanged += (s, e) => (ikr.ConnectorId, ikr.ConnectorAdditionId) = (form.ConnectorsId, form.ConnectorsAdditionId);
            Assert.False(ikr.CanInstall);
            // The combo index is taken from the ConnectorsId value. Together with the checkbox, it
            // makes the form report a connector, which enables CanInstall.
            form.Controls[0].Controls.OfType<System.Windows.Forms.ComboBox>().Single().SelectedIndex = (int)ConnectorsId.SmartConnector;
            form.Controls[0].Controls.OfType<System.Windows.Forms.CheckBox>().Single().Checked = true;
            Assert.True(ikr.CanInstall);
            ikr.InstallCommand.Execute(null);
            var features = Assert.IsType<FeaturesPageViewModel>(_shell.Page);
            // Coming from the IKR page, the features page is locked to the connector the form
            // found.
            Assert.False(features.CanChangeConnector);
            features.InstallCommand.Execute(null);
            // Only the found connector is planned: DualConnector Absent, SmartConnector Present
            // with SmartConnectorPlus Local.
            Assert.Equal((RequestState.Absent, RequestState.Present, FeatureState.Local), (_engine.PlannedPackages["DualConnector"], _engine.PlannedPackages["SmartConnector"], _engine.PlannedFeatures["SmartConnectorPlus"]));
            Assert.Equal("Установка выполнена", Finish().FinalTitle);
        }

        [Theory]
        [InlineData("Uninstall", LaunchAction.Uninstall, "Удаление выполнено")]
        [InlineData("Repair", LaunchAction.Repair, null)]
        public void MaintenanceRunsTheChosenAction(string command, LaunchAction action, string title)
        {
            var start = Start<MaintenanceStartPageViewModel>(true);
            ((RelayCommand)typeof(MaintenanceStartPageViewModel).GetProperty(command + "Command").GetValue(start)).Execute(null);
            Assert.Equal(action, _engine.PlannedAction);
            // The repair path expects a null final title; both paths expect ActionResult.Success.
            Assert.Equal((title, ActionResult.Success), (Finish().FinalTitle, _ba.ActionResult));
        }

        [Fact]
        public void ConfigureModifiesTheInstalledFeatures()
        {
            Start<MaintenanceStartPageViewModel>(true).ConfigureCommand.Execute(null);
            var features = Assert.IsType<FeaturesPageViewModel>(_shell.Page);
            // Only DCControl is unchecked; the package stays installed.
            features.Connectors.Single(p => p.Id == "DualConnector").Features.Single(f => f.Id == "DCControl").IsChecked = false;
            features.InstallCommand.Execute(null);
            // What detection found installed stays: the package and its other features.
            Assert.Equal((LaunchAction.Modify, RequestState.Present, FeatureState.Absent, FeatureState.Local),
                (_engine.PlannedAction, _engine.PlannedPackages["DualConnector"], _engine.PlannedFeatures["DCControl"], _engine.PlannedFeatures["EmailPlugIn"]));
            Assert.Equal("Настройка выполнена успешно", Finish().FinalText);
        }

        [Fact]
        public void CancelledApplyEndsAsUserExit()
        {
            Start<StartPageViewModel>(false).AutomaticallyInstallCommand.Execute(null);
            ((ProgressPageViewModel)_shell.Page).CancelCommand.Execute(null);
            Assert.Equal(("Установка прервана", ActionResult.UserExit), (Finish().FinalTitle, _ba.ActionResult));
        }

        [Fact]
        public void FailedApplyEndsAsFailure()
        {
            Start<StartPageViewModel>(false).AutomaticallyInstallCommand.Execute(null);
            // Set after planning but before RunApply, so planning is unaffected and only the apply
            // status fails.
            _engine.FailApply = true;
            Assert.Equal(("Установка не выполнена", ActionResult.Failure), (Finish().FinalTitle, _ba.ActionResult));
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, unchecked((int)0x80004005))]
        public void SilentInstallAppliesAndQuitsWithItsStatus(bool fail, int exitCode)
        {
            // With Display.None, OnStartup carries detection, planning and the apply request on
            // its own thread, without pages.
            _engine = new EngineStandIn(_ba, LaunchAction.Install, Display.None) { FailApply = fail };
            ((IBootstrapperApplication)_ba).OnStartup();
            // Waits up to 100 times 50 for the application to log "Apply Begin" before playing the
            // recorded apply.
            for (var i = 0; i < 100 && !_engine.Log.Contains("Apply Begin"); i++)
                Thread.Sleep(50);
            _engine.RunApply();
            Assert.True(_engine.Quitted.Wait(10000));
            // The exit code passed to Quit equals the apply status: 0 on success, the failure
            // HRESULT otherwise.
            Assert.Equal((exitCode, RequestState.Present), (_engine.ExitCode.Value, _engine.PlannedPackages["DualConnector"]));
        }

        [Fact]
        public void SilentInstallWithFailedDetectionQuitsWithItsStatus()
        {
            _engine = new EngineStandIn(_ba, LaunchAction.Install, Display.None) { DetectStatus = unchecked((int)0x80070005) };
            ((IBootstrapperApplication)_ba).OnStartup();
            // A failed detection quits with the detection status, and nothing is ever planned.
            Assert.True(_engine.Quitted.Wait(10000));
            Assert.Equal((unchecked((int)0x80070005), 0), (_engine.ExitCode.Value, _engine.PlannedPackages.Count));
        }
    }

    internal static class BootstrapperExtensions
    {
        public static ParamsModel ParamsModelOrInit(this ConnectorsBootstrapApplication ba)
        {
            // The engine object is discarded. Its constructor has already placed an engine and a
            // command into the application, which Initialize needs before ParamsModel is filled.
            new EngineStandIn(ba, LaunchAction.Install, Display.Full);
            ba.Initialize();
            return ba.ParamsModel;
        }
    }
}
