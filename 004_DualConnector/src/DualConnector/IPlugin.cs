/*
 * Plugin contract hidden from COM: reports name, description, version and error text, initialises
 * from a PluginContext, offers a config form, and executes with or without a packet.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DualConnector.Models;

namespace DualConnector
{
    [ComVisible(false)]
    public interface IPlugin
    {
        string PluginName { get; }
        string PluginDescription { get; }
        string Version { get; }
        string ErrorMsg { get; }

        bool Initialization(PluginContext context);

        Form GetConfigForm();

        void Execute();
        void Execute(ISAPacket packet);
    }
}
