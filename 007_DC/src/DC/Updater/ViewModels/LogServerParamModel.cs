/*
 * Exposes the log-server connection settings as bindable properties over
 * MainWindowModel.Configuration.LogConfig, with no storage of their own: address, remote folder,
 * port, user name, password, and SSL client and key paths. UploadLogsViewModel reads the same
 * LogConfig fields when it connects over SFTP, so values entered here are the ones the upload
 * uses. Only the two SSL path setters raise PropertyChanged, so the other fields, if changed
 * elsewhere, do not refresh a bound view.
 */
using DC.Updater.Models;

namespace DC.Updater.ViewModels
{
    class LogServerParamModel : ViewModelBase
    {
        public LogServerParamModel()
        {
           
        }
        public string Address
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.Address;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.Address = value;
            }
        }
        /// <summary>
        /// Maps to LogConfig.ServerPath, the remote base folder, not LogConfig.Path, which
        /// LogParamViewModel uses as the local log folder.
        /// </summary>
        public string Path
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.ServerPath;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.ServerPath = value;
            }
        }
        /// <summary>
        /// A value of 0 makes the upload use the SftpClient constructor that takes no port.
        /// </summary>
        public int Port
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.Port;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.Port = value;
            }
        }

        public string UserName
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.UserName;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.UserName = value;
            }
        }
        public string Password
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.Password;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.Password = value;
            }
        }
        public string SSLClientPath
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.SSLClientPath;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.SSLClientPath = value;
                OnPropertyChanged("SSLClientPath");
            }
        }
        public string SSLKeyPath
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.SSLKeyPath;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.SSLKeyPath = value;
                OnPropertyChanged("SSLKeyPath");
            }
        }
    }
}
