using DC.Updater.Models;

namespace DC.Updater.ViewModels
{
    class UpdateServerParamModel : ViewModelBase
    {
        /// <summary>
        /// Values are copied once. The setters do not write back to Configuration, and Address and
        /// Path both start from InfoUrl.
        /// </summary>
        public UpdateServerParamModel()
        {
            Address = MainWindowModel.Configuration.InfoUrl;
            Path = MainWindowModel.Configuration.InfoUrl;
            Login = MainWindowModel.Configuration.UserName;
            Password = MainWindowModel.Configuration.Password;
        }

        public string Address { get; set; }
        public string Path { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

    }
}
