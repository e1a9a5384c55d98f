/*
 * A WPF settings screen that edits the connector service's configuration: one default config plus
 * optional per-terminal configs kept in subfolders of the config directory. Loading fills the
 * static _configs list and the TerminalIDComboBox in the same order, with the default config and
 * an empty entry both at index 0, so the combobox's selected index picks the config.
 * UpdateFromConfiguration copies the selected config into the controls, and UpdateConfiguration
 * copies the controls back before the Generate button saves it. Any add or remove must touch both
 * lists at the same index. PreviewTextInput filters keep the IP, port and timeout boxes within
 * range while typing.
 */
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Shared.Models;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DC.Control
{
    /// <summary>
    /// Логика взаимодействия для ServiceView.xaml
    /// </summary>
    public partial class ServiceView : UserControl
    {
        /// <summary>
        /// The directory part of this relative path is also the folder that holds the per-terminal
        /// subfolders. Its file name is reused inside each subfolder, e.g.
        /// Service\config\T1\Connector.xml.
        /// </summary>
        private const string _configFileName = @"Service\config\Connector.xml";
        /// <summary>
        /// The default log folder, under the install folder. GetLogPath stores null when the box
        /// shows exactly this path, and UpdateFromConfiguration shows it again whenever the
        /// config's Path is empty.
        /// </summary>
        private const string _defaultLogDirName = @"Service\log";
        /// <summary>
        /// Used both as the open-dialog filter pattern, so only files with this exact name are
        /// offered, and as the fallback file when the dialog is cancelled.
        /// </summary>
        private const string _configFileNameOld = "DualConnector.xml";
        /// <summary>
        /// Any non-empty IpAddresGui only turns the PosGui switch ON when shown. Saving with the
        /// switch ON always writes this value instead.
        /// </summary>
        private const string _defaultGuiIp = "127.0.0.1:6000";

        /// <summary>
        /// The default config. It is always element 0 of _configs and is the template passed to new
        /// ServiceConfig(...) for terminal configs. Being static, it is shared by every ServiceView
        /// instance.
        /// </summary>
        public static readonly ServiceConfig _config = new ServiceConfig();
        /// <summary>
        /// Kept index-aligned with TerminalIDComboBox items: element 0 is _config, and each later
        /// element belongs to the terminal ID at the same combobox index.
        /// </summary>
        public static readonly ICollection<ServiceConfig> _configs = new List<ServiceConfig>();

        /// <summary>
        /// Reads the older config format for LoadFromFileDC. It is separate from ServiceConfig.
        /// </summary>
        private readonly ConfigManager _configManager = new ConfigManager();

        public ServiceView()
        {
            // The comboboxes are filled before any config is loaded, so that OnLoaded and
            // UpdateFromConfiguration have items to select.
            InitializeComponent();
            InitializeControls();
            DataContext = new ViewModels.ServiceViewModel();
        }

        /// <summary>
        /// Lists COM1 to COM10 whether or not they exist, then appends any other system port not
        /// already listed, in the order GetPortNames returns them. For example, a machine with COM3
        /// and COM12 gets COM1…COM10 followed by COM12.
        /// </summary>
        private void InitializePortNumberList()
        {
            string[] logicalPortList = SerialPort.GetPortNames();
            string logicalComPrefix = ConnectionType.COM.ToString();
            List<string> comList = new List<string>();

            foreach (int index in Enumerable.Range(1, 10))
                comList.Add(string.Format("{0}{1}", logicalComPrefix, index));

            foreach (string logicalPort in logicalPortList)
                if (!comList.Contains(logicalPort))
                    comList.Add(logicalPort);

            foreach (string comPort in comList)
                PortNumberComboBox.Items.Add(comPort);
        }

        private void InitializeControls()
        {
            InitializePortNumberList();

            ComboboxHelper.InitializeComboboxFromEnum<LogType>(LogTypeComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(ConfirmOperationComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(ConfigWatcherComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(ThreeAckComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<ConnectionType>(ConnectionTypeComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<PortBaudrate>(BaudrateComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(PosGuiComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(SendingDataControlComboBox);

            // The IP fields stay disabled until OnConnectionTypeComboBoxSelectedIndexChanged sees
            // Ethernet selected.
            IpAddressMaskedTextBox.IsEnabled = false;
            IpPortMaskedTextBox.IsEnabled = false;
            SendingDataControlTextBox.IsEnabled = false;
            // The starting timeout text. UpdateFromConfiguration replaces it only when the config
            // holds a non-empty timeout.
            SendingDataControlTextBox.AppendText(@"4");
        }

        /// <summary>
        /// Queries WMI for Plug and Play devices whose caption contains "(COM". It returns a port
        /// for the first device whose manufacturer contains either of two fixed substrings,
        /// ignoring case. It returns "" when nothing matches, and "" is not in
        /// PortNumberComboBox.Items, so the caller gets index -1.
        /// </summary>
        private string AutoSearchComPort()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                foreach (var device in searcher.Get())
                {
                    string caption = (string)device.GetPropertyValue("Caption");
                    string manufacturer = (string)device.GetPropertyValue("Manufacturer");

                    string paxManufacturer = "pax";                    // Паксники
                    string verifoneManufacturer = @"verifone";              // Verifone (через тот же рамулятор паксников)
                    if (manufacturer != null
                        && ((manufacturer.IndexOf(paxManufacturer, StringComparison.OrdinalIgnoreCase) >= 0)
                        || (manufacturer.IndexOf(verifoneManufacturer, StringComparison.OrdinalIgnoreCase) >= 0)))
                    {
                        // Max compares strings, so a caption containing "(COM10)" matches both
                        // "COM1" and "COM10", and "COM10" wins. With no match, Max returns null,
                        // and the loop moves on to the next device.
                        string comPort = SerialPort.GetPortNames().Where(n => caption.Contains(n)).Max();
                        if (!string.IsNullOrEmpty(comPort))
                            return comPort;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns null in two cases: the text equals the default log folder (exact string
        /// compare), or the folder does not exist. A null Path later makes UpdateFromConfiguration
        /// show the default folder again, so a typed path that does not exist is dropped on save.
        /// </summary>
        private string GetLogPath()
        {
            string logPath = CompareDirectories(LogPathTextBox.Text, Path.Combine(PathsHelper.GetInstallFolder(), _defaultLogDirName)) ? null : LogPathTextBox.Text;
            if (!Directory.Exists(logPath))
                logPath = null;
            return logPath;
        }

        /// <summary>
        /// Accepts only whole numbers from 1 to 365 inclusive and returns them re-formatted, e.g.
        /// "007" gives "7". "0", "400", "" and "abc" give null. OnGenerateButtonClick also uses
        /// this for the sending-timeout box.
        /// </summary>
        public string GetCurrentLogClearTime(string logClearTime)
        {
            int clearTime;
            if (int.TryParse(logClearTime, out clearTime))
                if (clearTime > 0 && clearTime <= 365)
                    return clearTime.ToString();

            return null;
        }

        /// <summary>
        /// Writes every control into the config selected in TerminalIDComboBox. Each enum combobox
        /// must have a selected item, because the casts read EnumItem from SelectedItem directly.
        /// Only OnGenerateButtonClick calls this, after its validation passes.
        /// </summary>
        private void UpdateConfiguration()
        {
            ServiceConfigurationModel serviceConfiguration = _configs.ElementAt(ComboboxGetSelectedIndex(TerminalIDComboBox)).Configuration;
            serviceConfiguration.LogType = ((ComboboxItem<LogType>)LogTypeComboBox.SelectedItem).EnumItem;
            serviceConfiguration.Path = GetLogPath();
            serviceConfiguration.ClearTime = GetCurrentLogClearTime(LogClearTimeTextBox.Text);
            serviceConfiguration.ConfirmOperation = ((ComboboxItem<SwitchState>)ConfirmOperationComboBox.SelectedItem).EnumItem;
            serviceConfiguration.ConfigWatcher = ((ComboboxItem<SwitchState>)ConfigWatcherComboBox.SelectedItem).EnumItem;
            serviceConfiguration.TripleAck = ((ComboboxItem<SwitchState>)ThreeAckComboBox.SelectedItem).EnumItem;
            serviceConfiguration.connectionType = ((ComboboxItem<ConnectionType>)ConnectionTypeComboBox.SelectedItem).EnumItem;
            serviceConfiguration.SendingDataControl = ((ComboboxItem<SwitchState>)SendingDataControlComboBox.SelectedItem).EnumItem;
            serviceConfiguration.SendingDataControlTimeOut = SendingDataControlTextBox.Text;
            serviceConfiguration.Port = string.IsNullOrEmpty(PortNumberComboBox.Text) ? null : PortNumberComboBox.Text;
            serviceConfiguration.Baudrate = ((ComboboxItem<PortBaudrate>)BaudrateComboBox.SelectedItem).EnumItem;

            string ipAddress = RemoveLeadingNullsFromOctets(IpAddressMaskedTextBox.Text.Replace(" ", string.Empty).Replace(",", @"."));
            string ipPort = IpPortMaskedTextBox.Text.TrimStart(' ').TrimStart('0');

            serviceConfiguration.IpAddresGui = PosGuiComboBox.SelectedItem.Equals(SwitchState.ON) ? _defaultGuiIp : null;
            serviceConfiguration.IpAddres = string.Format("{0}:{1}", ipAddress, ipPort);
        }

        /// <summary>
        /// Fills the controls from the config selected in TerminalIDComboBox. When autoSearch is
        /// true, a detected port that is in the list is selected and also written back into the
        /// config in memory. Otherwise, including when detection finds nothing (IndexOf("") is -1),
        /// the stored Port is shown as text. For example, detecting COM3 selects index 2 and sets
        /// Port to "COM3".
        /// </summary>
        private void UpdateFromConfiguration(bool autoSearch)
        {
            ServiceConfigurationModel serviceConfiguration = _configs.ElementAt(ComboboxGetSelectedIndex(TerminalIDComboBox)).Configuration;
            ComboboxHelper.SelectItem<LogType>(LogTypeComboBox, serviceConfiguration.LogType);
            LogPathTextBox.Text = string.IsNullOrEmpty(serviceConfiguration.Path) ? Path.Combine(PathsHelper.GetInstallFolder(), _defaultLogDirName) : serviceConfiguration.Path;
            LogClearTimeTextBox.Text = serviceConfiguration.ClearTime;
            ComboboxHelper.SelectItem<SwitchState>(ConfirmOperationComboBox, serviceConfiguration.ConfirmOperation);
            ComboboxHelper.SelectItem<SwitchState>(ConfigWatcherComboBox, serviceConfiguration.ConfigWatcher);
            ComboboxHelper.SelectItem<SwitchState>(ThreeAckComboBox, serviceConfiguration.TripleAck);
            ComboboxHelper.SelectItem<SwitchState>(SendingDataControlComboBox, serviceConfiguration.SendingDataControl);
            // An empty stored timeout leaves the previous text in place, which can be the value
            // from another terminal's config.
            if (!string.IsNullOrEmpty(serviceConfiguration.SendingDataControlTimeOut))
                SendingDataControlTextBox.Text = serviceConfiguration.SendingDataControlTimeOut;
            ComboboxHelper.SelectItem<ConnectionType>(ConnectionTypeComboBox, serviceConfiguration.connectionType);
            if (autoSearch)
                PortNumberComboBox.SelectedIndex = PortNumberComboBox.Items.IndexOf(AutoSearchComPort());
            if ((PortNumberComboBox.SelectedIndex < 0) || !autoSearch)
                PortNumberComboBox.Text = serviceConfiguration.Port;
            else
                serviceConfiguration.Port = PortNumberComboBox.Text;
            ComboboxHelper.SelectItem<PortBaudrate>(BaudrateComboBox, serviceConfiguration.Baudrate);
            ComboboxHelper.SelectItem<SwitchState>(PosGuiComboBox, (string.IsNullOrEmpty(serviceConfiguration.IpAddresGui) ? SwitchState.OFF : SwitchState.ON));
            if (!string.IsNullOrEmpty(serviceConfiguration.IpAddres))
            {
                string[] sa = serviceConfiguration.IpAddres.Split(':');
                if (sa.Length > 0)
                    IpAddressMaskedTextBox.Text = AddLeadingNullsFromOctets(sa[0]);
                if (sa.Length > 1)
                    IpPortMaskedTextBox.Text = sa[1];
            }
        }

        private string GetCurrentDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// A plain ordinal string compare with no path normalisation, so a trailing separator or a
        /// different letter case counts as a different folder. When dir2 is omitted, it compares
        /// against the folder of the running assembly.
        /// </summary>
        private bool CompareDirectories(string dir1, string dir2 = null)
        {
            if (dir2 == null)
                dir2 = GetCurrentDirectory();
            return dir1 == dir2;
        }

        private string AddLeadingNullsFromOctets(string src)
        {
            string rc = string.Empty;
            string[] sa = src.Split('.');
            for (int i = 0; i < sa.Length; i++)
            {
                if (i != 0)
                    rc += @".";

                int addressOctet;
                string addressOctetFormat = string.Empty;
                int.TryParse(sa[i], out addressOctet);
                addressOctetFormat = string.Format("{0:000}", addressOctet);
                if (addressOctetFormat.Equals(string.Empty))
                    addressOctetFormat = @"000";

                rc += addressOctetFormat;
            }
            return rc;
        }

        private string RemoveLeadingNullsFromOctets(string src)
        {
            string rc = string.Empty;
            string[] sa = src.Split('.');
            for (int i = 0; i < sa.Length; i++)
            {
                if (i != 0)
                    rc += @".";
                string addressOctetFormat = sa[i].TrimStart('0');
                if (addressOctetFormat.Equals(string.Empty))
                    addressOctetFormat = @"0";
                rc += addressOctetFormat;
            }
            return rc;
        }

        /// <summary>
        /// Valid only when the text has exactly four parts and each converts to a byte (0 to 255).
        /// An empty part throws a format error and "256" throws an overflow, and either one breaks
        /// the loop early. i reaches 4 only when all four parts converted.
        /// </summary>
        private bool CheckIpAddress()
        {
            bool rc = false;
            string[] ip = IpAddressMaskedTextBox.Text.Replace("_", string.Empty).Replace(",", @".").Split('.');
            if (ip.Length != 4)
                return rc;
            int i = 0;
            for (; i < ip.Length; i++)
            {
                try
                {
                    Convert.ToByte(ip[i]);
                }
                catch { break; }
            }
            if (i == ip.Length)
                rc = true;
            return rc;
        }

        /// <summary>
        /// Accepts 1 to 65535. Empty or non-numeric text throws in int.Parse, which is caught and
        /// gives false.
        /// </summary>
        private bool CheckIpPort()
        {
            try
            {
                int ipPort = int.Parse(IpPortMaskedTextBox.Text);
                if ((ipPort > 0) && (ipPort < 65536))
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Rebuilds _configs with the default alone, then loads the default file. If that succeeds,
        /// it appends a config and its folder name for each subfolder whose file loads. Subfolders
        /// without a loadable file are skipped, so indexes stay aligned. Returns whether the
        /// default file loaded.
        /// </summary>
        private bool LoadFromFile()
        {
            ICollection<string> terminals = new List<string>() { "" };    // добаляем в начало "" для значения по умолчанию
            _configs.Clear();
            _configs.Add(_config);
            if (_config.Load(_configFileName))
            {
                try
                {
                    string sourceDir = Path.Combine(PathsHelper.GetInstallFolder(), Path.GetDirectoryName(_configFileName));
                    string fileName = Path.GetFileName(_configFileName);
                    foreach (string subDir in Directory.GetDirectories(sourceDir))
                    {
                        ServiceConfig config = new ServiceConfig(_config);
                        if (config.Load(PathsHelper.Combine(Path.GetDirectoryName(_configFileName), Path.GetFileName(subDir), fileName)))
                        {
                            _configs.Add(config);
                            terminals.Add(Path.GetFileName(subDir));
                        }
                    }
                }
                catch (Exception) { }

                ComboboxHelper.InitializeComboboxFromTerminalID(TerminalIDComboBox, terminals);

                return true;
            }
            // On failure the combobox holds only the default entry, matching _configs, which holds
            // only _config.
            ComboboxHelper.InitializeComboboxFromTerminalID(TerminalIDComboBox, terminals);
            return false;
        }

        /// <summary>
        /// Imports an old-format file into the config currently selected, then shows the result; it
        /// does not save. Devices must contain at least one entry, because only Devices[0] is read.
        /// Cancelling the dialog still tries the bare old file name.
        /// </summary>
        private bool LoadFromFileDC()
        {
            string file;
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = _configFileNameOld + "|" + _configFileNameOld;
            Nullable<bool> result = openFileDlg.ShowDialog();
            if (result == true)
                file = openFileDlg.FileName;
            else
                file = _configFileNameOld;
            if (_configManager.Load(file))
            {
                // Only the first device of the old config is imported, into the config on screen.
                // The rest of it keeps its current values.
                ServiceConfigurationModel configuration = _configs.ElementAt(ComboboxGetSelectedIndex(TerminalIDComboBox)).Configuration;
                configuration.Type = _configManager.Configuration.Devices[0].Type;
                configuration.Port = _configManager.Configuration.Devices[0].Connection.Port;
                configuration.Baudrate = _configManager.Configuration.Devices[0].Connection.Baudrate;
                configuration.IpAddres = _configManager.Configuration.Devices[0].Connection.IpAddres;
                configuration.connectionType = _configManager.Configuration.Devices[0].Connection.Type;

                configuration.LogType = _configManager.Configuration.LogConfig.LogType;
                configuration.Path = _configManager.Configuration.LogConfig.Path;
                configuration.ClearTime = _configManager.Configuration.LogConfig.ClearTime;

                if (_configManager.Configuration.Devices[0].GuiConfigSpecified)
                    configuration.IpAddresGui = _configManager.Configuration.Devices[0].GuiConfig.IpAddres;
                else
                    configuration.IpAddresGui = null;

                configuration.WaitAck = _configManager.Configuration.Devices[0].Sa.WaitAck;
                configuration.WaitPacket = _configManager.Configuration.Devices[0].Sa.WaitPacket;

                configuration.ConfirmOperation = _configManager.Configuration.ConfirmOperation;
                configuration.ConnectTimeOut = _configManager.Configuration.Output.ConnectTimeOut;
                configuration.TripleAck = _configManager.Configuration.TripleAck;

                // Auto-search is off here so the port just imported is shown, not replaced by a
                // detected one.
                UpdateFromConfiguration(false);

                return true;
            }
            return false;
        }

        /// <summary>
        /// When the default file cannot be loaded, it resets the default to built-in values and
        /// fills the controls with auto-search. That writes any detected port into _config before
        /// it is saved as a new default file.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!LoadFromFile())
            {
                _config.ResetToDefault();
                UpdateFromConfiguration(true);
                if (_config.Save(_configFileName))
                    MessageBox.Show(Resources["AutoGenerationSuccessMessage"] as string, Resources["SuccessHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show(Resources["AutoGenerationFailedMessage"] as string, Resources["ErrorHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Rebuilding _configs discards every unsaved in-memory edit, for all terminals.
        /// </summary>
        private void OnLoadButtonClick(object sender, RoutedEventArgs e)
        {
            LoadFromFile();
        }
        private void OnLoadFromFileButtonClick(object sender, RoutedEventArgs e)
        {
            LoadFromFileDC();
        }

        /// <summary>
        /// Resets only the selected config in memory and shows it with auto-search. Nothing is
        /// written to disk until Generate.
        /// </summary>
        private void OnDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            _configs.ElementAt(ComboboxGetSelectedIndex(TerminalIDComboBox)).ResetToDefault();
            UpdateFromConfiguration(true);
        }

        /// <summary>
        /// Validation order: IP address and port only under Ethernet, then the log clear time, then
        /// the sending timeout. The timeout is checked with the same 1 to 365 rule, even when
        /// sending data control is OFF. The first failure shows a message and stops before anything
        /// is changed.
        /// </summary>
        private void OnGenerateButtonClick(object sender, RoutedEventArgs e)
        {
            // Compares the combobox's displayed text with the enum name, not the selected item.
            if (ConnectionTypeComboBox.Text.Equals(ConnectionType.Ethernet.ToString()))
            {
                if (!CheckIpAddress())
                {
                    MessageBox.Show(Resources["IpAddressErrorMessage"] as string, Resources["FormatErrorHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (!CheckIpPort())
                {
                    MessageBox.Show(Resources["IpPortErrorMessage"] as string, Resources["FormatErrorHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            if (string.IsNullOrEmpty(GetCurrentLogClearTime(LogClearTimeTextBox.Text)))
            {
                MessageBox.Show(Resources["LogClearTimeErrorMessage"] as string, Resources["FormatErrorHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty(GetCurrentLogClearTime(SendingDataControlTextBox.Text)))
            {
                MessageBox.Show(Resources["SendingDataControlTimeoutMessage"] as string, Resources["FormatErrorHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            UpdateConfiguration();

            ServiceConfig currentConfig = _configs.ElementAt(ComboboxGetSelectedIndex(TerminalIDComboBox));
            string currentConfigFileName = _configFileName;
            // Index 0 saves to the root config file. Any other index saves into the subfolder
            // named after the selected terminal ID, e.g. Service\config\T1\Connector.xml.
            if (ComboboxGetSelectedIndex(TerminalIDComboBox) > 0)
                currentConfigFileName = PathsHelper.Combine(Path.GetDirectoryName(_configFileName), Path.GetFileName(ComboboxGetSelectedItem(TerminalIDComboBox)), Path.GetFileName(_configFileName));

            if (currentConfig.Save(currentConfigFileName))
                MessageBox.Show(Resources["GenerationSuccessMessage"] as string, Resources["SuccessHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(Resources["GenerationFailedMessage"] as string, Resources["ErrorHeader"] as string, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Restarts the service through ServiceManager and then closes the application. Edits that
        /// were not generated are not saved.
        /// </summary>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            ServiceManager.GetServiceManager().Reboot();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// COM enables the port and baud-rate boxes and clears the IP fields. Ethernet clears the
        /// port text and enables the IP fields. The cleared text is lost from the screen, but the
        /// config keeps its values until UpdateConfiguration runs.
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

        /// <summary>
        /// Only sets the text box. Whether the folder exists is checked later, by GetLogPath on
        /// save.
        /// </summary>
        private void OnOpenLogFolderButtonClick(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                try
                {
                    if (string.IsNullOrEmpty(dialog.SelectedPath))
                        return;
                    LogPathTextBox.Text = dialog.SelectedPath;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this.Resources["ErrorReadFile"] as string + ex.Message);
                }
            }
        }

        /// <summary>
        /// Path.GetFileName keeps only the last segment of the entered ID for the folder name, e.g.
        /// "a\b" gives folder "b". A new config copied from the default is created and saved only
        /// when that folder has no config file yet. It is then appended to _configs and to the
        /// combobox together, keeping their indexes aligned.
        /// </summary>
        private void OnCreateConfigButtonClick(object sender, RoutedEventArgs e)
        {
            string terminalID = Interaction.InputBox("Добавить конфигурацию для Terminal ID:", "", "", -1, -1);
            if (!string.IsNullOrEmpty(terminalID))
            {
                try
                {
                    string subDirName = PathsHelper.Combine(PathsHelper.GetInstallFolder(), Path.GetDirectoryName(_configFileName), Path.GetFileName(terminalID));
                    if (!Directory.Exists(subDirName))
                        Directory.CreateDirectory(subDirName);
                
                    if (!File.Exists(Path.Combine(subDirName, Path.GetFileName(_configFileName))))
                    {
                        ServiceConfig config = new ServiceConfig(_config);
                        config.Save(PathsHelper.Combine(Path.GetDirectoryName(_configFileName), Path.GetFileName(terminalID), Path.GetFileName(_configFileName)));
                        _configs.Add(config);
                        ComboboxAddValue(TerminalIDComboBox, terminalID);
                    }
                }
                catch (Exception exception) { MessageBox.Show(Resources["ErrorHeader"] as string + " " + exception.Message); }
            }
        }

        /// <summary>
        /// The combobox index is looked up before the item is removed, and the config at that same
        /// index is removed, so both lists stay aligned. Removing the item selects index 0, the
        /// default config. Directory.Delete is not recursive, so a folder holding other files
        /// throws, and the message box reports it after the config file is already gone.
        /// </summary>
        private void OnRemoveConfigButtonClick(object sender, RoutedEventArgs e)
        {
            string terminalID = Interaction.InputBox("Удалить конфигурацию для Terminal ID:", "", "", -1, -1);
            if (!string.IsNullOrEmpty(terminalID))
            {
                try
                {
                    string subDirName = PathsHelper.Combine(PathsHelper.GetInstallFolder(), Path.GetDirectoryName(_configFileName), Path.GetFileName(terminalID));
                    if (Directory.Exists(subDirName))
                    {
                        if (File.Exists(Path.Combine(subDirName, Path.GetFileName(_configFileName))))
                        {
                            int index;
                            if ((index = ComboboxContainsValue(TerminalIDComboBox, terminalID)) >= 0)
                            {
                                ComboboxRemoveValue(TerminalIDComboBox, terminalID);
                                _configs.Remove(_configs.ElementAt(index));
                            }

                            File.Delete(Path.Combine(subDirName, Path.GetFileName(_configFileName)));
                        }
                        Directory.Delete(subDirName);
                    }
                }
                catch (Exception exception) { MessageBox.Show(Resources["ErrorHeader"] as string + " " + exception.Message); }
            }
        }

        /// <summary>
        /// Every keystroke is swallowed (e.Handled = true), and the box changes only by assigning a
        /// rebuilt text. Digits are accepted while the text is under 15 characters, and dots at any
        /// length. The text is rebuilt octet by octet, at most four octets, and any octet over 255
        /// discards the keystroke. A dot is added after a third digit in the last octet. For
        /// example, typing "8" into "19" gives "198." with the caret at 4.
        /// </summary>
        private void IpAddressMaskedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            int caretIndex = textBox.CaretIndex;
            string text = "";

            if (((textBox.Text.Length < 15) && char.IsNumber(e.Text[0])) || e.Text[0].Equals('.'))
            {
                // Starting at 256 means no dot is put before the first octet. An empty octet skips
                // the parse and keeps the previous value, so consecutive dots survive the rebuild.
                int convertedOctet = 256;
                string textAfterChange = textBox.Text.Insert(textBox.CaretIndex, e.Text);
                caretIndex++;
                int countAfterChange = textAfterChange.Count(x => x == '.');
                string[] octets = textAfterChange.Split('.');
                for (int i = 0; i < 4 && i < octets.Length; i++)
                {
                    if (convertedOctet < 256)
                    {
                        text += ".";
                        caretIndex++;
                    }
                    if (!string.IsNullOrEmpty(octets[i]) && int.TryParse(octets[i], out convertedOctet))
                    {
                        if (convertedOctet < 256)
                        {
                            text += octets[i];
                            if ((octets[i].Length == 3) && (i == (octets.Length - 1)) && (i < 3))
                            {
                                text += ".";
                                caretIndex++;
                            }
                        }
                        else
                        {
                            text = null;
                            break;
                        }
                    }
                }
                // The caret ends at the old position plus one for the typed character, plus any
                // dot added after the last octet.
                caretIndex -= countAfterChange;
            }
            if (!string.IsNullOrEmpty(text))
            {
                textBox.Text = text;
                textBox.CaretIndex = caretIndex;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Non-digits are blocked. A digit is let through only if the resulting number stays within
        /// 0 to 65535, so "6553" followed by "6" is rejected. If the result overflows int, the box
        /// is cleared.
        /// </summary>
        private void IpPortMaskedTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsNumber(e.Text[0]))
                e.Handled = true;
            else
            {
                TextBox textBox = sender as TextBox;
                int caretIndex = textBox.CaretIndex;
                int convertedValue = -1;
                if (int.TryParse(textBox.Text.Insert(textBox.CaretIndex, e.Text), out convertedValue))
                {
                    if ((convertedValue < 0) || (convertedValue > 65535))
                        e.Handled = true;
                }
                else
                {
                    textBox.Text = "";
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Starts the updater executable from the "updater" subfolder of the install folder, or
        /// names the missing path in a message.
        /// </summary>
        private void DCUpdaterButton_Click(object sender, RoutedEventArgs e)
        {
            string dcControlDir = PathsHelper.GetInstallFolder();
            string updaterDir = "updater";
            var tmp = Path.DirectorySeparatorChar;
            var updaterExe = Path.Combine(dcControlDir, $"{updaterDir}{tmp}DCUpdater.exe");
            if (File.Exists(updaterExe))
                System.Diagnostics.Process.Start(updaterExe);
            else
                MessageBox.Show($"Файл {updaterExe} не найден", "Error");
        }

        /// <summary>
        /// Sending data control and confirm operation exclude each other. Turning this ON disables
        /// the confirm combobox and enables the timeout box.
        /// </summary>
        private void OnSendingDataControlSelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SendingDataControlComboBox.SelectedItem.Equals(SwitchState.ON))
            {
                ConfirmOperationComboBox.IsEnabled = false;
                SendingDataControlTextBox.IsEnabled = true;
            }
            else
            {
                ConfirmOperationComboBox.IsEnabled = true;
                SendingDataControlTextBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// While confirm operation is ON, both sending-data controls are locked. Turning it OFF
        /// re-enables the timeout box only if sending data control is already ON.
        /// </summary>
        private void OnConfirmOperationlSelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ConfirmOperationComboBox.SelectedItem.Equals(SwitchState.ON))
            {
                SendingDataControlComboBox.IsEnabled = false;
                SendingDataControlTextBox.IsEnabled = false;
            }
            else
            {
                SendingDataControlComboBox.IsEnabled = true;
                SendingDataControlTextBox.IsEnabled = SendingDataControlComboBox.SelectedItem.Equals(SwitchState.ON);
            }
        }

        /// <summary>
        /// Allows only values from 1 to 45, so a leading "0" is rejected, and "4" followed by "6"
        /// (46) is blocked. Generate then checks the looser 1 to 365 range.
        /// </summary>
        private void SendingDataControlTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsNumber(e.Text[0]))
                e.Handled = true;
            else
            {
                TextBox textBox = sender as TextBox;
                int caretIndex = textBox.CaretIndex;
                int convertedValue = -1;
                if (int.TryParse(textBox.Text.Insert(textBox.CaretIndex, e.Text), out convertedValue))
                {
                    if ((convertedValue < 1) || (convertedValue > 45))
                        e.Handled = true;
                }
                else
                {
                    textBox.Text = "";
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Shows the config at the new index without auto-search. Index -1, meaning no selection,
        /// is ignored.
        /// </summary>
        private void TerminalIDComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedIndex >= 0)
                UpdateFromConfiguration(false);
        }

        /// <summary>
        /// Appends the value if it is absent and selects it. If the value is already present,
        /// selectedItemIndex stays 0, so the first item is selected instead.
        /// </summary>
        public static void ComboboxAddValue(ComboBox comboBox, string value)
        {
            int selectedItemIndex = 0;
            if (!string.IsNullOrEmpty(value))
            {
                if (!comboBox.Items.Contains(value))
                    selectedItemIndex = comboBox.Items.Add(value);
                if (comboBox.Items.Count > 0)
                    comboBox.SelectedItem = comboBox.Items[selectedItemIndex];
            }
        }

        public static void ComboboxSetSelectedItem(ComboBox comboBox, int index)
        {
            if (comboBox.Items.Count > index)
                comboBox.SelectedItem = comboBox.Items[index];
        }

        /// <summary>
        /// Returns 0 for an empty combobox, which maps to the default config. Otherwise it returns
        /// SelectedIndex, which is -1 when nothing is selected, and ElementAt(-1) on _configs would
        /// throw.
        /// </summary>
        public static int ComboboxGetSelectedIndex(ComboBox comboBox)
        {
            return comboBox.Items.Count > 0 ? comboBox.SelectedIndex : 0;
        }

        /// <summary>
        /// Null for an empty combobox, or when the selected item is not a string.
        /// </summary>
        public static string ComboboxGetSelectedItem(ComboBox comboBox)
        {
            return comboBox.Items.Count > 0 ? comboBox.SelectedItem as string : null;
        }

        /// <summary>
        /// Gives the item's index for a non-empty value that is present, else -1.
        /// </summary>
        public static int ComboboxContainsValue(ComboBox comboBox, string value)
        {
            if (!string.IsNullOrEmpty(value) && comboBox.Items.Contains(value))
                return comboBox.Items.IndexOf(value);
            return -1;
        }

        /// <summary>
        /// Always reselects the first item after a removal, when any items remain.
        /// </summary>
        public static void ComboboxRemoveValue(ComboBox comboBox, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (comboBox.Items.Contains(value))
                    comboBox.Items.Remove(value);
                if (comboBox.Items.Count > 0)
                    comboBox.SelectedItem = comboBox.Items[0];
            }
        }
    }
}
