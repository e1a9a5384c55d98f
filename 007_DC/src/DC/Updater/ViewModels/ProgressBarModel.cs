/*
 * Holds fixed data for one download window, set once in the constructor: the file name, the
 * expected byte size and an old-version flag. It also holds a Cancel flag that ProgressBarView
 * sets and then checks to stop the download.
 */
namespace DC.Updater.ViewModels
{
    class ProgressBarModel : ViewModelBase
    {
        private long _fileSize;
        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
        }
        public long FileSize
        {
            get
            {
                return _fileSize;
            }
        }
        public bool Cancel { get; set; }
        public bool oldVersion { get; }
        public ProgressBarModel(string fileName, long fileSize, bool oldVersion)
        {
            _fileName = fileName;
            _fileSize = fileSize;
            this.oldVersion = oldVersion;
        }
        public string SimpleStringProperty { get; set; }

    }
}
