/*
 * Shows a WPF message window whose message, caption, button labels and icon are set from code.
 * Each constructor loads the XAML, fills Message and usually Caption, then calls DisplayButtons to
 * choose which of the four buttons are visible and focused, and DisplayImage when an icon is
 * wanted. Each button's click handler writes its MessageBoxResult to Result and closes the window,
 * so Result holds the choice once the window has closed. If the window closes any other way,
 * Result keeps its default, MessageBoxResult.None.
 */
using System.Windows;
using System.Windows.Controls;

namespace DC.Updater
{
    /// <summary>
    /// Логика взаимодействия для CustomMessageBoxWindow.xaml
    /// </summary>
    public partial class CustomMessageBoxWindow : Window
    {
        /// <summary>
        /// Reads and writes the window's Title directly, so the title bar text is the only storage.
        /// </summary>
        internal string Caption
        {
            get
            {
                return Title;
            }
            set
            {
                Title = value;
            }
        }
        /// <summary>
        /// Backed only by the TextBlock_Message element, so the text is not kept anywhere else.
        /// </summary>
        internal string Message
        {
            get
            {
                return TextBlock_Message.Text;
            }
            set
            {
                TextBlock_Message.Text = value;
            }
        }
        // Кнопки окна
        internal string OkButtonText
        {
            get
            {
                return Label_Ok.Content.ToString();
            }
            // The value passes through Util.TryAddKeyboardAccellerator before it reaches the
            // label. The getter therefore returns the label content as that helper produced it,
            // which need not equal the string that was set. The other three button text properties
            // work the same way.
            set
            {
                Label_Ok.Content = Util.TryAddKeyboardAccellerator(value);
            }
        }
        internal string CancelButtonText
        {
            get
            {
                return Label_Cancel.Content.ToString();
            }
            set
            {
                Label_Cancel.Content = Util.TryAddKeyboardAccellerator(value);
            }
        }
        internal string YesButtonText
        {
            get
            {
                return Label_Yes.Content.ToString();
            }
            set
            {
                Label_Yes.Content = Util.TryAddKeyboardAccellerator(value);
            }
        }
        internal string NoButtonText
        {
            get
            {
                return Label_No.Content.ToString();
            }
            set
            {
                Label_No.Content = Util.TryAddKeyboardAccellerator(value);
            }
        }
        // Результат
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Конструктор кастомного модального окна
        /// </summary>
        /// <param name="message">Сообщение для пользователя</param>
        internal CustomMessageBoxWindow(string message)
        {
            // InitializeComponent must run first, because Message and the other properties write
            // straight into XAML elements that exist only after it.
            InitializeComponent();
            Message = message;
            // This overload takes no caption or image, so the title stays as the XAML declares it
            // and the icon area is hidden.
            Image_MessageBox.Visibility = Visibility.Collapsed;
            DisplayButtons(MessageBoxButton.OK);
        }
        /// <summary>
        /// Конструктор кастомного модального окна
        /// </summary>
        /// <param name="message">Сообщение для пользователя</param>
        /// <param name="caption">Заголовок окна</param>
        internal CustomMessageBoxWindow(string message, string caption)
        {
            InitializeComponent();
            Message = message;
            Caption = caption;
            Image_MessageBox.Visibility = Visibility.Collapsed;
            DisplayButtons(MessageBoxButton.OK);
        }
        /// <summary>
        /// Конструктор кастомного модального окна
        /// </summary>
        /// <param name="message">Сообщение для пользователя</param>
        /// <param name="caption">Заголовок окна</param> 
        /// <param name="button">Кнопки, отображаемые в панели сообщений</param>
        internal CustomMessageBoxWindow(string message, string caption, MessageBoxButton button)
        {
            InitializeComponent();
            Message = message;
            Caption = caption;
            // The icon stays hidden here. Any button value that DisplayButtons does not name falls
            // back to a single OK button.
            Image_MessageBox.Visibility = Visibility.Collapsed;
            DisplayButtons(button);
        }
        /// <summary>
        /// Конструктор кастомного модального окна
        /// </summary>
        /// <param name="message">Сообщение для пользователя</param>
        /// <param name="caption">Заголовок окна</param> 
        /// <param name="image">Изображение, отображаемое в области сообщения</param>
        internal CustomMessageBoxWindow(string message, string caption, MessageBoxImage image)
        {
            InitializeComponent();
            Message = message;
            Caption = caption;
            // DisplayImage sets the icon to Visible itself, so no collapse is needed before it.
            DisplayImage(image);
            DisplayButtons(MessageBoxButton.OK);
        }
        /// <summary>
        /// Конструктор кастомного модального окна 
        /// </summary>
        /// <param name="message">Сообщение для пользователя</param>
        /// <param name="caption">Заголовок окна</param>
        /// <param name="button">Кнопки, отображаемые в панели сообщений</param>
        /// <param name="image">Изображение, отображаемое в области сообщения</param>
        internal CustomMessageBoxWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            InitializeComponent();
            Message = message;
            Caption = caption;
            // The icon is collapsed here and then made visible again by DisplayImage below, so in
            // this overload the icon always ends up shown.
            Image_MessageBox.Visibility = Visibility.Collapsed;
            DisplayButtons(button);
            DisplayImage(image);
        }
        /// <summary>
        /// Метод отображения кнопок
        /// </summary>
        private void DisplayButtons(MessageBoxButton button)
        {
            // Each case sets the visibility of all four buttons, so a later call fully replaces
            // the earlier layout. Focus goes to OK or Yes, so keyboard input starts on the
            // positive choice.
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Focus();
                    Button_Cancel.Visibility = Visibility.Visible;
                    Button_Yes.Visibility = Visibility.Collapsed;
                    Button_No.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_OK.Visibility = Visibility.Collapsed;
                    Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNoCancel:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_Cancel.Visibility = Visibility.Visible;
                    Button_OK.Visibility = Visibility.Collapsed;
                    break;
                // Covers MessageBoxButton.OK and any other value, such as an integer cast outside
                // the named members, and leaves a lone OK button.
                default:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Focus();
                    Button_Yes.Visibility = Visibility.Collapsed;
                    Button_No.Visibility = Visibility.Collapsed;
                    Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        /// <summary>
        /// Метод отображения иконки в области сообщения
        /// </summary>
        private void DisplayImage(MessageBoxImage image)
        {
            System.Drawing.Icon _Icon;
            // Several MessageBoxImage members share values: Error and Stop equal Hand, Warning
            // equals Exclamation, and Information equals Asterisk. Those members therefore land in
            // the matching case.
            switch (image)
            {
                case MessageBoxImage.Exclamation:
                    _Icon = System.Drawing.SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Hand:
                    _Icon = System.Drawing.SystemIcons.Hand;
                    break;
                case MessageBoxImage.Asterisk:
                    _Icon = System.Drawing.SystemIcons.Information;
                    break;
                case MessageBoxImage.Question:
                    _Icon = System.Drawing.SystemIcons.Question;
                    break;
                // MessageBoxImage.None also reaches this branch, so it still shows the Information
                // icon rather than hiding the image.
                default:
                    _Icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            // The System.Drawing icon goes through Util.ToImageSource to get the Source that the
            // WPF Image element needs.
            Image_MessageBox.Source = Util.ToImageSource(_Icon);
            Image_MessageBox.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Обработчик события нажатия на кнопку OK
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before Close so that code reading it after the window closes sees the
            // choice. The other three handlers keep the same order.
            Result = MessageBoxResult.OK;
            Close();
        }
        /// <summary>
        /// Обработчик события нажатия на кнопку Отмена
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }
        /// <summary>
        /// Обработчик события нажатия на кнопку Да
        /// </summary>
        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }
        /// <summary>
        /// Обработчик события нажатия на кнопку Нет
        /// </summary>
        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }
    }
}
