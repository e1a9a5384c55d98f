using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using WpfCommonInstaller.ViewModels;

namespace WpfCommonInstaller.Views
{
    public partial class IkrPage : UserControl
    {

        /// <summary>
        /// DataContext must be an IkrPageViewModel by the time Loaded fires, because ViewModel
        /// casts it.
        /// </summary>
        public IkrPage()
        {
            this.InitializeComponent();

            this.Loaded += OnIkrPageLoaded;
        }

        /// <summary>
        /// Every Loaded event creates another host and form and adds them to HostGrid.
        /// </summary>
        private void OnIkrPageLoaded(object sender, RoutedEventArgs e)
        {
            // Create the WindowsFormsHost control to host the IKR sub-system
            var host = new WindowsFormsHost();

            // Create the IkrForm, which is a Windows Form Control
            IkrFormControl ikrWinForm = new IkrFormControl();

            // Attach an EventHandler to the 'InformationsChanged' event
            ikrWinForm.InformationChanged += OnIkrInformationChanged;

            //Makes the view-model aware that the IKR form has initialized.

            this.ViewModel.IkrInitialised = ikrWinForm.Initialized;

            // Assign the newly created Windows Form to the host control
            host.Background = (Brush)Brushes.Transparent;
            // Only the Initialized value as it is at load time is copied to the view model.
            host.Child = ikrWinForm;
            host.Margin = new Thickness(10);

            // Add the host control to our WPF grid
            this.HostGrid.Children.Add(host);

            // Since this event is not raised before the UserControl is displayed and in this case,
            // before the IKR control is shown, call it manually. In this way we can be sure that
            // the view model will contain all the information, even if the IKR user does not go through
            // the Screens

            this.OnIkrInformationChanged(ikrWinForm, EventArgs.Empty);
        }

        // This method is the event handler of the 'InformationsChanged' event of our IKR sub-system.
        private void OnIkrInformationChanged(object sender, EventArgs e)
        {
            // The sender must be an IkrFormControl, otherwise the cast throws.
            var ikrForm = (IkrFormControl)sender;


            // We just override the value of our view-model properties
            this.ViewModel.ConnectorId = ikrForm.ConnectorsId;
            // All six values are overwritten on each event, so the view model reflects the form as
            // of the last change.
            this.ViewModel.ConnectorAdditionId = ikrForm.ConnectorsAdditionId;
            this.ViewModel.CurrentConnectorVersion = ikrForm.CurrentConnectorVersion;
            this.ViewModel.CurrentConnectionsScheme = ikrForm.CurrentConnectionsScheme;
            this.ViewModel.CurrentConnectionsType = ikrForm.CurrentConnectionsType;
            this.ViewModel.AdditionalInfo = ikrForm.CurrentAdditionalInfo;
        }

        /// <summary>
        /// Throws InvalidCastException if DataContext holds another type, and returns null when
        /// DataContext is null.
        /// </summary>
        public IkrPageViewModel ViewModel => (IkrPageViewModel)this.DataContext;
    }
}
