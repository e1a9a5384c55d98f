/*
 * Reads and writes string values under a per-product subkey of a fixed vendor key in
 * HKEY_LOCAL_MACHINE. The constructor opens the parent key for writing, or creates it when absent.
 * It then opens or creates the product subkey, and both methods act on that subkey.
 */
using System;
using Microsoft.Win32;

namespace WpfCommonInstaller.Interfaces
{
    public class RegistryEditor
    {
        private readonly RegistryKey _mKey;
        public RegistryEditor(string productName)
        {
            _mKey = Registry.LocalMachine.OpenSubKey(@"Software\LANLARA\SmartConnector", true);
            if (_mKey == null)
            {
                _mKey = Registry.LocalMachine.CreateSubKey(@"Software\LANLARA\SmartConnector");
            }

            _mKey = _mKey.CreateSubKey(productName, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public string GetValue(string name)
        {
            // A missing value reads as an empty string, so callers cannot tell it apart from a
            // stored empty value.
            return _mKey.GetValue(name, "").ToString();
        }

        public void SetValue(string name, string value)
        {
            _mKey.SetValue(name, value, RegistryValueKind.String);
        }

        ~RegistryEditor()
        {
            // The key stays null when the constructor could not open it.
            _mKey?.Close();
        }
    }
}
