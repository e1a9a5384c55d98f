/*
 * Exposes the shared configuration's update server URL, user name and password as separately
 * editable properties. Address and Path are parsed from InfoUrl on every read and written back by
 * joining both, so nothing is held locally.
 */
using System;
using DC.Updater.Models;

namespace DC.Updater.ViewModels
{
    class UpdateServerParamModel : ViewModelBase
    {
        /// <summary>
        /// Pass-through onto the shared configuration. Address and Path are the server and the
        /// folder parts of InfoUrl, so editing either one rebuilds it.
        /// </summary>
        public UpdateServerParamModel()
        {
        }

        public string Address
        {
            get { return Split(out _); }
            set { MainWindowModel.Configuration.InfoUrl = Join(value, Path); }
        }

        public string Path
        {
            get
            {
                Split(out var path);
                return path;
            }
            set { MainWindowModel.Configuration.InfoUrl = Join(Address, value); }
        }

        public string Login
        {
            get { return MainWindowModel.Configuration.UserName; }
            set { MainWindowModel.Configuration.UserName = value; }
        }

        public string Password
        {
            get { return MainWindowModel.Configuration.Password; }
            set { MainWindowModel.Configuration.Password = value; }
        }

        /// <summary>
        /// "http://host:8000/updates/" gives "http://host:8000" and the path "updates/".
        /// </summary>
        private static string Split(out string path)
        {
            var url = MainWindowModel.Configuration.InfoUrl ?? string.Empty;
            var scheme = url.IndexOf("://", StringComparison.Ordinal);
            // Searching after "://" keeps the scheme's slashes from counting as the split point;
            // with no scheme, the first slash splits.
            var slash = url.IndexOf('/', scheme < 0 ? 0 : scheme + 3);
            // With no slash after the host, the whole URL is the address and the path is empty.
            path = slash < 0 ? string.Empty : url.Substring(slash + 1);
            return slash < 0 ? url : url.Substring(0, slash);
        }

        private static string Join(string address, string path)
        {
            return (address ?? string.Empty).TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
        }
    }
}
