/*
 * Shows the cashier dialog as a WPF window driven by a DialogViewModel. Model changes show, hide,
 * place and size the window, while key presses, button clicks and moves are passed back to the
 * model. Only the model's CloseRequested event closes the window for good; any other close is
 * cancelled.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DC.PosGui2.ViewModels;

namespace DC.PosGui2
{
    /// <summary>
    /// The cashier dialog; it shows and hides as its model's Visible says.
    /// </summary>
    public partial class DialogWindow : Window
    {
        private readonly DialogViewModel _model;
        /// <summary>
        /// Set only by CloseRequested, so OnClosing can tell a close by the model from one by the
        /// user.
        /// </summary>
        private bool _closing;

        public DialogWindow(DialogViewModel model)
        {
            InitializeComponent();
            DataContext = _model = model;
            model.PropertyChanged += OnModelChanged;
            model.CloseRequested += () =>
            {
                _closing = true;
                Close();
            };
            // Each move is stored in the model, so the next time the dialog is shown it opens
            // where it was left.
            LocationChanged += (s, e) =>
            {
                model.LeftPos = (int)Left;
                model.TopPos = (int)Top;
            };
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                    model.Escape();
            };
        }

        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
            {
                if (!_model.Visible)
                {
                    Hide();
                    return;
                }
                // The model's -1 defaults mean no saved position, and the window keeps its own
                // startup location. Manual startup location lets Left and Top take effect.
                if (_model.LeftPos >= 0 && _model.TopPos >= 0)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = _model.LeftPos;
                    Top = _model.TopPos;
                }
                Show();
                Activate();
            }
            else if (e.PropertyName == "Settings")
            {
                var settings = _model.Settings;
                // Each size is applied only when above zero, so a setting of 0 keeps the window's
                // current value.
                if (settings.FontSize > 0)
                    FontSize = settings.FontSize;
                if (settings.Width > 0)
                    Width = settings.Width;
                if (settings.Height > 0)
                    Height = settings.Height;
                if (settings.MaxWidth > 0)
                    MaxWidth = settings.MaxWidth;
                if (settings.MaxHeight > 0)
                    MaxHeight = settings.MaxHeight;
                // Without AutoSize the window stops sizing to its content, so the Width and Height
                // set above hold.
                if (!settings.AutoSize)
                    SizeToContent = SizeToContent.Manual;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be one of the model's ButtonModel items, or
            // the cast throws.
            _model.Press((ButtonModel)((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// A user close is turned into a hide, so the dialog can be shown again; a closeable one
        /// answers as Escape.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_closing)
            {
                e.Cancel = true;
                // For a dialog that is not Closeable, the cancelled close does nothing and the
                // window stays up.
                if (_model.Settings.Closeable)
                    _model.Escape();
            }
            base.OnClosing(e);
        }
    }
}
