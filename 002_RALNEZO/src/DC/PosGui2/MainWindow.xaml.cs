using System;
using System.Windows;
using System.ComponentModel;
using DC.PosGui2.Enums;
using DC.PosGui2.ViewModels;

namespace DC.PosGui2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        MainViewModel model = null;

        public MainWindow()
        {
            InitializeComponent();

            // Starts hidden. The view model shows it through ShowAction.
            Visibility = Visibility.Hidden;

            this.DataContext = model = new MainViewModel();
            this.Closed += new EventHandler(MainWindow_Closed);

            if (model != null)
            {
                // Each action is set only when the view model has none, so actions it already
                // provides are kept.
                if (model.CloseAction == null)
                {
                    model.CloseAction =
                    () =>
                        CloseCallback();
                }
                if (model.ShowAction == null)
                {
                    model.ShowAction =
                        () =>
                        this.Show();
                }
                if (model.HideAction == null)
                {
                    model.HideAction =
                        () =>
                        this.Hide();
                }
                if (model.WindowStateAction == null)
                {
                    model.WindowStateAction =
                        () =>
                        this.SetWindowState(WindowState.Normal);

                }
            }

            // The icon starts Off before init runs.
            model?.ModifyIcon(IconsType.Off);

            // A failed init leaves the icon Off.
            if (!model.init()) 
                model?.ModifyIcon(IconsType.Off);
            }

        /// <summary>
        /// Sets the state of the window
        /// </summary>
        private void SetWindowState(WindowState state)
        {
            this.WindowState = state;
        }

        /// <summary>
        /// Overrides the state changed
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing hides the window instead of leaving it minimized.
            if (this.WindowState == System.Windows.WindowState.Minimized)
                this.Hide();

            base.OnStateChanged(e);
        }

        /// <summary>
        /// Delegate that closes the window
        /// </summary>
        private delegate void closeCallback();

        #region Public Methods

        /// <summary>
        /// Closes the window
        /// </summary>
        public void CloseCallback()
        {
            // Check if the method was called by a different thread, 
            // if so we need to use the dispatcher to marshal the call to the right thread
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new closeCallback(CloseCallback), new object[] { });
                return;
            }
                        
            this.Close();
        }

        private void DataWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing this window saves the dialog position and ends the whole application,
            // including any other open windows.
            model?.Stop();
            Application.Current.Shutdown();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Drops the view model so that bindings stop referring to it after close.
            this.DataContext = null;
        }

        #endregion
    }
}
