/*
 * Edits a configuration held by a ConfigManager and writes it to an XML file. On the form's Load
 * event, OnLoaded sets the input masks and tooltips, loads plugin assemblies from the executable's
 * directory, then loads the configuration file or falls back to defaults. UpdateFromConfiguration
 * copies the configuration into the controls, and UpdateConfiguration copies the controls back.
 * The save handler calls UpdateConfiguration only after its validation passes. Only the first
 * entry of the configuration's device list is ever read or written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using DualConnector;

using DC.XmlGenerator.Enums;
using DC.XmlGenerator.Infrastructure;

namespace DC.XmlGenerator.Forms.FullConfig
{
	/// <summary>
	/// Full configuration form
	/// </summary>
	public class FullConfigForm : Form
	{
		/// <summary>
		/// LoadFromFile joins this name to the executable's directory before loading, while the
		/// save handler passes it to Save as it stands.
		/// </summary>
		private const string _configFileName = "DualConnector.xml";
		/// <summary>
		/// Written as the device's GUI address whenever the GUI combobox is ON; on load only
		/// whether an address is present is read back, not its value.
		/// </summary>
		private const string _defaultGuiIp = "127.0.0.1:6000";

		/// <summary>
		/// Holds the configuration object that UpdateFromConfiguration reads and
		/// UpdateConfiguration mutates; Load, Save and ResetToDefault all act on it.
		/// </summary>
		private readonly ConfigManager _configManager = new ConfigManager();

		/// <summary>
		/// Plugins keyed by their PluginDescription, filled by LoadPlugins and looked up by the
		/// selected PluginComboBox text; null until the Load event has run.
		/// </summary>
		private Dictionary<string, IPlugin> pluginList;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox PortNumberComboBox;
		private System.Windows.Forms.Label ConnectionTypeLabel;
		private System.Windows.Forms.Label ComportLabel;
		private System.Windows.Forms.ComboBox BaudrateComboBox;
		private System.Windows.Forms.Label BaudrateLabel;
		private System.Windows.Forms.ComboBox ConnectionTypeComboBox;
		private System.Windows.Forms.Label IpAddressLabel;
		private System.Windows.Forms.Label IpPortLabel;
		private System.Windows.Forms.Label SslLabel;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.MaskedTextBox IpAddressMaskedTextBox;
		private System.Windows.Forms.MaskedTextBox IpPortMaskedTextBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label LogLevelLabel;
		private System.Windows.Forms.ComboBox LogTypeComboBox;
		private System.Windows.Forms.Label LogPathLabel;
		private System.Windows.Forms.Label LogTimeLabel;
		private System.Windows.Forms.Label FreeResourcesLabel;
		private System.Windows.Forms.ComboBox FreeResourcesComboBox;
		private System.Windows.Forms.Label ConfirmOperationLabel;
		private System.Windows.Forms.ComboBox ConfirmOperationComboBox;
		private System.Windows.Forms.TextBox LogPathTextBox;
		private System.Windows.Forms.TextBox LogClearTimeTextBox;
		private System.Windows.Forms.Label ThreeAckLabel;
		private System.Windows.Forms.ComboBox Send3AckComboBox;
		private System.Windows.Forms.Label LogTimeHelpLabel;
		private System.Windows.Forms.Button OpenLogFolderButton;
		private System.Windows.Forms.ToolTip ToolTip;
		private System.Windows.Forms.Button LoadButton;
		private System.Windows.Forms.Button DefaultButton;
		private System.Windows.Forms.Label PosGuiLabel;
		private System.Windows.Forms.ComboBox PosGuiCombobox;
		private System.Windows.Forms.CheckBox SslCheckBox;
		private System.Windows.Forms.Label WarningLabel;
		private System.Windows.Forms.ComboBox PluginComboBox;
		private System.Windows.Forms.Button PluginButton;

		public FullConfigForm()
		{
			InitializeComponent();
			// Must follow InitializeComponent because it fills controls that method creates; the
			// title gets the product version appended to the designer text.
			InitializeControls();
		}

		#region Configure

		/// <summary>
		/// Adds COM1 through COM20 as plain strings; the bound 21 is exclusive.
		/// </summary>
		private void InitializePortNumberList()
		{
			string baseValue = ConnectionType.COM.ToString();

			for (int i = 1; i < 21; i++)
			{
				PortNumberComboBox.Items.Add(string.Format("{0}{1}", baseValue, i));
			}
		}

		private void InitializeControls()
		{
			this.Text = string.Format("{0} {1}", this.Text, Application.ProductVersion);

			InitializePortNumberList();

			ComboboxHelper.InitializeComboboxFromEnum<LogType>(LogTypeComboBox);
			ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(FreeResourcesComboBox);
			ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(ConfirmOperationComboBox);
			ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(Send3AckComboBox);
			ComboboxHelper.InitializeComboboxFromEnum<ConnectionType>(ConnectionTypeComboBox);
			ComboboxHelper.InitializeComboboxFromEnum<PortBaudrate>(BaudrateComboBox);
			ComboboxHelper.InitializeComboboxFromEnum<SwitchState>(PosGuiCombobox);

			// The IP fields start disabled; the connection-type handler enables them once Ethernet
			// is selected.
			IpAddressMaskedTextBox.Enabled = false;
			IpPortMaskedTextBox.Enabled = false;
		}

		private void OnCloseButtonClick(object sender, EventArgs e)
		{
			// Application.Exit ends the whole application, not only this form.
			Application.Exit();
		}

		private void OnGenerateButtonClick(object sender, EventArgs e)
		{
			// Compares the displayed text with the enum name, so this check depends on the
			// combobox showing enum names as its text.
			if( ConnectionTypeComboBox.Text.Equals(ConnectionType.Ethernet.ToString()) )
			{
				if (!CheckIpAddress())
				{
					MessageBox.Show(MessageProvider.Get("IpAddressErrorMessage"), MessageProvider.Get("FormatErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				if( !CheckIpPort() )
				{
					MessageBox.Show(MessageProvider.Get("IpPortErrorMessage"), MessageProvider.Get("FormatErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
			}

			// All checks run before UpdateConfiguration, so a rejected save leaves the loaded
			// configuration untouched.
			if(string.IsNullOrEmpty(GetCurrentLogClearTime(LogClearTimeTextBox.Text)))
			{
				MessageBox.Show(MessageProvider.Get("LogClearTimeErrorMessage"), MessageProvider.Get("FormatErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			// Writes the controls into the shared configuration before saving; the Save result
			// only chooses which message is shown.
			UpdateConfiguration();

			if (_configManager.Save(_configFileName))
			{
				MessageBox.Show(MessageProvider.Get("GenerationSuccessMessage"), MessageProvider.Get("SuccessHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(MessageProvider.Get("GenerationFailedMessage"), MessageProvider.Get("ErrorHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Handle connection type state changes
		/// </summary>
		private void OnConnectionTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is compared with a bare enum value, so a branch runs only if the item's
			// Equals matches that value; when neither matches, no control changes.
			if( ConnectionTypeComboBox.SelectedItem.Equals(ConnectionType.COM) )
			{
				PortNumberComboBox.Enabled = true;
				BaudrateComboBox.Enabled = true;

				IpAddressMaskedTextBox.Enabled = false;
				IpAddressMaskedTextBox.Text = string.Empty;
				IpPortMaskedTextBox.Enabled = false;
				IpPortMaskedTextBox.Text = string.Empty;
			}
			else if( ConnectionTypeComboBox.SelectedItem.Equals(ConnectionType.Ethernet) )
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
		/// Retrieve log path key value from form
		/// </summary>
		private string GetLogPath()
		{
			// Null is returned when the box holds exactly the executable's directory, and also
			// when the folder does not exist, since Directory.Exists is false for null or missing
			// paths.
			string res = CompareDirectories(LogPathTextBox.Text) ? null : LogPathTextBox.Text;

			if( ! Directory.Exists(res) )
			{
				res = null;
			}

			return res;
		}

		/// <summary>
		/// Retrieve log clear time key value from form
		/// </summary>
		public string GetCurrentLogClearTime(string logClearTime)
		{
			int value;

			// Accepts whole days from 1 to 365 inclusive; for example "030" parses to 30 and comes
			// back as "30", while "0", "366" or "abc" give null.
			if( int.TryParse(logClearTime, out value) && value > 0 && value <= 365 )
			{
				return value.ToString();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Update configuration from form
		/// </summary>
		private void UpdateConfiguration()
		{
			// Mutates the manager's objects in place; nothing reaches disk until Save is called.
			var config = _configManager.Configuration;

			var logConfig = config.LogConfig;
			// Each cast expects a selected ComboboxItem, so a selection must already exist, either
			// from UpdateFromConfiguration or from the user.
			logConfig.LogType = ((Models.ComboboxItem<LogType>)LogTypeComboBox.SelectedItem).EnumItem;
			logConfig.Path = GetLogPath();
			logConfig.ClearTime = GetCurrentLogClearTime(LogClearTimeTextBox.Text);

			config.FreeResourceAuto = ((Models.ComboboxItem<SwitchState>)FreeResourcesComboBox.SelectedItem).EnumItem;
			config.ConfirmOperation = ((Models.ComboboxItem<SwitchState>)ConfirmOperationComboBox.SelectedItem).EnumItem;
			config.TripleAck = ((Models.ComboboxItem<SwitchState>)Send3AckComboBox.SelectedItem).EnumItem;

			// Only the first device is edited, so the list must hold at least one entry.
			var device = config.Devices[0];

			// ON always creates a fresh GUI config with the default address, replacing any
			// previous one; OFF writes null.
			device.GuiConfig = (PosGuiCombobox.SelectedItem.Equals(SwitchState.ON)) ? new Models.GuiConfigModel() { IpAddres = _defaultGuiIp } : null;

			device.Connection.Type = ((Models.ComboboxItem<ConnectionType>)ConnectionTypeComboBox.SelectedItem).EnumItem;
			device.Connection.Port = PortNumberComboBox.Text;
			device.Connection.Baudrate = ((Models.ComboboxItem<PortBaudrate>)BaudrateComboBox.SelectedItem).EnumItem;

			string ip = RemoveLeadingNullsFromOctets(IpAddressMaskedTextBox.Text.Replace(" ", string.Empty).Replace(",", ".") );
			string port = IpPortMaskedTextBox.Text.TrimStart(new char[]{' '}).TrimStart(new char[]{'0'});
			device.Connection.IpAddres = string.Format("{0}:{1}", ip, port);

			var output = config.Output;
			// SSL is always switched on here; the checkbox chooses SSL3 when checked and TLS
			// otherwise.
			output.SslType = SslCheckBox.Checked ? SslType.SSL3 : SslType.TLS;
			output.Ssl = SwitchState.ON;
		}

		/// <summary>
		/// Update controls from loaded configuration
		/// </summary>
		private void UpdateFromConfiguration()
		{
			// If SelectItem changes the connection type, its change handler clears fields first;
			// the port, baud rate and IP values are written afterwards, so they survive.
			var config = _configManager.Configuration;

			var logConfig = config.LogConfig;
			ComboboxHelper.SelectItem<LogType>(LogTypeComboBox, logConfig.LogType);
			// An empty stored path displays the executable's directory, and GetLogPath maps that
			// directory back to null on save.
			LogPathTextBox.Text = string.IsNullOrEmpty(logConfig.Path) ? GetCurrentDirectory() : logConfig.Path;
			LogClearTimeTextBox.Text = logConfig.ClearTime;

			ComboboxHelper.SelectItem<SwitchState>(FreeResourcesComboBox, config.FreeResourceAuto);
			ComboboxHelper.SelectItem<SwitchState>(ConfirmOperationComboBox, config.ConfirmOperation);
			ComboboxHelper.SelectItem<SwitchState>(Send3AckComboBox, config.TripleAck);

			var device = config.Devices[0];

			ComboboxHelper.SelectItem<ConnectionType>(ConnectionTypeComboBox, device.Connection.Type);
			PortNumberComboBox.Text = device.Connection.Port;
			ComboboxHelper.SelectItem<PortBaudrate>(BaudrateComboBox, device.Connection.Baudrate);

			// GUI shows ON only when a GUI config exists with a non-empty address; the
			// null-conditional covers a missing GuiConfig.
			ComboboxHelper.SelectItem<SwitchState>(PosGuiCombobox, string.IsNullOrEmpty(device.GuiConfig?.IpAddres) ? SwitchState.OFF : SwitchState.ON);

			if( !string.IsNullOrEmpty(device.Connection.IpAddres) )
			{
				string[] address = device.Connection.IpAddres.Split(new char[]{':'});
				if( address.Length > 0 )
				{
					IpAddressMaskedTextBox.Text = AddLeadingNullsFromOctets(address[0]);
				}
				if( address.Length > 1 )
				{
					IpPortMaskedTextBox.Text = address[1];
				}
			}

			var output = config.Output;
			// Checked only when SSL is on with SSL3, which is the inverse of what
			// UpdateConfiguration writes.
			SslCheckBox.Checked = output.Ssl == SwitchState.ON && output.SslType == SslType.SSL3;
		}

		private void OnSslCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			// The warning is visible exactly while the box is checked.
			WarningLabel.Visible = SslCheckBox.Checked;
		}

		/// <summary>
		/// Runs after the constructor has filled the comboboxes, so the loaded configuration can
		/// select items in them; a failed load has already shown its message before defaults are
		/// applied.
		/// </summary>
		private void OnLoaded(object sender, EventArgs e)
		{
			// The dots are escaped: in a mask '.' and '/' stand for the culture's decimal and date
			// separators, which the address check would not split on. It also accepts ','.
			IpAddressMaskedTextBox.Mask = @"990\.990\.990\.990";
			IpAddressMaskedTextBox.PromptChar = '_';
			IpAddressMaskedTextBox.HidePromptOnLeave = true;
			// The mask box parses its text as an IPAddress when validating, but the save handler
			// still checks each octet itself.
			IpAddressMaskedTextBox.ValidatingType = typeof(System.Net.IPAddress);

			// Up to five digits, with only the last one required; the 1 to 65535 range is enforced
			// by CheckIpPort.
			IpPortMaskedTextBox.Mask = "99990"; 
			IpPortMaskedTextBox.PromptChar = '_';
			IpPortMaskedTextBox.HidePromptOnLeave = true;

			InitializeToolTips();

			// Plugins are searched in the executable's directory, not in the working directory.
			LoadPlugins(GetCurrentDirectory());

			if( ! LoadFromFile() )
			{
				_configManager.ResetToDefault();
				UpdateFromConfiguration();
			}
		}

		#endregion

		#region Plugins Support

		/// <summary>
		/// Load plugins
		/// </summary>
		/// <param name="path">Path to directory with plugins</param>
		private void LoadPlugins(string path)
		{
			// Each matching file must contain a type named after the file plus ".DCPlugIn"; for
			// example FooPlugIn.dll needs the type FooPlugIn.DCPlugIn.
			string[] plugins = Directory.GetFiles(path, "*PlugIn.dll");

			// A new dictionary replaces any earlier one on each call.
			pluginList = new Dictionary<string, IPlugin>();

			foreach( string plugin in plugins )
			{
				Type type = null;

				try
				{
					Assembly asm = Assembly.LoadFrom(plugin);

					if( asm != null )
					{
						type = asm.GetType(Path.GetFileNameWithoutExtension(plugin) + ".DCPlugIn");
					}
				}
				catch
				{
					// An assembly that fails to load, or whose type lookup throws, is skipped.
					continue;
				}

				try
				{
					if( type != null )
					{
						IPlugin impl = Activator.CreateInstance(type) as IPlugin;

						if( impl != null )
						{
							try
							{
								// Errors from Initialization are ignored, and the plugin is still
								// added.
								impl.Initialization(new DualConnector.Models.PluginContext());
							}
							catch
							{
							}

							// Add throws on a duplicate description; the outer catch then drops
							// that plugin and the loop goes on.
							pluginList.Add(impl.PluginDescription, impl);
						}
					}
				}
				catch(Exception)
				{
				}
			}

			try
			{
				// The plugin controls become visible only when at least one item was added;
				// otherwise they keep their designer-hidden state.
				if( ComboboxHelper.InitializeComboboxFromPlugin(PluginComboBox, pluginList) > 0 )
				{
					PluginComboBox.Visible = true;
					PluginButton.Visible = true;
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion

		#region Validation

		private bool CheckIpAddress()
		{
			bool match = false;

			string[] octets = IpAddressMaskedTextBox.Text.Replace("_", string.Empty).Replace(",", ".").Split(new char[]{'.'});

			if( octets.Length != 4 )
			{
				return match;
			}

			int i = 0;
			for( ; i < octets.Length; ++i )
			{
				try
				{
					Convert.ToByte(octets[i]);
				}
				catch
				{
					break;
				}
			}

			// i reaches the part count only when every octet parsed as a byte.
			if( i == octets.Length )
			{
				match = true;
			}

			return match;
		}

		private bool CheckIpPort()
		{
			try
			{
				// Empty or non-numeric text throws and falls through to false; "08080" parses to
				// 8080 and passes, while "0" or "70000" fail the range.
				int port = int.Parse(IpPortMaskedTextBox.Text);
				if( port > 0 && port < 65536 )
				{
					return true;
				}
			}
			catch
			{
			}

			return false;
		}

		private string RemoveLeadingNullsFromOctets(string src)
		{
			string res = string.Empty;

			string[] octets = src.Split(new char[] { '.' });

			for( int i = 0; i < octets.Length; ++i )
			{
				if( i != 0 )
				{
					res += ".";
				}

				string value = octets[i].TrimStart(new char[] { '0' } );

				if(value.Equals(string.Empty))
				{
					value = "0";
				}

				res += value;
			}

			return res;
		}

		private string AddLeadingNullsFromOctets(string src)
		{
			string result = string.Empty;

			string[] octets = src.Split(new char[] { '.' });

			for( int i = 0; i < octets.Length; ++i )
			{
				if( i != 0 )
				{
					result += ".";
				}

				int valueAsNumber;

				string value = string.Empty;

				int.TryParse(octets[i], out valueAsNumber );

				value = string.Format("{0:000}", valueAsNumber);

				if( value.Equals(string.Empty) )
				{
					value = "000";
				}

				result += value;
			}

			return result;
		}
		#endregion

		#region Help Methods

		/// <summary>
		/// Directory of the running assembly; it is the base for the config file, the plugin search
		/// and the default log path.
		/// </summary>
		private string GetCurrentDirectory()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Compares two directories. Current directory is used if second argument is omitted.
		/// </summary>
		private bool CompareDirectories(string dir1, string dir2 = null)
		{
			// Plain string equality, so paths that differ in case or trailing separator compare as
			// different.
			if( dir2 == null )
			{
				dir2 = GetCurrentDirectory();
			}

			return dir1 == dir2;
		}
		#endregion

		#region FileOperation

		private void OnOpenLogFolderButtonClick(object sender, EventArgs e)
		{
			using( FolderBrowserDialog dialog = new FolderBrowserDialog() )
			{
				// Browsing starts at the computer root; cancelling or an empty selection leaves
				// the text box unchanged.
				dialog.RootFolder = Environment.SpecialFolder.MyComputer;

				if( dialog.ShowDialog() != DialogResult.OK )
				{
					return;
				}

				try
				{
					if( string.IsNullOrEmpty(dialog.SelectedPath) )
					{
						return;
					}

					LogPathTextBox.Text = dialog.SelectedPath;
				}
				catch(Exception ex)
				{
					MessageBox.Show("Ошибка чтения файла:\n" + ex.Message); 
				}
			}
		}

		private void OnLoadButtonClick(object sender, EventArgs e)
		{
			// LoadFromFile already reports failure with a message, so its result is not used here.
			LoadFromFile();
		}

		private bool LoadFromFile()
		{
			// On success the controls are refreshed; on failure only a message is shown and the
			// controls keep their current values.
			if(_configManager.Load(Path.Combine(GetCurrentDirectory(), _configFileName) ) )
			{
				UpdateFromConfiguration();
				return true;
			}
			else
			{
				MessageBox.Show(MessageProvider.Get("LoadFileFiledMessage"));
				return false;
			}
		}

		#endregion

		private void OnDefaultButtonClick(object sender, EventArgs e)
		{
			// Defaults replace the manager's configuration and are pushed into the controls;
			// nothing is saved until the save button is pressed.
			_configManager.ResetToDefault();
			UpdateFromConfiguration();
		}

		/// <summary>
		/// Show Plugin Settings
		/// </summary>
		private void OnPluginButtonClick(object sender, EventArgs e)
		{
			try
			{
				IPlugin plugin;
				// The selected item's text is the dictionary key; with no selection SelectedItem
				// is null, the exception is swallowed and nothing opens.
				pluginList.TryGetValue(PluginComboBox.SelectedItem.ToString(), out plugin);

				if( plugin != null )
				{
					// The plugin's settings form opens modeless, with this form as its owner.
					plugin.GetConfigForm().Show(this);
				}
			}
			catch( Exception )
			{
			}
		}


		#region Windows Controls Code
		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose( bool disposing )
		{
			// components owns the ToolTip created in InitializeComponent, so disposing the
			// container releases it too.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Creates and positions the controls and wires the handlers; the save button calls
		/// OnGenerateButtonClick and the form's Load event calls OnLoaded.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PortNumberComboBox = new System.Windows.Forms.ComboBox();
			this.ConnectionTypeLabel = new System.Windows.Forms.Label();
			this.ComportLabel = new System.Windows.Forms.Label();
			this.BaudrateComboBox = new System.Windows.Forms.ComboBox();
			this.BaudrateLabel = new System.Windows.Forms.Label();
			this.ConnectionTypeComboBox = new System.Windows.Forms.ComboBox();
			this.IpAddressLabel = new System.Windows.Forms.Label();
			this.IpPortLabel = new System.Windows.Forms.Label();
			this.SslLabel = new System.Windows.Forms.Label();
			this.CloseButton = new System.Windows.Forms.Button();
			this.SaveButton = new System.Windows.Forms.Button();
			this.IpAddressMaskedTextBox = new System.Windows.Forms.MaskedTextBox();
			this.IpPortMaskedTextBox = new System.Windows.Forms.MaskedTextBox();
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SslCheckBox = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.LogLevelLabel = new System.Windows.Forms.Label();
			this.LogTypeComboBox = new System.Windows.Forms.ComboBox();
			this.LogPathLabel = new System.Windows.Forms.Label();
			this.LogTimeLabel = new System.Windows.Forms.Label();
			this.FreeResourcesLabel = new System.Windows.Forms.Label();
			this.FreeResourcesComboBox = new System.Windows.Forms.ComboBox();
			this.ConfirmOperationLabel = new System.Windows.Forms.Label();
			this.ConfirmOperationComboBox = new System.Windows.Forms.ComboBox();
			this.LogPathTextBox = new System.Windows.Forms.TextBox();
			this.LogClearTimeTextBox = new System.Windows.Forms.TextBox();
			this.ThreeAckLabel = new System.Windows.Forms.Label();
			this.Send3AckComboBox = new System.Windows.Forms.ComboBox();
			this.LogTimeHelpLabel = new System.Windows.Forms.Label();
			this.OpenLogFolderButton = new System.Windows.Forms.Button();
			this.LoadButton = new System.Windows.Forms.Button();
			this.DefaultButton = new System.Windows.Forms.Button();
			this.PosGuiLabel = new System.Windows.Forms.Label();
			this.PosGuiCombobox = new System.Windows.Forms.ComboBox();
			this.WarningLabel = new System.Windows.Forms.Label();
			this.PluginComboBox = new System.Windows.Forms.ComboBox();
			this.PluginButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// PortNumberComboBox
			// 
			this.PortNumberComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PortNumberComboBox.FormattingEnabled = true;
			this.PortNumberComboBox.Location = new System.Drawing.Point(173, 267);
			this.PortNumberComboBox.Name = "PortNumberComboBox";
			this.PortNumberComboBox.Size = new System.Drawing.Size(243, 21);
			this.PortNumberComboBox.TabIndex = 10;
			// 
			// ConnectionTypeLabel
			// 
			this.ConnectionTypeLabel.AutoSize = true;
			this.ConnectionTypeLabel.Location = new System.Drawing.Point(9, 243);
			this.ConnectionTypeLabel.Name = "ConnectionTypeLabel";
			this.ConnectionTypeLabel.Size = new System.Drawing.Size(89, 13);
			this.ConnectionTypeLabel.TabIndex = 2;
			this.ConnectionTypeLabel.Text = "Тип соединения";
			// 
			// ComportLabel
			// 
			this.ComportLabel.AutoSize = true;
			this.ComportLabel.Location = new System.Drawing.Point(9, 270);
			this.ComportLabel.Name = "ComportLabel";
			this.ComportLabel.Size = new System.Drawing.Size(73, 13);
			this.ComportLabel.TabIndex = 3;
			this.ComportLabel.Text = "Номер порта";
			// 
			// BaudrateComboBox
			// 
			this.BaudrateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BaudrateComboBox.FormattingEnabled = true;
			this.BaudrateComboBox.Location = new System.Drawing.Point(173, 294);
			this.BaudrateComboBox.Name = "BaudrateComboBox";
			this.BaudrateComboBox.Size = new System.Drawing.Size(243, 21);
			this.BaudrateComboBox.TabIndex = 11;
			// 
			// BaudrateLabel
			// 
			this.BaudrateLabel.AutoSize = true;
			this.BaudrateLabel.Location = new System.Drawing.Point(9, 297);
			this.BaudrateLabel.Name = "BaudrateLabel";
			this.BaudrateLabel.Size = new System.Drawing.Size(55, 13);
			this.BaudrateLabel.TabIndex = 5;
			this.BaudrateLabel.Text = "Скорость";
			// 
			// ConnectionTypeComboBox
			// 
			this.ConnectionTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ConnectionTypeComboBox.FormattingEnabled = true;
			this.ConnectionTypeComboBox.Location = new System.Drawing.Point(173, 240);
			this.ConnectionTypeComboBox.Name = "ConnectionTypeComboBox";
			this.ConnectionTypeComboBox.Size = new System.Drawing.Size(243, 21);
			this.ConnectionTypeComboBox.TabIndex = 9;
			this.ConnectionTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnConnectionTypeComboBoxSelectedIndexChanged);
			// 
			// IpAddressLabel
			// 
			this.IpAddressLabel.AutoSize = true;
			this.IpAddressLabel.Location = new System.Drawing.Point(9, 324);
			this.IpAddressLabel.Name = "IpAddressLabel";
			this.IpAddressLabel.Size = new System.Drawing.Size(50, 13);
			this.IpAddressLabel.TabIndex = 7;
			this.IpAddressLabel.Text = "IP адрес";
			// 
			// IpPortLabel
			// 
			this.IpPortLabel.AutoSize = true;
			this.IpPortLabel.Location = new System.Drawing.Point(9, 350);
			this.IpPortLabel.Name = "IpPortLabel";
			this.IpPortLabel.Size = new System.Drawing.Size(32, 13);
			this.IpPortLabel.TabIndex = 9;
			this.IpPortLabel.Text = "Порт";
			// 
			// SslLabel
			// 
			this.SslLabel.Location = new System.Drawing.Point(9, 382);
			this.SslLabel.Name = "SslLabel";
			this.SslLabel.Size = new System.Drawing.Size(139, 14);
			this.SslLabel.TabIndex = 0;
			this.SslLabel.Text = "Использовать SSL3";
			// 
			// CloseButton
			// 
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.CloseButton.Location = new System.Drawing.Point(338, 490);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(84, 32);
			this.CloseButton.TabIndex = 19;
			this.CloseButton.Text = "Выйти";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.OnCloseButtonClick);
			// 
			// SaveButton
			// 
			this.SaveButton.Location = new System.Drawing.Point(211, 490);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Size = new System.Drawing.Size(86, 32);
			this.SaveButton.TabIndex = 18;
			this.SaveButton.Text = "Сохранить";
			this.SaveButton.UseVisualStyleBackColor = true;
			this.SaveButton.Click += new System.EventHandler(this.OnGenerateButtonClick);
			// 
			// IpAddressMaskedTextBox
			// 
			this.IpAddressMaskedTextBox.Location = new System.Drawing.Point(173, 321);
			this.IpAddressMaskedTextBox.Name = "IpAddressMaskedTextBox";
			this.IpAddressMaskedTextBox.Size = new System.Drawing.Size(114, 20);
			this.IpAddressMaskedTextBox.TabIndex = 12;
			// 
			// IpPortMaskedTextBox
			// 
			this.IpPortMaskedTextBox.Location = new System.Drawing.Point(173, 347);
			this.IpPortMaskedTextBox.Name = "IpPortMaskedTextBox";
			this.IpPortMaskedTextBox.Size = new System.Drawing.Size(114, 20);
			this.IpPortMaskedTextBox.TabIndex = 13;
			// 
			// SslCheckBox
			// 
			this.SslCheckBox.Location = new System.Drawing.Point(173, 382);
			this.SslCheckBox.Name = "SslCheckBox";
			this.SslCheckBox.Size = new System.Drawing.Size(15, 14);
			this.SslCheckBox.TabIndex = 14;
			this.ToolTip.SetToolTip(this.SslCheckBox, "Не требуется включать при схеме подключения \"Касса-Пинпад-Хост\"!");
			this.SslCheckBox.UseVisualStyleBackColor = true;
			this.SslCheckBox.CheckedChanged += new System.EventHandler(this.OnSslCheckBoxCheckedChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(240, 381);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(176, 13);
			this.label7.TabIndex = 14;
			this.label7.Text = "Используется только при работе";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(241, 399);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(121, 13);
			this.label8.TabIndex = 15;
			this.label8.Text = "SSL с участием кассы";
			// 
			// LogLevelLabel
			// 
			this.LogLevelLabel.AutoSize = true;
			this.LogLevelLabel.Location = new System.Drawing.Point(9, 21);
			this.LogLevelLabel.Name = "LogLevelLabel";
			this.LogLevelLabel.Size = new System.Drawing.Size(77, 13);
			this.LogLevelLabel.TabIndex = 19;
			this.LogLevelLabel.Text = "Уровень лога";
			// 
			// LogTypeComboBox
			// 
			this.LogTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.LogTypeComboBox.FormattingEnabled = true;
			this.LogTypeComboBox.Location = new System.Drawing.Point(173, 18);
			this.LogTypeComboBox.Name = "LogTypeComboBox";
			this.LogTypeComboBox.Size = new System.Drawing.Size(243, 21);
			this.LogTypeComboBox.TabIndex = 1;
			// 
			// LogPathLabel
			// 
			this.LogPathLabel.AutoSize = true;
			this.LogPathLabel.Location = new System.Drawing.Point(9, 49);
			this.LogPathLabel.Name = "LogPathLabel";
			this.LogPathLabel.Size = new System.Drawing.Size(113, 13);
			this.LogPathLabel.TabIndex = 21;
			this.LogPathLabel.Text = "Путь хранения логов";
			// 
			// LogTimeLabel
			// 
			this.LogTimeLabel.AutoSize = true;
			this.LogTimeLabel.Location = new System.Drawing.Point(9, 76);
			this.LogTimeLabel.Name = "LogTimeLabel";
			this.LogTimeLabel.Size = new System.Drawing.Size(122, 13);
			this.LogTimeLabel.TabIndex = 23;
			this.LogTimeLabel.Text = "Время хранения логов";
			// 
			// FreeResourcesLabel
			// 
			this.FreeResourcesLabel.AutoSize = true;
			this.FreeResourcesLabel.Location = new System.Drawing.Point(9, 117);
			this.FreeResourcesLabel.Name = "FreeResourcesLabel";
			this.FreeResourcesLabel.Size = new System.Drawing.Size(99, 13);
			this.FreeResourcesLabel.TabIndex = 25;
			this.FreeResourcesLabel.Text = "Очистка ресурсов";
			// 
			// FreeResourcesComboBox
			// 
			this.FreeResourcesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.FreeResourcesComboBox.FormattingEnabled = true;
			this.FreeResourcesComboBox.Location = new System.Drawing.Point(173, 114);
			this.FreeResourcesComboBox.Name = "FreeResourcesComboBox";
			this.FreeResourcesComboBox.Size = new System.Drawing.Size(243, 21);
			this.FreeResourcesComboBox.TabIndex = 5;
			// 
			// ConfirmOperationLabel
			// 
			this.ConfirmOperationLabel.AutoSize = true;
			this.ConfirmOperationLabel.Location = new System.Drawing.Point(9, 144);
			this.ConfirmOperationLabel.Name = "ConfirmOperationLabel";
			this.ConfirmOperationLabel.Size = new System.Drawing.Size(139, 13);
			this.ConfirmOperationLabel.TabIndex = 27;
			this.ConfirmOperationLabel.Text = "Подтверждение операции";
			// 
			// ConfirmOperationComboBox
			// 
			this.ConfirmOperationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ConfirmOperationComboBox.FormattingEnabled = true;
			this.ConfirmOperationComboBox.Location = new System.Drawing.Point(173, 141);
			this.ConfirmOperationComboBox.Name = "ConfirmOperationComboBox";
			this.ConfirmOperationComboBox.Size = new System.Drawing.Size(243, 21);
			this.ConfirmOperationComboBox.TabIndex = 6;
			// 
			// LogPathTextBox
			// 
			this.LogPathTextBox.Location = new System.Drawing.Point(173, 46);
			this.LogPathTextBox.Name = "LogPathTextBox";
			this.LogPathTextBox.Size = new System.Drawing.Size(213, 20);
			this.LogPathTextBox.TabIndex = 2;
			// 
			// LogClearTimeTextBox
			// 
			this.LogClearTimeTextBox.Location = new System.Drawing.Point(173, 73);
			this.LogClearTimeTextBox.Name = "LogClearTimeTextBox";
			this.LogClearTimeTextBox.Size = new System.Drawing.Size(243, 20);
			this.LogClearTimeTextBox.TabIndex = 4;
			// 
			// ThreeAckLabel
			// 
			this.ThreeAckLabel.AutoSize = true;
			this.ThreeAckLabel.Location = new System.Drawing.Point(9, 198);
			this.ThreeAckLabel.Name = "ThreeAckLabel";
			this.ThreeAckLabel.Size = new System.Drawing.Size(86, 13);
			this.ThreeAckLabel.TabIndex = 30;
			this.ThreeAckLabel.Text = "Отправка 3 ack";
			// 
			// Send3AckComboBox
			// 
			this.Send3AckComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Send3AckComboBox.FormattingEnabled = true;
			this.Send3AckComboBox.Location = new System.Drawing.Point(173, 195);
			this.Send3AckComboBox.Name = "Send3AckComboBox";
			this.Send3AckComboBox.Size = new System.Drawing.Size(243, 21);
			this.Send3AckComboBox.TabIndex = 8;
			// 
			// LogTimeHelpLabel
			// 
			this.LogTimeHelpLabel.AutoSize = true;
			this.LogTimeHelpLabel.Location = new System.Drawing.Point(9, 89);
			this.LogTimeHelpLabel.Name = "LogTimeHelpLabel";
			this.LogTimeHelpLabel.Size = new System.Drawing.Size(73, 13);
			this.LogTimeHelpLabel.TabIndex = 32;
			this.LogTimeHelpLabel.Text = "(1 - 365 дней)";
			// 
			// OpenLogFolderButton
			// 
			this.OpenLogFolderButton.Location = new System.Drawing.Point(392, 46);
			this.OpenLogFolderButton.Name = "OpenLogFolderButton";
			this.OpenLogFolderButton.Size = new System.Drawing.Size(24, 20);
			this.OpenLogFolderButton.TabIndex = 3;
			this.OpenLogFolderButton.Text = "...";
			this.OpenLogFolderButton.UseVisualStyleBackColor = true;
			this.OpenLogFolderButton.Click += new System.EventHandler(this.OnOpenLogFolderButtonClick);
			// 
			// LoadButton
			// 
			this.LoadButton.Location = new System.Drawing.Point(12, 490);
			this.LoadButton.Name = "LoadButton";
			this.LoadButton.Size = new System.Drawing.Size(86, 32);
			this.LoadButton.TabIndex = 16;
			this.LoadButton.Text = "Загрузить";
			this.LoadButton.UseVisualStyleBackColor = true;
			this.LoadButton.Click += new System.EventHandler(this.OnLoadButtonClick);
			// 
			// DefaultButton
			// 
			this.DefaultButton.Location = new System.Drawing.Point(104, 490);
			this.DefaultButton.Name = "DefaultButton";
			this.DefaultButton.Size = new System.Drawing.Size(101, 32);
			this.DefaultButton.TabIndex = 17;
			this.DefaultButton.Text = "По умолчанию";
			this.DefaultButton.UseVisualStyleBackColor = true;
			this.DefaultButton.Click += new System.EventHandler(this.OnDefaultButtonClick);
			// 
			// PosGuiLabel
			// 
			this.PosGuiLabel.Location = new System.Drawing.Point(9, 171);
			this.PosGuiLabel.Name = "PosGuiLabel";
			this.PosGuiLabel.Size = new System.Drawing.Size(155, 14);
			this.PosGuiLabel.TabIndex = 36;
			this.PosGuiLabel.Text = "Использование DC PosGUI";
			// 
			// PosGuiCombobox
			// 
			this.PosGuiCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PosGuiCombobox.FormattingEnabled = true;
			this.PosGuiCombobox.Location = new System.Drawing.Point(173, 168);
			this.PosGuiCombobox.Name = "PosGuiCombobox";
			this.PosGuiCombobox.Size = new System.Drawing.Size(243, 21);
			this.PosGuiCombobox.TabIndex = 7;
			// 
			// WarningLabel
			// 
			this.WarningLabel.ForeColor = System.Drawing.Color.Red;
			this.WarningLabel.Location = new System.Drawing.Point(12, 427);
			this.WarningLabel.Name = "WarningLabel";
			this.WarningLabel.Size = new System.Drawing.Size(404, 15);
			this.WarningLabel.TabIndex = 40;
			this.WarningLabel.Text = "Необходима настройка терминала  на работу SSL c участием кассы";
			this.WarningLabel.Visible = false;
			// 
			// PluginComboBox
			// 
			this.PluginComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PluginComboBox.FormattingEnabled = true;
			this.PluginComboBox.Location = new System.Drawing.Point(13, 454);
			this.PluginComboBox.Name = "PluginComboBox";
			this.PluginComboBox.Size = new System.Drawing.Size(284, 21);
			this.PluginComboBox.TabIndex = 37;
			this.PluginComboBox.Visible = false;
			// 
			// PluginButton
			// 
			this.PluginButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PluginButton.Location = new System.Drawing.Point(338, 454);
			this.PluginButton.Name = "PluginButton";
			this.PluginButton.Size = new System.Drawing.Size(84, 21);
			this.PluginButton.TabIndex = 38;
			this.PluginButton.Text = "...";
			this.PluginButton.UseVisualStyleBackColor = true;
			this.PluginButton.Visible = false;
			this.PluginButton.Click += new System.EventHandler(this.OnPluginButtonClick);
			// 
			// FullConfigForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(434, 532);
			this.Controls.Add(this.WarningLabel);
			this.Controls.Add(this.PluginButton);
			this.Controls.Add(this.PluginComboBox);
			this.Controls.Add(this.PosGuiCombobox);
			this.Controls.Add(this.PosGuiLabel);
			this.Controls.Add(this.DefaultButton);
			this.Controls.Add(this.LoadButton);
			this.Controls.Add(this.OpenLogFolderButton);
			this.Controls.Add(this.LogTimeHelpLabel);
			this.Controls.Add(this.Send3AckComboBox);
			this.Controls.Add(this.ThreeAckLabel);
			this.Controls.Add(this.LogClearTimeTextBox);
			this.Controls.Add(this.LogPathTextBox);
			this.Controls.Add(this.ConfirmOperationLabel);
			this.Controls.Add(this.ConfirmOperationComboBox);
			this.Controls.Add(this.FreeResourcesLabel);
			this.Controls.Add(this.FreeResourcesComboBox);
			this.Controls.Add(this.LogTimeLabel);
			this.Controls.Add(this.LogPathLabel);
			this.Controls.Add(this.LogLevelLabel);
			this.Controls.Add(this.LogTypeComboBox);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.IpPortMaskedTextBox);
			this.Controls.Add(this.IpAddressMaskedTextBox);
			this.Controls.Add(this.SaveButton);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.SslLabel);
			this.Controls.Add(this.SslCheckBox);
			this.Controls.Add(this.IpPortLabel);
			this.Controls.Add(this.IpAddressLabel);
			this.Controls.Add(this.BaudrateLabel);
			this.Controls.Add(this.BaudrateComboBox);
			this.Controls.Add(this.ComportLabel);
			this.Controls.Add(this.ConnectionTypeLabel);
			this.Controls.Add(this.PortNumberComboBox);
			this.Controls.Add(this.ConnectionTypeComboBox);
			this.MaximizeBox = false;
			this.Name = "FullConfigForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "XML Generator";
			this.Load += new System.EventHandler(this.OnLoaded);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion

		/// <summary>
		/// Tooltips appear after 300 ms, stay up to ten seconds and show even while the form is
		/// inactive; texts come from MessageProvider by key, and the time tooltip is attached to
		/// both time labels.
		/// </summary>
		private void InitializeToolTips()
		{
			ToolTip.AutoPopDelay = 10000;
			ToolTip.InitialDelay = 300;
			ToolTip.ReshowDelay = 300;
			ToolTip.ShowAlways = true;

			ToolTip.SetToolTip(LogLevelLabel, MessageProvider.Get("LogLevelToolTip"));
			ToolTip.SetToolTip(LogPathLabel, MessageProvider.Get("LogPathToolTip"));
			ToolTip.SetToolTip(LogTimeLabel, MessageProvider.Get("LogTimeToolTip"));
			ToolTip.SetToolTip(LogTimeHelpLabel, MessageProvider.Get("LogTimeToolTip"));
			ToolTip.SetToolTip(FreeResourcesLabel, MessageProvider.Get("FreeResourcesToolTip"));
			ToolTip.SetToolTip(ConfirmOperationLabel, MessageProvider.Get("ConfirmOperationToolTip"));
			ToolTip.SetToolTip(ThreeAckLabel, MessageProvider.Get("ThreeAckToolTip"));
			ToolTip.SetToolTip(ConnectionTypeLabel, MessageProvider.Get("ConnectionTypeToolTip"));
			ToolTip.SetToolTip(ComportLabel, MessageProvider.Get("ComportToolTip"));
			ToolTip.SetToolTip(BaudrateLabel, MessageProvider.Get("BaudrateToolTip"));
			ToolTip.SetToolTip(IpAddressLabel, MessageProvider.Get("IpAddressToolTip"));
			ToolTip.SetToolTip(IpPortLabel, MessageProvider.Get("IpPortToolTip"));
			ToolTip.SetToolTip(SslLabel, MessageProvider.Get("SslToolTip"));
			ToolTip.SetToolTip(CloseButton, MessageProvider.Get("CloseButtonToolTip"));
			ToolTip.SetToolTip(DefaultButton, MessageProvider.Get("DefaultButtonToolTip"));
			ToolTip.SetToolTip(LoadButton, MessageProvider.Get("LoadButtonToolTip"));
			ToolTip.SetToolTip(SaveButton, MessageProvider.Get("SaveButtonToolTip"));
			ToolTip.SetToolTip(PosGuiLabel, MessageProvider.Get("PosGuiLabelToolTip"));
		}
	}
}
