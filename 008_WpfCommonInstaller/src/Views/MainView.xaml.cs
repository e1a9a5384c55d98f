using System;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.Infrastructure;
using WpfCommonInstaller.Interfaces;
using WpfCommonInstaller.ViewModels;

namespace WpfCommonInstaller.Views
{
    /// <summary>
    /// The wizard's window: it runs detection and shows the page each step navigates to.
    /// </summary>
    public partial class MainView : Window, IShell
    {
        public MainView(ConnectorsBootstrapApplication bootstrapper)
        {
            InitializeComponent();
            Bootstrapper = bootstrapper;
            bootstrapper.WindowHandle = new WindowInteropHelper(this).EnsureHandle();
            bootstrapper.DetectComplete += OnDetectComplete;
            Loaded += (s, e) => bootstrapper.Engine.Detect(bootstrapper.WindowHandle);
        }

        public ConnectorsBootstrapApplication Bootstrapper { get; }

        /// <summary>
        /// The first page: maintenance when the bundle is installed, else the start of a new install;
        /// a failed detection goes to the end page.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            Bootstrapper.DetectComplete -= OnDetectComplete;
            if (!Hresult.Succeeded(e.Status))
            {
                Bootstrapper.ActionResult = ActionResult.Failure;
                Navigate(Pages.EndPage);
                return;
            }
            Navigate(Bootstrapper.DetectState == DetectionState.Present ? Pages.MaintenanceStartPage : Pages.StartInstallPage);
        }

        /// <summary>
        /// Engine callbacks arrive on the engine's thread, so the page is made on the UI thread.
        /// </summary>
        public void Navigate(Pages page)
        {
            Dispatcher.Invoke(new Action(() => PageHost.Content = PageViewModel.Create(page, this)));
        }

        public void Exit()
        {
            Dispatcher.Invoke(new Action(Close));
        }
    }
}
