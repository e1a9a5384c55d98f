/*
 * Edits the connection settings of the first configured device and writes them to
 * DualConnector.xml. On load, the masked inputs get their masks, ConfigManager is reset to
 * defaults, and those values are copied into the controls. Choosing a connection type enables
 * either the port and baud rate lists or the IP address and port boxes. Save checks the IP fields
 * only for Ethernet, copies the controls back into the shared configuration, and exits the
 * application when saving succeeds. IP text is converted between a three-digits-per-octet mask
 * form and a stored "address:port" string.
 */
using System;
using System.Windows.Forms;
using DC.XmlGenerator.Enums;
using DC.XmlGenerator.Infrastructure;
using DC.XmlGenerator.Models;

namespace DC.XmlGenerator.Forms.LiteConfig
{
    public partial class LiteConfigForm : Form
    {
        private const string _configFileName = "DualConnector.xml";
        /// <summary>
        /// This single instance is read when the form loads and written when it saves; OnLoaded
        /// fills it through ResetToDefault before anything reads Devices[0].
        /// </summary>
        private readonly ConfigManager _configManager = new ConfigManager();

        public LiteConfigForm()
        {
            InitializeComponent();
            InitializeControls();
        }

        #region Methods

        #region Initialize controls
        private void InitializePortNumberList()
        {           
            var item = ConnectionType.COM.ToString();
            // The loop runs for indexes 1 to 20, giving the items COM1 through COM20, since the
            // enum name converts to "COM".
            for (int index = 1; index < 21; index++)
            {
                PortNumberComboBox.Items.Add(string.Format("{0}{1}", item, index));
            }
        }

        private void InitializeControls()
        {
            Text = string.Format("{0} {1}", Text, Application.ProductVersion);
            InitializePortNumberList();
            ComboboxHelper.InitializeComboboxFromEnum<ConnectionType>(ConnectionTypeComboBox);
            ComboboxHelper.InitializeComboboxFromEnum<PortBaudrate>(BaudrateComboBox);

            // The IP boxes start disabled; the selection handler enables them only when Ethernet
            // is chosen.
            IpAddressMaskedTextBox.Enabled = false;
            IpPortMaskedTextBox.Enabled = false;
        }
        #endregion

        #region Apply changes
        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            // Only the Ethernet choice needs IP validation, so with COM selected the flow goes
            // straight to building and saving the configuration.
            if (ConnectionTypeComboBox.Text.Equals(ConnectionType.Ethernet.ToString()))
            {
                if (!CheckIpAddress())
                {
                    MessageBox.Show(MessageProvider.Get("IpAddressErrorMessage"), MessageProvider.Get("FormatErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (!CheckIpPort())
                {
                    MessageBox.Show(MessageProvider.Get("IpPortErrorMessage"), MessageProvider.Get("FormatErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            UpdateConfiguration();
            // A true result ends the whole application; a false result leaves the form open with
            // an error message so the user can try again.
            if (_configManager.Save(_configFileName))
            {
                Application.Exit();
                return;
            }

            MessageBox.Show(MessageProvider.Get("GenerationFailedMessage"), MessageProvider.Get("ErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnConnectionTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (ConnectionTypeComboBox.SelectedItem.Equals(ConnectionType.COM))
            {
                PortNumberComboBox.Enabled = true;
                BaudrateComboBox.Enabled = true;

                IpAddressMaskedTextBox.Enabled = false;
                IpAddressMaskedTextBox.Text = string.Empty;

                IpPortMaskedTextBox.Enabled = false;
                IpPortMaskedTextBox.Text = string.Empty;
            }
            else if (ConnectionTypeComboBox.SelectedItem.Equals(ConnectionType.Ethernet))
            {
                PortNumberComboBox.Enabled = false;
                PortNumberComboBox.Text = string.Empty;
                BaudrateComboBox.Enabled = false;
                BaudrateComboBox.Text = string.Empty;

                IpAddressMaskedTextBox.Enabled = true;
                IpPortMaskedTextBox.Enabled = true;
            }
        }

        /// <summary>
        /// Accepts whole numbers from 1 to 365 and returns them as text, so "30" gives "30"; "0",
        /// "400" or "abc" give null.
        /// </summary>
        public string GetCurrentLogClearTime(string logClearTime)
        {
            int value;
            if (int.TryParse(logClearTime, out value))
            {
                if (value > 0 && value <= 365)
                {
                    return value.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Обновление конфигурации сщ данными с формы
        /// </summary>
        private void UpdateConfiguration()
        {
            // This edits only the first device, so the configuration must hold at least one
            // device, which the defaults are expected to supply.
            var device = _configManager.Configuration.Devices[0];
            // Both casts expect an item to be selected in the connection type and baud rate lists.
            device.Connection.Type = ((ComboboxItem<ConnectionType>)ConnectionTypeComboBox.SelectedItem).EnumItem;
            device.Connection.Port = PortNumberComboBox.Text;
            device.Connection.Baudrate = ((ComboboxItem<PortBaudrate>)BaudrateComboBox.SelectedItem).EnumItem;
            string ipAddres = RemoveLeadingNullsFromOctets(IpAddressMaskedTextBox.Text.Replace(" ", string.Empty).Replace(",", "."));
            string ipPort = IpPortMaskedTextBox.Text.TrimStart(' ').TrimStart('0');
            device.Connection.IpAddres = string.Format("{0}:{1}", ipAddres, ipPort);
        }
        #endregion Apply changes
                      
        #region Initialize Form

        /// <summary>
        /// Обновление настроек формы на основе конфигурации
        /// </summary>
        private void UpdateFromConfiguration()
        {
            var device = _configManager.Configuration.Devices[0];
            ConnectionType deviceConnectionType = device.Connection.Type;
            // Changing the selection can raise SelectedIndexChanged, which enables one group of
            // fields and clears the other.
            ComboboxHelper.SelectItem<ConnectionType>(ConnectionTypeComboBox, deviceConnectionType);
            PortNumberComboBox.Text = device.Connection.Port;
            PortBaudrate deviceBaudrate = device.Connection.Baudrate;
            ComboboxHelper.SelectItem<PortBaudrate>(BaudrateComboBox, deviceBaudrate);

            if (!string.IsNullOrEmpty(device.Connection.IpAddres))
            {
                string[] ipAddres = device.Connection.IpAddres.Split(':');
                if (ipAddres.Length != 0)
                {
                    IpAddressMaskedTextBox.Text = AddLeadingNullsFromOctets(ipAddres[0]);
                }
                if (ipAddres.Length > 1)
                {
                    IpPortMaskedTextBox.Text = ipAddres[1];
                }
            }
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // In the mask, 9 is an optional digit and 0 is a required one, so each octet takes one
            // to three digits between literal dots.
            IpAddressMaskedTextBox.Mask = @"990\.990\.990\.990";
            IpAddressMaskedTextBox.PromptChar = '_';
            IpAddressMaskedTextBox.HidePromptOnLeave = true;
            IpAddressMaskedTextBox.ValidatingType = typeof(System.Net.IPAddress);

            // The port mask allows up to five digits, and only the last of them is required.
            IpPortMaskedTextBox.Mask = "99990";
            IpPortMaskedTextBox.PromptChar = '_';
            IpPortMaskedTextBox.HidePromptOnLeave = true;
            InitializeToolTips();

            // The controls are filled from the defaults that ResetToDefault produces, and this
            // happens after the masks are set so that the padded IP text fits them.
            _configManager.ResetToDefault();
            UpdateFromConfiguration();
        }
        #endregion Initialize Form

        #region Adjusting the masked textbox

        private bool CheckIpAddress()
        {
            bool isValidIpAddress = false;

            // Prompt characters are removed before splitting, and exactly four parts are required.
            string[] ipAddressStrings = IpAddressMaskedTextBox.Text.Replace("_", string.Empty).Replace(",", ".").Split('.');

            if (ipAddressStrings.Length != 4)
            {
                
                return isValidIpAddress;
            }

            int index = 0;
            for (; index < ipAddressStrings.Length; index++)
            {
                try
                {
                    // Convert.ToByte throws on an empty part, on non-digits, or on a value above
                    // 255, such as "256". The break then leaves index below 4, so the address is
                    // rejected.
                    Convert.ToByte(ipAddressStrings[index]);
                }
                catch
                {
                    break;
                }
            }

            if (index == ipAddressStrings.Length)
            {
                isValidIpAddress = true;
            }

            return isValidIpAddress;           
        }

        private bool CheckIpPort()
        {
            try
            {
                // int.Parse throws on empty or malformed text, which the catch turns into false;
                // only ports from 1 to 65535 pass.
                int item = int.Parse(IpPortMaskedTextBox.Text);

                if (item > 0 && item < 65536)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        private string RemoveLeadingNullsFromOctets(string src)
        {
            string result = string.Empty;
            string[] ipAddres = src.Split('.');
            for (int i = 0; i < ipAddres.Length; i++)
            {
                if (i != 0)
                {
                    result += ".";
                }

                // "010" becomes "10", and "000" becomes an empty string, which is then set to "0".
                var s = ipAddres[i].TrimStart('0');
                if (s.Equals(string.Empty)) s = "0";

                result += s;
            }
            return result;
        }

        private string AddLeadingNullsFromOctets(string src)
        {
            string result = string.Empty;
            string[] ipAddres = src.Split('.');
            for (int i = 0; i < ipAddres.Length; i++)
            {
                if (i != 0)
                {
                    result += ".";
                }

                int octet = 0;
                string s = string.Empty;

                // When parsing fails, octet keeps the value 0 and becomes "000", while "7" becomes
                // "007".
                int.TryParse(ipAddres[i], out octet);
                s = string.Format("{0:000}", octet);
                if (s.Equals(string.Empty)) s = "000";
                result += s;
            }
            return result;
        }
        #endregion Adjusting the masked textbox
        #endregion

    }
}
