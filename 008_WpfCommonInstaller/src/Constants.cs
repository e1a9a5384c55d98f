/*
 * Shared string constants: connector identifiers, the default install subfolder built from a fixed
 * prefix plus DualConnectorIdentifier, and the engine variable name for the install folder.
 */
namespace WpfCommonInstaller
{
    public class Constants
    {
        public const string DualConnectorIdentifier = "DualConnector";
        public const string SmartConnectorIdentifier = "SmartConnector";
        public const string SmartConnector1316Identifier = "SmartConnector1316";
        public const string DefaultInstallDirectory = @"LANLARA\" + DualConnectorIdentifier;
        public const string EngineInstallFolderVariable = "InstallDir";
        public const string SmartConnectorPlus = "SmartConnectorPlus";
    }
}
