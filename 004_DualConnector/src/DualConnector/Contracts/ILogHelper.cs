/*
 * Contract for a log helper that takes a path at Initialise and can clear or flush its logs.
 */
namespace DualConnector.Contracts
{
    public interface ILogHelper
    {
        void Initialise(string path);
        void ClearLogs();
        void Flush();
    }
}
