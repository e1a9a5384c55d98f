/*
 * Contract for a log helper that is set up from a path string and can clear its logs.
 */
using System.ServiceProcess;
using System.Windows;
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Models;

namespace DualConnector.Helpers
{
    public interface ILogHelper
    {
        void Initialise(string path);
        void ClearLogs();
    }
}
