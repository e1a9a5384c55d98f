/*
 * Builds a two-column WinForms table holding a connector drop-down, a Plus checkbox and four
 * free-text boxes. Their current values are exposed through read-only properties that the hosting
 * page reads. Any edit to any of these controls raises the single InformationChanged event, so a
 * listener need not watch each control separately.
 */
using System;
using System.Windows.Forms;
using WpfCommonInstaller.Infrastructure.IKR.Connectors;

namespace WpfCommonInstaller.Views
{
    /// <summary>
    /// The integration check's form (WinForms, hosted by IkrPage): which connector the cash register
    /// works with and how it is connected.
    /// </summary>
    public class IkrFormControl : UserControl
    {
        private readonly ComboBox _connector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
        private readonly CheckBox _plus = new CheckBox { Text = "SmartConnector Plus", AutoSize = true };
        private readonly TextBox _version = new TextBox { Width = 250 };
        private readonly TextBox _scheme = new TextBox { Width = 250 };
        private readonly TextBox _type = new TextBox { Width = 250 };
        private readonly TextBox _info = new TextBox { Width = 250 };

        public event EventHandler InformationChanged = (s, e) => { };

        public IkrFormControl()
        {
            // With two columns, each AddRow pair of label and control fills one row; the checkbox
            // gets an empty label so that it stays in the control column.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            // The items follow ConnectorsId: index 0 is Unknown.
            _connector.Items.AddRange(new object[] { "Не определён", "DualConnector", "SmartConnector", "SmartConnector 1.3.16" });
            AddRow(layout, "Коннектор", _connector);
            AddRow(layout, "", _plus);
            AddRow(layout, "Версия коннектора", _version);
            AddRow(layout, "Схема подключения", _scheme);
            AddRow(layout, "Тип подключения", _type);
            AddRow(layout, "Дополнительно", _info);
            Controls.Add(layout);

            // The initial selection is set before the handlers are attached, so building the form
            // raises no InformationChanged.
            _connector.SelectedIndex = 0;
            // Set only here, so it is true on every constructed control.
            Initialized = true;

            _connector.SelectedIndexChanged += OnChanged;
            _plus.CheckedChanged += OnChanged;
            foreach (var box in new[] { _version, _scheme, _type, _info })
                box.TextChanged += OnChanged;
        }

        public bool Initialized { get; }

        /// <summary>
        /// The cast depends on the item order matching the enum; for example, index 3 gives
        /// SmartConnector_1_3_16.
        /// </summary>
        public ConnectorsId ConnectorsId => (ConnectorsId)_connector.SelectedIndex;

        /// <summary>
        /// Checked maps to SmartConnectorPlus and unchecked to None, whatever connector is
        /// selected.
        /// </summary>
        public ConnectorsAdditionId ConnectorsAdditionId => _plus.Checked ? ConnectorsAdditionId.SmartConnectorPlus : ConnectorsAdditionId.None;

        public string CurrentConnectorVersion => _version.Text;

        public string CurrentConnectionsScheme => _scheme.Text;

        public string CurrentConnectionsType => _type.Text;

        public string CurrentAdditionalInfo => _info.Text;

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true });
            layout.Controls.Add(control);
        }

        private void OnChanged(object sender, EventArgs e)
        {
            InformationChanged(this, EventArgs.Empty);
        }
    }
}
