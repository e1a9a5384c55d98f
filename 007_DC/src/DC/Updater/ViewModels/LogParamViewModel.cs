/*
 * Binds the logging settings screen straight to the shared
 * MainWindowModel.Configuration.LogConfig, with no local copy, so edits land on that object at
 * once. Each setter raises a change notification. LevelList supplies the level names for the level
 * selector.
 */
using DC.Shared.Enums;
using System.Collections.Generic;
using DC.Updater.Models;

namespace DC.Updater.ViewModels
{
    class LogParamViewModel : ViewModelBase
    {
        public LogParamViewModel()
        {
            // Level is read and written as an int cast directly to and from LogType, so if this
            // list is bound by index, its order must match the enum's numeric values: index 2
            // selects DEBUG only if DEBUG is 2.
            _levelList = new List<string>
            {
                LogType.SYSTEM.ToString(),
                LogType.ADVANCED.ToString(),
                LogType.DEBUG.ToString(),
                LogType.VERBOSE.ToString(),
            } ;
        }

        private List<string> _levelList;
        public List<string> LevelList
        {
            get
            {
                return _levelList;
            }
            set
            {
                _levelList = value;
                
            }
        }
        public int Level {
            get
            {
                return (int)MainWindowModel.Configuration.LogConfig.LogType;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.LogType = (LogType)value;
                OnPropertyChanged("Level");
            }
        }
        public string Path
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.Path;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.Path = value;
                OnPropertyChanged("Path");
            }
        }

        public int ClearTime {
            get
            {
                return MainWindowModel.Configuration.LogConfig.ClearTime;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.ClearTime = value;
                OnPropertyChanged("ClearTime");
            }
        }
    }
}
