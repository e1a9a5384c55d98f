/*
 * Edits a connector configuration through a form and writes it to an XML file through
 * ConfigManager. When the control loads and the service manager check returns false, it loads
 * plugins from the install folder and reads the configuration file. If that read fails, it resets
 * to defaults, detects a serial port, saves at once and reports the result.
 * UpdateFromConfiguration copies the shared Configuration object into the controls, and
 * UpdateConfiguration copies the controls back. Generate validates the IP address, the port and
 * the log clear time before it updates and saves. Preview-input handlers filter the IP and port
 * boxes as the user types, and the connection type switches between the serial fields and the
 * Ethernet fields.
 */
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FormsDialogResult = System.Windows.Forms.DialogResult;
using DC.Shared.Models;
using DualConnector;
using DualConnector.Models;
using System.Reflection;

namespace DC.Control
{
    /// <summary>
    /// Interaction logic for GeneratorView.xaml
    /// </summary>
    public partial class GeneratorView : UserControl
    {
        #region fields

        // Constants
        private const string _configFileName = "DualConnector.xml";
        /// <summary>
        /// Stored as the device's GUI endpoint when the POS GUI switch is ON; on load, only whether
        /// a GUI address is present is read back, and that sets the switch.
        /// </summary>
        private const string _defaultGuiIp = "127.0.0.1:6000";
        
        /// <summary>
        /// Holds the one Configuration object that both UpdateFromConfiguration and
        /// UpdateConfiguration work on; Load, Save and ResetToDefault act on it, so the controls
        /// are refreshed after each load or reset.
        /// </summary>
        private readonly ConfigManager _configManager = new ConfigManager();

        /// <summary>
        /// Plugins keyed by their PluginDescription; null until LoadPlugins runs from OnLoaded, and
        /// replaced with a new dictionary on each call.
        /// </summary>
        private Dictionary<string, IPlugin> pluginList;

        #endregion fields


        #region constructors

        public GeneratorView()
        {
            this.InitializeComponent();
            // Fills the combo boxes here so they already hold their items when
            // UpdateFromConfiguration later selects configuration values in them.
            this.InitializeControls();
        }

        #endregion  constructors

        #region private methods

        /// <summary>
        /// COM1 to COM10 are always offered, followed by any system port names not already listed;
        /// a detected COM12 is appended after COM10, while a detected COM3 adds nothing.
        /// </summary>
        private void InitializePortNumberList()
        {

            //get the coms
            string[] portNames = System.IO.Ports.SerialPort.GetPortNames();

            // Uses the enum name as the prefix, so entries read "COM1", "COM2" and so on.
            var comPrefix = ConnectionType.COM.ToString();
            var comList = new List<string>();

            foreach (var i in Enumerable.Range(1, 10)) comList.Add($"{comPrefix}{i}");

            //add what is got to the base
            foreach (var pn in portNames)
            {
                // List.Contains compares ordinally, so only an exact name match is treated as a
                // duplicate.
                if (!comList.Contains(pn))
                {
                    comList.Add(pn);
                }
            }

            //add to ui
            foreach (var comPort in comList)
            {
                this.PortNumberComboBox.Items.Add(comPort);
            }
        }

        /// <summary>
        /// Initialize controls
        /// </summary>
        private void InitializeControls()
        {
            // The port list comes first, then the enum-backed combos; the IP boxes start disabled
            // until the connection type handler enables them for Ethernet.
            this.InitializePortNumberList();

            ComboboxHelper.InitializeComboboxFromEnum<LogType>(this.LogTypeComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(this.FreeResourcesComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(this.ConfirmOperationComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(this.ThreeAckComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<ConnectionType>(this.ConnectionTypeComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<PortBaudrate>(this.BaudrateComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(this.PosGuiComboBox);

            this.IpAddressMaskedTextBox.IsEnabled = false;
            this.IpPortMaskedTextBox.IsEnabled = false;
        }

        // usb device auto search and find corresponding comm port name      
        private string AutoSearchComPort()
        {
            // auto search
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                // Walks each Plug and Play device whose caption contains "(COM" and returns a port
                // for the first device whose manufacturer contains either of two vendor
                // substrings, compared case-insensitively.
                foreach (var item in searcher.Get())
                {
                    // query com port and manufacturer name
                    string desirableCom = (string)item.GetPropertyValue("Caption");
                    string manufacturerName = (string)item.GetPropertyValue("Manufacturer");
                    if (manufacturerName != null &&
                        (manufacturerName.IndexOf("pax", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        manufacturerName.IndexOf("verifone", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        // Takes the greatest system port name found inside the caption, because
                        // shorter names also match as substrings: for "USB Serial Device (COM12)"
                        // both COM1 and COM12 match, and Max returns COM12.
                        string max = System.IO.Ports.SerialPort.GetPortNames().Where(n => desirableCom.Contains(n)).Max();
                        if (!String.IsNullOrEmpty(max))
                        {
                            return max;
                        }
                    }
                }
            }
            // An empty string is not one of the port items, so UpdateFromConfiguration gets index
            // -1 and falls back to the stored port.
            return "";
        }

        /// <summary>
        ///  get log path with filter
        /// </summary>
        /// <returns>return null if it is default path</returns>
        private string GetLogPath()
        {
            // Yields null when the text equals the install folder or names a folder that does not
            // exist, so the configuration stores no path; Directory.Exists returns false for null,
            // so the first case passes through unchanged.
            var ret = this.CompareDirectories(this.LogPathTextBox.Text) ? null : this.LogPathTextBox.Text;

            if (!Directory.Exists(ret))
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        ///  get current log path: log clear time has to be in range of 1 - 365
        /// </summary>
        /// <returns>return null when not valid</returns>
        public string GetCurrentLogClearTime(string logClearTime)
        {
            // Accepts whole numbers from 1 to 365 and returns them re-formatted, so "007" becomes
            // "7", while "0", "400", "abc" or an empty box give null; OnGenerateButtonClick treats
            // null as a format error.
            var verified = int.TryParse(logClearTime, out int n);

            return verified && n > 0 && n <= 365 ? n.ToString() : null;
        }

        /// <summary>
        /// Update configuration
        /// </summary>
        private void UpdateConfiguration()
        {
            // Only copies control values into the shared configuration and does not save;
            // OnGenerateButtonClick calls it only after its IP, port and log clear time checks
            // pass.
            var configuration = _configManager.Configuration;

            // Log config
            var logConfig = configuration.LogConfig;
            logConfig.LogType = ((ComboboxItem<LogType>)this.LogTypeComboBox.SelectedItem).EnumItem;
            // Null means the default install folder; UpdateFromConfiguration shows that folder
            // again for an empty path.
            logConfig.Path = this.GetLogPath();
            logConfig.ClearTime = this.GetCurrentLogClearTime(LogClearTimeTextBox.Text);

            //Free resources for start auto
            configuration.FreeResourceAuto = ((ComboboxItem<SwitchState>)this.FreeResourcesComboBox.SelectedItem).EnumItem;
            //Confirm operation
            configuration.ConfirmOperation = ((ComboboxItem<SwitchState>)this.ConfirmOperationComboBox.SelectedItem).EnumItem;
            //3-ack
            configuration.TripleAck = ((ComboboxItem<SwitchState>)this.ThreeAckComboBox.SelectedItem).EnumItem;

            //presume there is only one POS
            var dev = configuration.Devices[0];

            //gui configuration => just generate ON=>127.0.0.1....
            dev.GuiConfig = (this.PosGuiComboBox.SelectedItem.Equals(SwitchState.ON)) ? new GuiConfigModel() { IpAddres = _defaultGuiIp } : null;

            //connection configuration
            dev.Connection.Type = ((ComboboxItem<ConnectionType>)this.ConnectionTypeComboBox.SelectedItem).EnumItem;
            // Uses Text rather than SelectedItem, so a port typed by hand or loaded from the file
            // is kept as is; for Ethernet it is the empty text set by the connection type handler.
            dev.Connection.Port = this.PortNumberComboBox.Text;
            dev.Connection.Baudrate = ((ComboboxItem<PortBaudrate>)this.BaudrateComboBox.SelectedItem).EnumItem;

            //There are spaces in the ipaddress field => remove char(' ') and change char(',') to char('.')
            var ipAddress = this.IpAddressMaskedTextBox.Text.Replace(" ", string.Empty).Replace(",", ".");

            //rmove preceding 0 's in ipaddr groups
            var trimmedIpAddress = this.RemoveLeadingNullsFromOctets(ipAddress);

            //gor the same type of treatment like the ip addr => removes leading space. removes leading 0
            var ipPort = this.IpPortMaskedTextBox.Text.TrimStart(' ').TrimStart('0');

            //set sacureIp string, regardless of type
            dev.Connection.IpAddres = $"{trimmedIpAddress}:{ipPort}";

            //ssl configuration
            var output = configuration.Output;
            // A null checkbox state counts as checked; checked selects SSL3 and unchecked selects
            // TLS, and Ssl itself is set ON in both cases.
            if (SslCheckBox.IsChecked ?? true)
            {
                output.SslType = SslType.SSL3;
            }
            else
            {
                output.SslType = SslType.TLS;
            }
            output.Ssl = SwitchState.ON;
        }

        /// <summary>
        /// Update controls from configuration
        /// </summary>
        private void UpdateFromConfiguration(bool autoSearch)
        {
            // autoSearch is true after a reset to defaults and false after loading a file, so only
            // the defaults get an auto-detected serial port.
            var configuration = _configManager.Configuration;

            var logConfig = configuration.LogConfig;
            ComboboxHelper.SelectItem<LogType>(this.LogTypeComboBox, logConfig.LogType);

            // An empty stored path shows the install folder, which GetLogPath turns back into null
            // on the next save.
            this.LogPathTextBox.Text = string.IsNullOrEmpty(logConfig.Path) ? PathsHelper.GetInstallFolderDC() : logConfig.Path;
            this.LogClearTimeTextBox.Text = logConfig.ClearTime;
            ComboboxHelper.SelectItem<SwitchState>(this.FreeResourcesComboBox, configuration.FreeResourceAuto);
            ComboboxHelper.SelectItem<SwitchState>(this.ConfirmOperationComboBox, configuration.ConfirmOperation);
            ComboboxHelper.SelectItem<SwitchState>(this.ThreeAckComboBox, configuration.TripleAck);

            //connection configuration
            var device = configuration.Devices[0];

            //gui configuration
            ComboboxHelper.SelectItem<SwitchState>(this.PosGuiComboBox, (string.IsNullOrEmpty(device.GuiConfig?.IpAddres))
                ? SwitchState.OFF
                : SwitchState.ON
            );

            // Selected before the port and IP fields are filled, so any clearing that
            // OnConnectionTypeComboBoxSelectedIndexChanged does on a selection change happens
            // before those fields get their values.
            ComboboxHelper.SelectItem<ConnectionType>(this.ConnectionTypeComboBox, device.Connection.Type);

            //if it is autosearch, 
            if (autoSearch) this.PortNumberComboBox.SelectedIndex = this.PortNumberComboBox.Items.IndexOf(this.AutoSearchComPort());

            //if index search fails or auto search is off
            if (this.PortNumberComboBox.SelectedIndex < 0 || !autoSearch)
            {
                // Setting Text directly shows the stored port even when it is not one of the list
                // items.
                this.PortNumberComboBox.Text = device.Connection.Port;
            }
            else //if it gets indexed and autoenabled
            {
                // Writes the detected port straight into the configuration, so OnLoaded can save
                // the defaults without calling UpdateConfiguration.
                device.Connection.Port = this.PortNumberComboBox.Text;
            }

            ComboboxHelper.SelectItem<PortBaudrate>(this.BaudrateComboBox, device.Connection.Baudrate);

            //next would be ip address and ip port

            //fills Ip address and ip port
            if (!string.IsNullOrEmpty(device.Connection.IpAddres))
            {
                //split ipaddress and port to {xxx.xxx.xxx.xx} and {xxxx}
                var ipAndPort = device.Connection.IpAddres.Split(':');
                if (ipAndPort.Length > 0)
                {
                    IpAddressMaskedTextBox.Text = this.AddLeadingNullsFromOctets(ipAndPort[0]);
                }
                if (ipAndPort.Length > 1)
                {
                    IpPortMaskedTextBox.Text = ipAndPort[1];
                }
            }

            //ssl configuration
            var output = configuration.Output;
            // Checked only when SSL is ON with type SSL3; TLS or SSL OFF both show as unchecked.
            SslCheckBox.IsChecked = (output.Ssl == SwitchState.ON) && (output.SslType == SslType.SSL3);
            Info3Label.Visibility = (SslCheckBox.IsChecked ?? true) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Returns the folder that holds the running assembly.
        /// </summary>
        private string GetCurrentDirectory()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Plain case-sensitive string equality with no path normalization, so "C:\DC" and "C:\DC\"
        /// count as different; dir2 defaults to the install folder.
        /// </summary>
        private bool CompareDirectories(string dir1, string dir2 = null)
        {
            if (dir2 == null) dir2 = PathsHelper.GetInstallFolderDC();
            return dir1 == dir2;
        }

        #region Add/Remove Leading Nulls from octets

        /// <summary>
        /// only for ip addresses
        /// </summary>
        private string AddLeadingNullsFromOctets(string src)
        {
            var tmphos = string.Empty;
            var tmpocts = src.Split('.');
            for (var i = 0; i < tmpocts.Length; i++)
            {
                if (i != 0) tmphos += ".";

                var t = string.Empty;
                {
                    int.TryParse(tmpocts[i], out var m);
                    t = string.Format("{0:000}", m);
                }

                if (t.Equals(string.Empty)) t = "000";
                tmphos += t;
            }

            return tmphos;
        }

        /// <summary>
        /// removes leading zeros from the octets of an ip address
        /// </summary>
        private string RemoveLeadingNullsFromOctets(string src)
        {
            var tmphos = string.Empty;
            var tmpocts = src.Split('.');
            for (var i = 0; i < tmpocts.Length; i++)
            {
                if (i != 0) tmphos += ".";

                var t = tmpocts[i].TrimStart('0');

                if (t.Equals(string.Empty)) t = "0";
                tmphos += t;
            }

            return tmphos;
        }

        #endregion Add/Remove Leading Nulls from octets


        /// <summary>
        /// Returns true if Ip Address is valid
        /// </summary>
        private bool CheckIpAddress()
        {
            var ret = false;

            var octets = this.IpAddressMaskedTextBox.Text.Replace("_", string.Empty).Replace(",", ".").Split('.');

            if (octets.Length != 4)//if not quad, false
            {
                return ret;
            }

            int i = 0;
            for (; i < octets.Length; i++)
            {
                try
                {
                    Convert.ToByte(octets[i]);
                }
                catch
                {
                    break;//on parsing error, break
                }
            }

            // i reaches the part count only when no part broke out of the loop.
            if (i == octets.Length)//if all characters are proper, true
            { 
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns true if Ip Port is valid
        /// </summary>
        private bool CheckIpPort()
        {
            // Valid ports are 1 to 65535; empty or non-numeric text makes int.Parse throw and
            // gives false. The input handler lets 0 be typed, but this check still rejects it.
            try
            {
                var t = int.Parse(IpPortMaskedTextBox.Text);
                if (t > 0 && t < 65536)
                {
                    return true;
                }
            }
            catch
            {
                //ignored
            }

            return false;
        }

        /// <summary>
        /// loads DualConnector.xml to UpdateFromConfiguration, where it initializes all UI components, and returns true
        /// </summary>
        /// <returns>true if value is read, false if there is to file to read</returns>
        private bool LoadFromFile()
        {
            // When ConfigManager.Load fails, the controls are left untouched and OnLoaded falls
            // back to defaults; a loaded file never triggers serial port auto-search.
            if (_configManager.Load(_configFileName))
            {
                this.UpdateFromConfiguration(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for files ending in "PlugIn.dll" and, in each, a type named after the file plus
        /// ".DCPlugIn", matched case-insensitively; a file that fails to load or lacks that type is
        /// skipped.
        /// </summary>
        private void LoadPlugins(string path)
        {
            string[] files = Directory.GetFiles(path, "*PlugIn.dll");
            this.pluginList = new Dictionary<string, IPlugin>();
            foreach (string file in files)
            {
                Type t = null;
                try
                {
                    Assembly plugInLib = Assembly.LoadFrom(file);
                    if (plugInLib != null)
                    {
                        t = plugInLib.GetType(Path.GetFileNameWithoutExtension(file) + ".DCPlugIn", false, true);
                    }
                }
                catch (Exception)
                {
                    continue;
                }

                //calls plugin init method
                try
                {
                    if (t != null)
                    {
                        IPlugin pluginInstance = (IPlugin)Activator.CreateInstance(t);
                        if (pluginInstance != null)
                        {
                            try
                            {
                                // An exception thrown by the plugin's own initialization is
                                // ignored, and the plugin is still listed.
                                pluginInstance.Initialization(new PluginContext());///call the plugin initialization method
                            }
                            catch { }

                            // The description is the dictionary key that OnPluginButtonClick looks
                            // up; a second plugin with the same description makes Add throw, and
                            // the outer catch drops it.
                            this.pluginList.Add(pluginInstance.PluginDescription, pluginInstance);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // The plugin combo and button are shown only when at least one item was added to
                // the combo.
                if (ComboboxHelper.InitializeComboboxFromPlugin(this.PluginComboBox, this.pluginList) > 0)
                {
                    this.PluginComboBox.Visibility = Visibility.Visible;
                    this.PluginButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.PluginComboBox.Visibility = Visibility.Hidden;
                    this.PluginButton.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception)
            {
            }

        }

    #endregion private methods

    #region event handling

    /// <summary>
    /// Everything here runs only when the service manager check returns false. Plugins are loaded
    /// first, then the file is read; if the read fails, the defaults with a detected port are saved
    /// at once and the outcome is reported.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!ServiceManager.GetServiceManager().Check())
            {
                this.LoadPlugins(DC.Shared.Helpers.PathsHelper.GetInstallFolderDC());

                if (!LoadFromFile())
                {
                    _configManager.ResetToDefault();
                    // Here UpdateFromConfiguration also writes any detected port into the
                    // configuration that is saved next.
                    this.UpdateFromConfiguration(true);

                    if (_configManager.Save(_configFileName))
                    {
                        MessageBox.Show((string)this.Resources["AutoGenerationSuccessMessage"], (string)this.Resources["SuccessHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show((string)this.Resources["AutoGenerationFailedMessage"], (string)this.Resources["ErrorHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        private void OnLoadButtonClick(object sender, RoutedEventArgs e)
        {
            // The result is ignored, so a failed load keeps the controls as they are.
            LoadFromFile();
        }

        private void OnDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Resets and refreshes without saving; nothing is written until Generate is pressed.
            _configManager.ResetToDefault();
            this.UpdateFromConfiguration(true);
        }

        private void OnGenerateButtonClick(object sender, RoutedEventArgs e)
        {
            // Compares the combo text with the enum name; IP and port checks apply only to
            // Ethernet.
            if (this.ConnectionTypeComboBox.Text.Equals(ConnectionType.Ethernet.ToString()))
            {
                if (!this.CheckIpAddress())
                { 
                    MessageBox.Show((string)this.Resources["IpAddressErrorMessage"], (string)this.Resources["FormatErrorHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (!this.CheckIpPort())
                {
                    MessageBox.Show((string)this.Resources["IpPortErrorMessage"], (string)this.Resources["FormatErrorHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // The log clear time is checked for every connection type; each failed check shows a
            // message and returns before the configuration is changed.
            if (string.IsNullOrEmpty(this.GetCurrentLogClearTime(this.LogClearTimeTextBox.Text)))
            {
                MessageBox.Show((string)this.Resources["LogClearTimeErrorMessage"], (string)this.Resources["FormatErrorHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            this.UpdateConfiguration();

            if (_configManager.Save(_configFileName))
            {
                MessageBox.Show((string)this.Resources["GenerationSuccessMessage"], (string)this.Resources["SuccessHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show((string)this.Resources["GenerationFailedMessage"], (string)this.Resources["ErrorHeader"], MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just one window.
            Application.Current.Shutdown();
        }

        private void OnSslCheckBoxCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Same rule as on load: a null checkbox state counts as checked.
            this.Info3Label.Visibility = (this.SslCheckBox.IsChecked ?? true) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// COM enables the port and baud rate and clears the IP boxes; Ethernet does the reverse
        /// and clears the port text. Any other value leaves the controls as they are.
        /// </summary>
        private void OnConnectionTypeComboBoxSelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ConnectionTypeComboBox.SelectedItem.Equals(ConnectionType.COM))
            {
                PortNumberComboBox.IsEnabled = true;
                BaudrateComboBox.IsEnabled = true;
                IpAddressMaskedTextBox.IsEnabled = false;
                IpAddressMaskedTextBox.Text = string.Empty;
                IpPortMaskedTextBox.IsEnabled = false;
                IpPortMaskedTextBox.Text = string.Empty; 
            }
            else if (ConnectionTypeComboBox.SelectedItem.Equals(ConnectionType.Ethernet))
            {
                PortNumberComboBox.IsEnabled = false;
                PortNumberComboBox.Text = string.Empty;
                BaudrateComboBox.IsEnabled = false;
                IpAddressMaskedTextBox.IsEnabled = true;
                IpPortMaskedTextBox.IsEnabled = true;
            }
        }

        private void OnOpenLogFolderButtonClick(object sender, RoutedEventArgs e)
        {
            // Cancelling or getting an empty selection leaves the path text unchanged.
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;

                if (folderBrowserDialog.ShowDialog() != FormsDialogResult.OK)
                {
                    return;
                }

                try
                {
                    if (string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                    {
                        return;
                    }

                    this.LogPathTextBox.Text = folderBrowserDialog.SelectedPath;
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show((string)this.Resources["ErrorReadFile"] + ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the text itself and always marks the input handled, so WPF never inserts the
        /// typed character on its own.
        /// </summary>
        private void IpAddressMaskedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox ipAddressMaskedTextBox = sender as TextBox;
            var selStart = ipAddressMaskedTextBox.CaretIndex;
            string fullText = "";

            // Only digits (while the text is under 15 characters) or dots are processed; any other
            // key leaves fullText empty, so the key is swallowed and the text is unchanged.
            if ((ipAddressMaskedTextBox.Text.Length < 15 && char.IsNumber(e.Text[0])) || e.Text[0].Equals('.'))
            {
                // 256 means no octet has been read yet, so no dot goes before the first part;
                // after that, a dot is written before each part whenever the last parsed value was
                // below 256.
                int octet = 256;
                string newTxt = ipAddressMaskedTextBox.Text.Insert(ipAddressMaskedTextBox.CaretIndex, e.Text);
                selStart = selStart + 1;
                var cntDot = newTxt.Count(x => x == '.');
                var parts = newTxt.Split('.');
                for (int i = 0; i < 4 && i < parts.Length; i++)
                {
                    if (octet < 256)
                    {
                        fullText += ".";
                        selStart = selStart + 1;
                    }
                    if (!string.IsNullOrEmpty(parts[i]))
                    {
                        if (int.TryParse(parts[i], out octet))
                        {
                            if (octet < 256)
                            {
                                fullText += parts[i];
                                // Auto-dot: typing "2" after "19" gives "192", a three-digit last
                                // part within the first three, so the text becomes "192." with the
                                // caret at 4.
                                if (parts[i].Length == 3 && i == parts.Length - 1 && i < 3)
                                {
                                    fullText += ".";
                                    selStart = selStart + 1;
                                }
                            }
                            else
                            {
                                // A part of 256 or more discards the rebuild, so the text stays as
                                // it was, e.g. typing "6" after "25" is dropped.
                                fullText = null;
                                break;
                            }
                        }
                    }
                }
                // Caret shift: +1 for the typed character, +1 for each dot written, minus the dots
                // already in the new text; e.g. "192" with the caret at 3 plus "." gives 3+1+1-1 =
                // 4.
                selStart = selStart - cntDot;
            }

            if (!string.IsNullOrEmpty(fullText)) { ipAddressMaskedTextBox.Text = fullText; ipAddressMaskedTextBox.CaretIndex = selStart; };

            e.Handled = true;
        }

        private void IpPortMaskedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //not num remove
            if (!char.IsNumber(e.Text[0]))
            {
                // Non-digits are swallowed before any parsing.
                e.Handled = true;
                return;
            }

            TextBox ipPortMaskedTextBox = sender as TextBox;
            // When the new text parses and is in range, e.Handled stays false and WPF inserts the
            // character normally.
            var port = -1;

            //parse fails, set to "" and remove
            if (int.TryParse(ipPortMaskedTextBox.Text.Insert(ipPortMaskedTextBox.CaretIndex, e.Text), out port))
            {
                //range checking (0, 65535)
                if (port < 0 || port > 65535)
                {
                    // For example, "6553" followed by "6" gives 65536, so the key is dropped.
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // A parse failure, such as text too long for an int, clears the box and drops the
                // key.
                ipPortMaskedTextBox.Text = "";
                e.Handled = true;
            }
        }

        private void OnPluginButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IPlugin plugin;
                // Looks up by the selected item's text; any exception, including a missing
                // selection, is swallowed by the catch below.
                this.pluginList.TryGetValue(this.PluginComboBox.SelectedItem.ToString(), out plugin);

                if (plugin != null)
                {
                    // Shows the plugin's own configuration form as a modal dialog.
                    plugin.GetConfigForm().ShowDialog();
                }
            }
            catch { }
        }
        #endregion event handling

    }
}
