/*
 * Implements a WiX Burn bootstrapper application that runs detection, planning and applying for
 * the bundle's packages. Run first reads the bundle manifest into ParamsModel. It then attaches
 * detection callbacks that copy detected package and feature states onto those view models, so
 * Initialize must succeed before Detect starts. In Passive or Full display MainView takes over and
 * Run quits with ActionResult; otherwise Detect starts directly. OnDetectComplete detaches most
 * detection handlers and reads InstallFolder= from the command line. When unattended, it then
 * chains Plan, PlanComplete, Apply and ApplyComplete to an engine Quit with the apply status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.ViewModels;
using WpfCommonInstaller.Views;
using Environment = System.Environment;

// The engine's BootstrapperApplicationFactory creates the class this names (BootstrapperCore.config).
[assembly: BootstrapperApplication(typeof(WpfCommonInstaller.ConnectorsBootstrapApplication))]

namespace WpfCommonInstaller
{
    public class ConnectorsBootstrapApplication : BootstrapperApplication
    {
        /// <summary>
        /// Both events start with an empty handler, so the InstallState and DetectState setters can
        /// raise them without a null check.
        /// </summary>
        public event EventHandler DetectStateChanged = (a, c) => { };
        public event EventHandler InstallStateChanged = (a, c) => { };

        private const string BurnBundleInstallDirectoryVariable = "InstallFolder";
        /// <summary>
        /// Name of the Burn string variable that LayoutDirectory reads and writes.
        /// </summary>
        private const string BurnBundleLayoutDirectoryVariable = "WixBundleLayoutDirectory";
        private const string BurnBundleVersionVariable = "WixBundleVersion";

        /// <summary>
        /// Every element lookup in the manifest is qualified with this namespace; an unqualified
        /// name would match nothing in BootstrapperApplicationData.xml.
        /// </summary>
        private XNamespace ManifestNamespace =
            "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";


        private InstallationState _installState;
        private DetectionState _detectState;
        private Version _version;

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Start Application");

            Initialize();

            // Captured on the thread running Run; PlanLayout passes its folder dialog through
            // Dispatcher.Invoke so the dialog runs on this thread even when called from another
            // one.
            Dispatcher = Dispatcher.CurrentDispatcher;

            // DetectBegin is not among the handlers removed in OnDetectComplete, so a later Detect
            // run still updates DetectState.
            DetectBegin += ConnectorsBootstrapApplication_DetectBegin;

            DetectRelatedBundle += OnExistingBundleDetected;

            DetectPackageComplete += SetPackageDetectedState;

            DetectRelatedMsiPackage += HandleExistingPackageDetected;

            DetectMsiFeature += SetFeatureDetectedState;

            DetectComplete += OnDetectComplete;

            Engine.Log(LogLevel.Verbose, $"Display = {Command.Display}");

            // In Passive and Full display MainView runs Detect and picks the first page. ShowDialog
            // blocks until the window closes, and ActionResult at that moment becomes the exit code.
            if (Command.Display == Display.Passive || Command.Display == Display.Full)
            {
                Engine.Log(LogLevel.Verbose, "Creating a UI.");
                ShowMainView();
                Engine.Quit((int)ActionResult);
            }
            else
            {
                // For unattended installation UI has not to be shown
                Engine.Detect(IntPtr.Zero);
            }
        }

        private void ShowMainView()
        {
            new MainView(this).ShowDialog();
        }

        private void ConnectorsBootstrapApplication_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            Engine.Log(LogLevel.Verbose, $"DetectBegin : {e.Installed}");
            // Installed reports whether this bundle is already present; the setter raises
            // DetectStateChanged only when the value actually flips.
            DetectState = e.Installed ? DetectionState.Present : DetectionState.Absent;
        }

        public Dispatcher Dispatcher { get; private set; }

        public ParamsModel ParamsModel { get; set; }

        public string LayoutDirectory
        {
            get
            {
                // The Contains check makes an unset variable read as null; the setter writes
                // straight through to the engine.
                if (!Engine.StringVariables.Contains(BurnBundleLayoutDirectoryVariable))
                {
                    return null;
                }
                return Engine.StringVariables[BurnBundleLayoutDirectoryVariable];
            }
            set { Engine.StringVariables[BurnBundleLayoutDirectoryVariable] = value; }
        }

        public InstallationState InstallState
        {
            get => _installState;
            set
            {
                // Equal values return early, so InstallStateChanged fires only on a real change,
                // such as Waiting after detection or Failed after a failed detection.
                if (_installState == value)
                {
                    return;
                }
                _installState = value;
                InstallStateChanged(this, EventArgs.Empty);
            }
        }

        public DetectionState DetectState
        {
            get => _detectState;
            set
            {
                if (_detectState == value)
                {
                    return;
                }
                _detectState = value;
                DetectStateChanged(this, EventArgs.Empty);
            }
        }

        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Read from the engine on first access and cached in _version; later reads reuse the
        /// cached value.
        /// </summary>
        public Version Version => _version ?? (_version = Engine.VersionVariables[BurnBundleVersionVariable]);

        /// <summary>
        /// Any exception is shown in a message box, logged and rethrown, so a malformed manifest
        /// stops Run before any detection handler is attached.
        /// </summary>
        public void Initialize()
        {
            try
            {
                Engine.Log(LogLevel.Verbose, "Initialize");

                // The default joins the ProgramFiles folder with
                // Constants.DefaultInstallDirectory; ParseCommandLine may replace it after
                // detection.
                ParamsModel = new ParamsModel
                {
                    InstallDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        Constants.DefaultInstallDirectory)
                };


                // Each read of ApplicationData reparses the file, so the root is kept in a local
                // for all the lookups below.
                var xApplicationData = ApplicationData;

                Engine.Log(LogLevel.Verbose, $"ApplicationData :{ApplicationData}");

                var xBundleProperties =
                    xApplicationData.Element(ManifestNamespace + "WixBundleProperties");

                // The WixBundleProperties element and its DisplayName attribute must both exist;
                // if either is missing, the dereference throws into the catch below.
                var bundleName = xBundleProperties.Attribute("DisplayName").Value;


                Engine.Log(LogLevel.Verbose, "Get WixMbaPrereqInformation");

                var wixMbaPrereqInformation = new List<MbaPrereqPackageViewModel>();

                foreach (var mbaPackage in
                    xApplicationData.Descendants(ManifestNamespace + "WixMbaPrereqInformation"))
                {
                    Engine.Log(LogLevel.Verbose, $"WixMbaPrereqInformation:{mbaPackage}");

                    wixMbaPrereqInformation.Add(new MbaPrereqPackageViewModel(mbaPackage));
                }


                Engine.Log(LogLevel.Verbose, "Get WixPackageProperties");

                var packages = new List<PackageViewModel>();

                foreach (var xPackage in
                    xApplicationData.Descendants(ManifestNamespace + "WixPackageProperties"))
                {
                    Engine.Log(LogLevel.Verbose, $"WixPackageProperties:{xPackage}");

                    var package = new PackageViewModel(xPackage);

                    // Netfx35Full is left out of Packages, so detection callbacks for it find no
                    // package and only log.
                    if (package.Id.Equals("Netfx35Full"))
                    {
                        continue;
                    }

                    packages.Add(package);
                    Engine.Log(LogLevel.Verbose, $"Package {package.Name} added");
                }

                ParamsModel.Packages.AddRange(packages);


                foreach (var xFeature in xApplicationData.Descendants(ManifestNamespace + "WixPackageFeatureInfo"))
                {
                    var feature = new FeatureViewModel(xFeature);
                    Engine.Log(LogLevel.Verbose, feature.PackageId);
                    // First throws when no package has the feature's PackageId, for example a
                    // feature whose package was skipped above, and the catch then ends Initialize.
                    var package = ParamsModel.Packages.First(pkg => pkg.Id == feature.PackageId);
                    package.Features.Add(feature);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Engine.Log(LogLevel.Verbose, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Reads BootstrapperApplicationData.xml from this assembly's folder on every access. It
        /// returns the root element in the manifest namespace, or null when the root has another
        /// name.
        /// </summary>
        public XElement ApplicationData
        {
            get
            {
                using (var stream = new StreamReader(Path.Combine(
                    Path.GetDirectoryName(GetType().Assembly.Location),
                    "BootstrapperApplicationData.xml")))
                {
                    return XDocument.Parse(stream.ReadToEnd()).Element(ManifestNamespace + "BootstrapperApplicationData");
                }
            }
        }

        /// <summary>
        /// Only the interactive path in Run reads it; unattended runs quit with engine statuses
        /// instead.
        /// </summary>
        public ActionResult ActionResult { get; set; }

        /// <summary>
        /// Looks up the package and then the feature by Id; unknown ones are logged and ignored.
        /// FeatureState and FeatureDetectedState both take the detected value, so the editable
        /// state starts equal to what is installed.
        /// </summary>
        private void SetFeatureDetectedState(object sender, DetectMsiFeatureEventArgs e)
        {
            var package = ParamsModel.Packages.FirstOrDefault(pkg => pkg.Id == e.PackageId);

            Engine.Log(LogLevel.Verbose,
                $"FeatureDetectedState : PackageId = {e.PackageId}, FeatureId = {e.FeatureId}, State = {e.State}");

            if (package == null)
            {
                Engine.Log(LogLevel.Verbose, $"Don't find package with id = {e.PackageId} in ParamsModel.Packages");
                return;
            }

            var feature = package.Features.FirstOrDefault(feat => feat.Id == e.FeatureId);

            if (feature == null)
            {
                Engine.Log(LogLevel.Verbose,
                    $"Don't find feature with id = {e.FeatureId} in Package {package.Name}");
                return;
            }

            feature.FeatureState = e.State;
            feature.FeatureDetectedState = e.State;
        }

        /// <summary>
        /// Only logs the related MSI product for a known package; it changes no state.
        /// </summary>
        private void HandleExistingPackageDetected(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            var package = ParamsModel.Packages.FirstOrDefault(pkg => pkg.Id == e.PackageId);

            if (package == null)
            {
                Engine.Log(LogLevel.Verbose, $"Don't find package with id = {e.PackageId} in ParamsModel.Packages");
                return;
            }

            Engine.Log(LogLevel.Verbose,
                $"ExistingPackageDetected : PackageId = {e.PackageId}, ProductCode = {e.ProductCode}, Version = {e.Version}, Operation = {e.Operation}");
        }

        public RelatedBundle RelatedBundle { get; set; }

        /// <summary>
        /// Overwritten on each callback, so when several related bundles are reported,
        /// RelatedBundle holds the last one.
        /// </summary>
        private void OnExistingBundleDetected(object sender, DetectRelatedBundleEventArgs e)
        {
            RelatedBundle = new RelatedBundle()
            {
                ProductCode = e.ProductCode,
                RelatedOperation = e.Operation,
                Version = e.Version
            };

            Engine.Log(LogLevel.Verbose,
                $"ExistingBundleDetected : ProductCode = {e.ProductCode}, Version = {e.Version}, Operation = {e.Operation}");
        }

        /// <summary>
        /// Unknown package ids, including Netfx35Full, are logged and skipped without error.
        /// </summary>
        private void SetPackageDetectedState(object sender, DetectPackageCompleteEventArgs e)
        {
            var package = ParamsModel.Packages.FirstOrDefault(pkg => pkg.Id == e.PackageId);

            Engine.Log(LogLevel.Verbose,
                $"PackegeDetectedState : PackageId = {e.PackageId}, State = {e.State}");

            if (package != null)
            {
                package.PackageState = e.State;
            }
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Once these handlers are detached, later Detect runs leave package, feature and
            // related-bundle state as this first detection set it.
            DetectRelatedBundle -= OnExistingBundleDetected;
            DetectPackageComplete -= SetPackageDetectedState;
            DetectRelatedMsiPackage -= HandleExistingPackageDetected;
            DetectMsiFeature -= SetFeatureDetectedState;
            DetectComplete -= OnDetectComplete;

            // Runs before any Plan below, so an InstallFolder= value is already in the engine
            // variable when planning starts.
            ParseCommandLine();
            InstallState = InstallationState.Waiting;

            // For interactive mode installer elements have to be customized so no automatic plan is required
            if (Command.Display == Display.Passive || Command.Display == Display.Full)
            {
                return;
            }
            // Unattended: every plan made below is applied, and the engine then quits.
            PlanComplete += ConnectorsBootstrapApplication_PlanComplete;
            // Uninstall is planned even when detection failed, because this check comes before the
            // status test.
            if (Command.Action == LaunchAction.Uninstall)
            {
                Engine.Log(LogLevel.Verbose, "Запуск автоматического плана для Uninstall");
                Engine.Plan(LaunchAction.Uninstall);
            }
            else if (Hresult.Succeeded(e.Status))
            {
                if (Command.Action == LaunchAction.Layout)
                {
                    Engine.Log(LogLevel.Verbose, "PlanLayout");
                    PlanLayout();
                }
                else if (Command.Display != Display.Full)
                {
                    // At this point Display is neither Passive nor Full, so every successful
                    // non-layout action reaches this plan.
                    Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
                    Engine.Plan(Command.Action);
                }
            }
            else
            {
                // For actions other than uninstall, a failed detection plans nothing and quits with
                // the detection status.
                Engine.Log(LogLevel.Verbose, "InstallationState.Failed");
                InstallState = InstallationState.Failed;
                Engine.Quit(e.Status);
            }
        }

        /// <summary>
        /// The handler detaches itself so it runs only once, and ApplyComplete is attached before
        /// Apply starts so its completion is always caught.
        /// </summary>
        private void ConnectorsBootstrapApplication_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            PlanComplete -= ConnectorsBootstrapApplication_PlanComplete;
            ApplyComplete += ConnectorsBootstrapApplication_ApplyComplete;
            Engine.Log(LogLevel.Verbose, "Apply Begin");
            Engine.Apply(IntPtr.Zero);
        }

        private void ConnectorsBootstrapApplication_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Engine.Log(LogLevel.Verbose, "Apply Complete");
            ApplyComplete -= ConnectorsBootstrapApplication_ApplyComplete;
            // Quitting with the apply status makes that status the exit code of unattended runs.
            Engine.Quit(e.Status);
        }

        /// <summary>
        /// A layout directory given on the command line is used as is and planned at once. Without
        /// one, the current directory becomes the default. In Full display a folder dialog then
        /// lets the user change it, planning on OK and calling Application.Exit on cancel.
        /// OnDetectComplete returns for Full display before reaching here, so the dialog only shows
        /// when another caller runs this method.
        /// </summary>
        public void PlanLayout()
        {
            Engine.Log(LogLevel.Verbose, "PlanLayout executed");

            if (string.IsNullOrEmpty(Command.LayoutDirectory))
            {
                LayoutDirectory = Directory.GetCurrentDirectory();
                if (Command.Display == Display.Full)
                {
                    Dispatcher.Invoke(
                        new System.Action(
                            () =>
                            {
                                FolderBrowserDialog folderBrowser = new FolderBrowserDialog
                                {
                                    RootFolder = Environment.SpecialFolder.MyComputer,
                                    SelectedPath = LayoutDirectory
                                };
                                if (folderBrowser.ShowDialog() == DialogResult.OK)
                                {
                                    LayoutDirectory = folderBrowser.SelectedPath;
                                    Engine.Plan(Command.Action);
                                }
                                else
                                {
                                    Application.Exit();
                                }
                            }));
                }
            }
            else
            {
                LayoutDirectory = Command.LayoutDirectory;
                Engine.Plan(Command.Action);
            }
        }

        /// <summary>
        /// Only InstallFolder= is read, case-insensitively, and a later match wins; it goes to the
        /// engine's InstallDir too. Path.Combine
        /// keeps an absolute value: "InstallFolder=D:\App" gives D:\App, while "InstallFolder=sub"
        /// gives the current directory plus \sub.
        /// </summary>
        private void ParseCommandLine()
        {
            foreach (string arg in Command.GetCommandLineArgs())
            {
                if (arg.StartsWith("InstallFolder=",
                    System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // Splitting into at most two parts keeps any further '=' in the value, so
                    // "InstallFolder=a=b" gives "a=b".
                    var parts = arg.Split(new[] { '=' }, 2);
                    ParamsModel.InstallDirectory = Path.Combine(Environment.CurrentDirectory, parts[1]);
                    Engine.StringVariables[Constants.EngineInstallFolderVariable] = ParamsModel.InstallDirectory;
                }
            }
        }
    }
}
