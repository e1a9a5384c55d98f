using System;
using System.ComponentModel;
using System.Windows;

namespace DC.Updater.ViewModels
{
    /// <summary>
    /// Change notification for the view models the views bind to.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        // The view models reach App (a WPF Application) only through these, so they also run where
        // WPF cannot load, as in the tests under Mono, which put their own here.
        internal static Func<bool> SilentMode = () => App.silentMode;
        internal static Action<string, string> ShowMessage = (text, caption) => App.MessageBoxShow(text, caption);
        internal static Func<string, bool> AskYesNo = text => App.MessageBoxShow(text, "Да", "Нет") == MessageBoxResult.Yes;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// As App.MessageBoxShow: shown, or only logged in silent mode.
        /// </summary>
        protected static void MessageBoxShow(string messageBoxText, string caption = App.CAPTION)
        {
            ShowMessage(messageBoxText, caption);
        }
    }
}
