using System;
using System.ComponentModel;
using System.Windows.Forms;
using DC.XmlGenerator.Infrastructure;


namespace DC.XmlGenerator.Forms.LiteConfig
{
    partial class LiteConfigForm
    {
        private IContainer components = null;
        private ComboBox PortNumberComboBox;
        private Label ConnectionTypeLabel;
        private Label ComportLabel;
        private ComboBox BaudrateComboBox;
        private Label BaudrateLabel;
        private ComboBox ConnectionTypeComboBox;
        private Label IpAddressLabel;
        private Label IpPortLabel;
        private Button SaveButton;
        private MaskedTextBox IpAddressMaskedTextBox;
        private MaskedTextBox IpPortMaskedTextBox;
        private ToolTip ToolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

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
            this.SaveButton = new System.Windows.Forms.Button();
            this.IpAddressMaskedTextBox = new System.Windows.Forms.MaskedTextBox();
            this.IpPortMaskedTextBox = new System.Windows.Forms.MaskedTextBox();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // PortNumberComboBox
            // 
            this.PortNumberComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PortNumberComboBox.FormattingEnabled = true;
            this.PortNumberComboBox.Location = new System.Drawing.Point(179, 39);
            this.PortNumberComboBox.Name = "PortNumberComboBox";
            this.PortNumberComboBox.Size = new System.Drawing.Size(243, 21);
            this.PortNumberComboBox.TabIndex = 2;
            // 
            // ConnectionTypeLabel
            // 
            this.ConnectionTypeLabel.AutoSize = true;
            this.ConnectionTypeLabel.Location = new System.Drawing.Point(15, 15);
            this.ConnectionTypeLabel.Name = "ConnectionTypeLabel";
            this.ConnectionTypeLabel.Size = new System.Drawing.Size(89, 13);
            this.ConnectionTypeLabel.TabIndex = 2;
            this.ConnectionTypeLabel.Text = "Тип соединения";
            // 
            // ComportLabel
            // 
            this.ComportLabel.AutoSize = true;
            this.ComportLabel.Location = new System.Drawing.Point(15, 42);
            this.ComportLabel.Name = "ComportLabel";
            this.ComportLabel.Size = new System.Drawing.Size(73, 13);
            this.ComportLabel.TabIndex = 3;
            this.ComportLabel.Text = "Номер порта";
            // 
            // BaudrateComboBox
            // 
            this.BaudrateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BaudrateComboBox.FormattingEnabled = true;
            this.BaudrateComboBox.Location = new System.Drawing.Point(179, 66);
            this.BaudrateComboBox.Name = "BaudrateComboBox";
            this.BaudrateComboBox.Size = new System.Drawing.Size(243, 21);
            this.BaudrateComboBox.TabIndex = 3;
            // 
            // BaudrateLabel
            // 
            this.BaudrateLabel.AutoSize = true;
            this.BaudrateLabel.Location = new System.Drawing.Point(15, 69);
            this.BaudrateLabel.Name = "BaudrateLabel";
            this.BaudrateLabel.Size = new System.Drawing.Size(55, 13);
            this.BaudrateLabel.TabIndex = 5;
            this.BaudrateLabel.Text = "Скорость";
            // 
            // ConnectionTypeComboBox
            // 
            this.ConnectionTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConnectionTypeComboBox.FormattingEnabled = true;
            this.ConnectionTypeComboBox.Location = new System.Drawing.Point(179, 12);
            this.ConnectionTypeComboBox.Name = "ConnectionTypeComboBox";
            this.ConnectionTypeComboBox.Size = new System.Drawing.Size(243, 21);
            this.ConnectionTypeComboBox.TabIndex = 1;
            this.ConnectionTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnConnectionTypeComboBoxSelectedIndexChanged);
            // 
            // IpAddressLabel
            // 
            this.IpAddressLabel.AutoSize = true;
            this.IpAddressLabel.Location = new System.Drawing.Point(15, 96);
            this.IpAddressLabel.Name = "IpAddressLabel";
            this.IpAddressLabel.Size = new System.Drawing.Size(50, 13);
            this.IpAddressLabel.TabIndex = 7;
            this.IpAddressLabel.Text = "IP адрес";
            // 
            // IpPortLabel
            // 
            this.IpPortLabel.AutoSize = true;
            this.IpPortLabel.Location = new System.Drawing.Point(15, 122);
            this.IpPortLabel.Name = "IpPortLabel";
            this.IpPortLabel.Size = new System.Drawing.Size(32, 13);
            this.IpPortLabel.TabIndex = 9;
            this.IpPortLabel.Text = "Порт";
            // 
            // SaveButton
            // 
            this.SaveButton.Location = new System.Drawing.Point(336, 151);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(86, 32);
            this.SaveButton.TabIndex = 6;
            this.SaveButton.Text = "Сохранить";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.OnSaveButtonClick);
            // 
            // IpAddressMaskedTextBox
            // 
            this.IpAddressMaskedTextBox.Location = new System.Drawing.Point(179, 93);
            this.IpAddressMaskedTextBox.Name = "IpAddressMaskedTextBox";
            this.IpAddressMaskedTextBox.Size = new System.Drawing.Size(114, 20);
            this.IpAddressMaskedTextBox.TabIndex = 4;
            // 
            // IpPortMaskedTextBox
            // 
            this.IpPortMaskedTextBox.Location = new System.Drawing.Point(179, 119);
            this.IpPortMaskedTextBox.Name = "IpPortMaskedTextBox";
            this.IpPortMaskedTextBox.Size = new System.Drawing.Size(114, 20);
            this.IpPortMaskedTextBox.TabIndex = 5;
            // 
            // LiteConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(434, 195);
            this.Controls.Add(this.IpPortMaskedTextBox);
            this.Controls.Add(this.IpAddressMaskedTextBox);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.IpPortLabel);
            this.Controls.Add(this.IpAddressLabel);
            this.Controls.Add(this.BaudrateLabel);
            this.Controls.Add(this.BaudrateComboBox);
            this.Controls.Add(this.ComportLabel);
            this.Controls.Add(this.ConnectionTypeLabel);
            this.Controls.Add(this.PortNumberComboBox);
            this.Controls.Add(this.ConnectionTypeComboBox);
            this.MaximizeBox = false;
            this.Name = "LiteConfigForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "XML Generator";
            this.Load += new System.EventHandler(this.OnLoaded);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Initialize ToolTips
        private void InitializeToolTips()
        {
            ToolTip.AutoPopDelay = 10000;
            ToolTip.InitialDelay = 300;
            ToolTip.ReshowDelay = 300;
            ToolTip.ShowAlways = true;

            ToolTip.SetToolTip(ConnectionTypeLabel, MessageProvider.Get("ConnectionTypeToolTip"));
            ToolTip.SetToolTip(ComportLabel, MessageProvider.Get("ComportToolTip"));       
            ToolTip.SetToolTip(BaudrateLabel, MessageProvider.Get("BaudrateToolTip"));            
            ToolTip.SetToolTip(IpAddressLabel, MessageProvider.Get("IpAddressToolTip"));
            ToolTip.SetToolTip(IpPortLabel, MessageProvider.Get("IpPortToolTip"));
            
        }
        #endregion Initialize ToolTips
    }
}
