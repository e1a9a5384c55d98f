/*
 * Dialog for entering the organisation name. Closing is cancelled while the shared configuration's
 * OrgName is empty or outside 3 to 30 characters. Otherwise the registry is saved through the
 * DataContext, which therefore must be a MainWindowModel.
 */
using System.ComponentModel;
using System.Windows;
using DC.Updater.Models;

namespace DC.Updater
{
    /// <summary>
    /// OrgDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class OrgDialogView : Window
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public OrgDialogView(object obj)
        {
            InitializeComponent();

            Closing += OrgDialogView_Closing;

            this.DataContext = obj;
        }

        private void OrgDialogView_Closing(object sender, CancelEventArgs e)
        {
            // The check reads the static MainWindowModel.Configuration, not the DataContext. For
            // example, a 2-character name cancels the close, so the window stays open and nothing
            // is saved.
            e.Cancel = string.IsNullOrEmpty(MainWindowModel.Configuration.OrgName) || MainWindowModel.Configuration.OrgName.Length < 3 || 
                MainWindowModel.Configuration.OrgName.Length > 30;
            if (!e.Cancel)
            {
                ((MainWindowModel) this.DataContext).SaveRegistry();
            }     
        }
       
        /// <summary>
        /// Закрытие окна
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The OK button only asks to close, and the Closing handler decides whether the window
            // may close.
            Close();
        }
    }
}
