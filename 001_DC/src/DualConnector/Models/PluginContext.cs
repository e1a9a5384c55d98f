/*
 * Groups an ILogHelper and a ConfigParameters into one object; both properties stay null until
 * assigned.
 */
using DualConnector.Contracts;

namespace DualConnector.Models
{
    public class PluginContext
    {
        /// <summary>
        /// LogHelper
        /// </summary>
        public ILogHelper LogHelper { get; set; }

        /// <summary>
        /// Parameters
        /// </summary>
        public ConfigParameters Parameters { get; set; }
    }
}
