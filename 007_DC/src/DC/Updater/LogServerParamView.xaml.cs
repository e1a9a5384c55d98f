/*
 * Window for editing log server settings on a LogServerParamModel that it creates itself. Two
 * browse buttons share one handler, which tells them apart by control name. Text boxes wired to
 * the preview handler accept only typed digits.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DC.Updater.ViewModels;

namespace DC.Updater
{
    /// <summary>
    /// LogServerParamView.xaml 的交互逻辑
    /// </summary>
    public partial class LogServerParamView : Window
    {
        private LogServerParamModel _model;
        public LogServerParamView()
        {
            InitializeComponent();
            DataContext = _model = new LogServerParamModel();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var btn = sender as Button;
                var dialog = new Microsoft.Win32.OpenFileDialog();
                // The button named button1 edits SSLClientPath, and any other button edits
                // SSLKeyPath. The current value becomes the dialog's starting file name.
                dialog.FileName = btn.Name.Equals("button1") ? _model.SSLClientPath : _model.SSLKeyPath; // Default file name

                bool? result = dialog.ShowDialog();

                if (result == true) // Test result.
                {
                    var selectedPath = dialog.FileName;

                    // A cancelled dialog skips this block, so the stored path stays as it was.
                    if (btn.Name.Equals("button1"))
                    {
                        _model.SSLClientPath = selectedPath;
                    }
                    else
                    {
                        _model.SSLKeyPath = selectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Check that text contains only digits
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            // The regex finds any run of non-digits. For example "42" has no match and is allowed,
            // "4a" matches "a" and is refused, and an empty string is allowed.
            return !_regex.IsMatch(text);
        }

        private static readonly Regex _regex = new Regex("[^0-9]+"); //regex that matches disallowed text

        /// <summary>
        /// Restrict text box intput
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the typed characters out of the text box.
            e.Handled = !IsTextAllowed(e.Text);
        }
    }
}
