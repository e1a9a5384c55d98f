namespace DC.PosGui2.Enums
{
    // Cancel - cancel command
    // Ok - Ok command
    // Yes - Yes command
    // No - No postCommand
    // Timeout - Timeout exec. command 
    // None - None or no
    // InProcess - In Command exec 
    // NoInit - No Initialized
    // Init - Initialized
    public enum DialogResults
    {
        /// <summary>
        /// Ok, Cancel, Yes and No keep the standard Windows dialog result codes (1, 2, 6, 7).
        /// </summary>
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
        /// <summary>
        /// Values from 300 up are this library's own states, kept clear of the standard codes.
        /// </summary>
        Timeout = 300,
        None = 301,
        InProcess = 302,
        NoInit = 303,
        Init = 304,
        Error = 305,
        Close = 306
    };

    // Enums for icons

    public enum IconsType
    {
        NoSetting,
        Off,
        Listen,
        ShowMessage,
        ShowList,
        ShowEdit,
        /// <summary>
        /// Count stays last so that it equals the number of icon kinds (6).
        /// </summary>
        Count
    }

    // Enum mode for windows
    internal enum WindowsMode
    {
        NONE,
        INFO,
        MESSAGE,
        EDIT,
        LIST
    }

    // Error codes of Core
    public class Errors
    {
        public enum Err
        {
            Ok = 0,
            Init,
            ConfigFile,
            InvalidRunningState,
            PortBussy
        }
    }
}
