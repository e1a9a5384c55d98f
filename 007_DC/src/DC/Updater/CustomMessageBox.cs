/*
 * Static entry points for a custom modal message box, shaped like the WPF MessageBox.Show
 * overloads, plus ShowOK, ShowOKCancel, ShowYesNo and ShowYesNoCancel variants that relabel the
 * buttons. Each call builds a new CustomMessageBoxWindow and sets any owner and button captions on
 * it. It then shows the window with ShowDialog, which blocks until the window closes, and returns
 * the window's Result. No state is kept between calls.
 */
using System.Windows;

namespace DC.Updater
{

    public static class CustomMessageBox
    {

        public static MessageBoxResult Show(string messageBoxText)
        {
            // ShowDialog returns only after the window has closed, so Result is read once the user
            // has made a choice.
            CustomMessageBoxWindow box = new CustomMessageBoxWindow(messageBoxText);
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption);
            box.ShowDialog();
            return box.Result;
        }

        /// <summary>
        /// Giving an owner ties the box to that window, so it stays above it and is minimised with
        /// it; the overloads without an owner leave Owner unset.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            var box = new CustomMessageBoxWindow(messageBoxText) { Owner = owner };
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption) { Owner = owner };
            box.ShowDialog();
            return box.Result;
        }

        /// <summary>
        /// Only the button set is chosen here; no label text is assigned, so the buttons keep
        /// whatever captions the window gives them.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, button);
            box.ShowDialog();
            return box.Result;
        }

        /// <summary>
        /// The icon is passed straight to the window constructor along with the text, caption and
        /// button set.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, button, icon);
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption
            , string okButtonText)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK);
            // The custom label has to be assigned before ShowDialog, because that call does not
            // return until the box is closed.
            box.OkButtonText = okButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption
            , string okButtonText, MessageBoxImage icon)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK, icon);
            box.OkButtonText = okButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption
            , string okButtonText, string cancelButtonText)
        {
            // Only the OK and Cancel labels are set, which matches the two buttons that OKCancel
            // shows.
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel);
            box.OkButtonText = okButtonText;
            box.CancelButtonText = cancelButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption
            , string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel, icon);
            box.OkButtonText = okButtonText;
            box.CancelButtonText = cancelButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption
            , string yesButtonText, string noButtonText)
        {
            // The Yes and No labels replace the button captions, while the returned Result still
            // reports which button was pressed.
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo);
            box.YesButtonText = yesButtonText;
            box.NoButtonText = noButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption
            , string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo, icon);
            box.YesButtonText = yesButtonText;
            box.NoButtonText = noButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption
            , string yesButtonText, string noButtonText, string cancelButtonText)
        {
            // All three labels are set, one for each button of YesNoCancel.
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel);
            box.YesButtonText = yesButtonText;
            box.NoButtonText = noButtonText;
            box.CancelButtonText = cancelButtonText;
            box.ShowDialog();
            return box.Result;
        }

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption
            , string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var box = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel, icon);
            box.YesButtonText = yesButtonText;
            box.NoButtonText = noButtonText;
            box.CancelButtonText = cancelButtonText;
            box.ShowDialog();
            return box.Result;
        }

    }

}
