/*
 * Shows download progress for one file in a window whose view model holds the file name, the
 * expected size, a cancel flag and an old-version flag. The owner subscribes
 * webClient_DownloadProgressChanged to a WebClient. Closing the window or pressing Cancel only
 * sets the flag.
 */
using DC.Updater.ViewModels;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace DC.Updater
{
    /// <summary>
    /// Interaction logic for ProgressBarView.xaml
    /// </summary>
    public partial class ProgressBarView : Window
    {
        private ProgressBarModel progressBarModel;
        public bool oldVersion
        {
            get
            {
                return progressBarModel != null && progressBarModel.oldVersion;
            }
        }
        public ProgressBarView(string fileName, long fileSize, bool oldVersion)
        {
            InitializeComponent();
            DataContext = progressBarModel = new ProgressBarModel(fileName, fileSize, oldVersion);

            Closing += ProgressBarView_Closing;
        }

        private void ProgressBarView_Closing(object sender, CancelEventArgs e)
        {
            progressBarModel.Cancel = true;
        }

        public void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The window holds no reference to the WebClient, only the event's sender, so a
            // requested cancel is applied on the next progress event.
            if (progressBarModel.Cancel && sender is WebClient)
            {
                (sender as WebClient).CancelAsync();
            }
            // When the server sends no length, TotalBytesToReceive is -1, so the percentage comes
            // from the constructor's size: 512 of 2048 bytes gives 25.
            if (e.TotalBytesToReceive == -1)
            {
                progressBar1.Value = (double)e.BytesReceived * 100.0 / progressBarModel.FileSize;
                return;
            };
            progressBar1.Value = e.ProgressPercentage;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            progressBarModel.Cancel = true;
            Close();
        }
    }
}
