/*
 * Builds the main window, passes its resources to ResourceProvider, and chooses the generator tab
 * from the service manager's check.
 */
namespace DC.Control
{
	using System.Windows;

	using DC.Shared.Infrastructure;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Class constructor
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			ResourceProvider.Initialize(this.Resources);
			#region Сервис манагер

			var flService = ServiceManager.GetServiceManager().Check();

			// When the check returns true, the service generator tab is shown and selected and the
			// XML generator tab is hidden; otherwise the reverse.
			this.TabServiceGenerator.Visibility = flService ? Visibility.Visible : Visibility.Collapsed;
			this.TabXMLGenerator.Visibility = flService ? Visibility.Collapsed : Visibility.Visible;
			this.TabTestConnectionView.Visibility = Visibility.Visible;
			this.TabServiceGenerator.IsSelected = flService;
			#endregion
		}
	}
}
