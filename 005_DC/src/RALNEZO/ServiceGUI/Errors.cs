/*
 * Result codes returned by Core's Init, Run and Stop; Ok is 0.
 */
namespace RALNEZO.ServiceGUI
{
    public class Errors
    {
        public enum Err
        {
            Ok = 0,
            InvalidRunningState=1,
            ConfigFile = 2,
            OpenPort = 3,
        };
    }
}
