/*
 * Error codes returned by the point-of-sale GUI; zero means success.
 */
namespace RALNEZO.PosGui
{
    public class Errors
    {
        public enum Err
        {
            Ok = 0,
            InvalidRunningState,
            ConfigFile,
            OpenPort,
        }
    }
}
