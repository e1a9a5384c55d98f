using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EmailPlugIn.Forms
{
    partial class ConfigForm
    {
        private IContainer components = null;

        private Button TestButton;
        private Button SaveButton;
        private Label PasswordLabel;
        private Label UserLabel;
        private Label SMTPPortLabel;
        private Label SMTPServLabel;
        private Label EmailSenderLabel;
        private Label SubjectLabel;
        private TextBox PasswordTextBox;
        private TextBox UserTextBox;
        private MaskedTextBox SMTPPortTextBox;
        private TextBox SMTPServTextBox;
        private TextBox EmailSenderTextBox;
        private TextBox SubjectTextBox;
        private ComboBox EventsComboBox;
        private Label EventLabel;
        private RadioButton ZipRadioButton;
        private RadioButton LogRadioButton;
        private CheckBox DeleteLogСheckBox;
        private Label FormatLabel;
        private TextBox EmailTextBox;
        private Label EmailLabel;
        private Button CloseButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            TestButton = new Button();
            SaveButton = new Button();
            PasswordLabel = new Label();
            UserLabel = new Label();
            SMTPPortLabel = new Label();
            SMTPServLabel = new Label();
            EmailSenderLabel = new Label();
            SubjectLabel = new Label();
            PasswordTextBox = new TextBox();
            UserTextBox = new TextBox();
            SMTPPortTextBox = new MaskedTextBox();
            SMTPServTextBox = new TextBox();
            EmailSenderTextBox = new TextBox();
            SubjectTextBox = new TextBox();
            EventsComboBox = new ComboBox();
            EventLabel = new Label();
            ZipRadioButton = new RadioButton();
            LogRadioButton = new RadioButton();
            DeleteLogСheckBox = new CheckBox();
            FormatLabel = new Label();
            EmailTextBox = new TextBox();
            EmailLabel = new Label();
            CloseButton = new Button();
            SuspendLayout();
            // 
            // TestButton
            // 
            TestButton.Location = new System.Drawing.Point(12, 491);
            TestButton.Name = "TestButton";
            TestButton.Size = new System.Drawing.Size(102, 29);
            TestButton.TabIndex = 12;
            TestButton.Text = "Тест";
            TestButton.UseVisualStyleBackColor = true;
            TestButton.Click += new EventHandler(OnClickTestButton);
            // 
            // SaveButton
            // 
            SaveButton.Location = new System.Drawing.Point(160, 491);
            SaveButton.Name = "SaveButton";
            SaveButton.Size = new System.Drawing.Size(102, 29);
            SaveButton.TabIndex = 13;
            SaveButton.Text = "Применить";
            SaveButton.UseVisualStyleBackColor = true;
            SaveButton.Click += new EventHandler(OnClickSaveButton);
            // 
            // PasswordLabel
            // 
            PasswordLabel.AutoSize = true;
            PasswordLabel.Location = new System.Drawing.Point(9, 255);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new System.Drawing.Size(45, 13);
            PasswordLabel.TabIndex = 7;
            PasswordLabel.Text = "Пароль";
            // 
            // UserLabel
            // 
            UserLabel.AutoSize = true;
            UserLabel.Location = new System.Drawing.Point(9, 227);
            UserLabel.Name = "UserLabel";
            UserLabel.Size = new System.Drawing.Size(80, 13);
            UserLabel.TabIndex = 6;
            UserLabel.Text = "Пользователь";
            // 
            // SMTPPortLabel
            // 
            SMTPPortLabel.AutoSize = true;
            SMTPPortLabel.Location = new System.Drawing.Point(9, 183);
            SMTPPortLabel.Name = "SMTPPortLabel";
            SMTPPortLabel.Size = new System.Drawing.Size(63, 13);
            SMTPPortLabel.TabIndex = 5;
            SMTPPortLabel.Text = "SMTP порт";
            // 
            // SMTPServLabel
            // 
            SMTPServLabel.AutoSize = true;
            SMTPServLabel.Location = new System.Drawing.Point(9, 155);
            SMTPServLabel.Name = "SMTPServLabel";
            SMTPServLabel.Size = new System.Drawing.Size(76, 13);
            SMTPServLabel.TabIndex = 4;
            SMTPServLabel.Text = "SMTP сервер";
            // 
            // EmailSenderLabel
            // 
            EmailSenderLabel.AutoSize = true;
            EmailSenderLabel.Location = new System.Drawing.Point(9, 110);
            EmailSenderLabel.Name = "EmailSenderLabel";
            EmailSenderLabel.Size = new System.Drawing.Size(102, 13);
            EmailSenderLabel.TabIndex = 3;
            EmailSenderLabel.Text = "E-mail отправителя";
            // 
            // SubjectLabel
            // 
            SubjectLabel.AutoSize = true;
            SubjectLabel.Location = new System.Drawing.Point(9, 66);
            SubjectLabel.Name = "SubjectLabel";
            SubjectLabel.Size = new System.Drawing.Size(34, 13);
            SubjectLabel.TabIndex = 2;
            SubjectLabel.Text = "Тема";
            // 
            // PasswordTextBox
            // 
            PasswordTextBox.Location = new System.Drawing.Point(168, 252);
            PasswordTextBox.Name = "PasswordTextBox";
            PasswordTextBox.PasswordChar = '●';
            PasswordTextBox.Size = new System.Drawing.Size(243, 20);
            PasswordTextBox.TabIndex = 7;
            // 
            // UserTextBox
            // 
            UserTextBox.Location = new System.Drawing.Point(168, 224);
            UserTextBox.Name = "UserTextBox";
            UserTextBox.Size = new System.Drawing.Size(243, 20);
            UserTextBox.TabIndex = 6;
            // 
            // SMTPPortTextBox
            // 
            SMTPPortTextBox.Location = new System.Drawing.Point(168, 180);
            SMTPPortTextBox.Mask = "00000";
            SMTPPortTextBox.Name = "SMTPPortTextBox";
            SMTPPortTextBox.PromptChar = ' ';
            SMTPPortTextBox.Size = new System.Drawing.Size(243, 20);
            SMTPPortTextBox.TabIndex = 5;
            SMTPPortTextBox.MaskInputRejected += new System.Windows.Forms.MaskInputRejectedEventHandler(SMTPPortTextBox_MaskInputRejected);
            // 
            // SMTPServTextBox
            // 
            SMTPServTextBox.Location = new System.Drawing.Point(168, 152);
            SMTPServTextBox.Name = "SMTPServTextBox";
            SMTPServTextBox.Size = new System.Drawing.Size(243, 20);
            SMTPServTextBox.TabIndex = 4;
            // 
            // EmailSenderTextBox
            // 
            EmailSenderTextBox.Location = new System.Drawing.Point(168, 107);
            EmailSenderTextBox.Name = "EmailSenderTextBox";
            EmailSenderTextBox.Size = new System.Drawing.Size(243, 20);
            EmailSenderTextBox.TabIndex = 3;
            // 
            // SubjectTextBox
            // 
            SubjectTextBox.Location = new System.Drawing.Point(168, 63);
            SubjectTextBox.Name = "SubjectTextBox";
            SubjectTextBox.Size = new System.Drawing.Size(243, 20);
            SubjectTextBox.TabIndex = 2;
            // 
            // EventsComboBox
            // 
            EventsComboBox.FormattingEnabled = true;
            EventsComboBox.Items.AddRange(new object[] {
            "Проверка Соединения",
            "Сверка Итогов"});
            EventsComboBox.Location = new System.Drawing.Point(168, 390);
            EventsComboBox.Name = "EventsComboBox";
            EventsComboBox.Size = new System.Drawing.Size(243, 21);
            EventsComboBox.TabIndex = 11;
            // 
            // EventLabel
            // 
            EventLabel.AutoSize = true;
            EventLabel.Location = new System.Drawing.Point(9, 393);
            EventLabel.Name = "EventLabel";
            EventLabel.Size = new System.Drawing.Size(51, 13);
            EventLabel.TabIndex = 13;
            EventLabel.Text = "Событие";
            // 
            // ZipRadioButton
            // 
            ZipRadioButton.AutoSize = true;
            ZipRadioButton.Location = new System.Drawing.Point(303, 301);
            ZipRadioButton.Name = "ZipRadioButton";
            ZipRadioButton.Size = new System.Drawing.Size(55, 17);
            ZipRadioButton.TabIndex = 9;
            ZipRadioButton.Text = "(*.ZIP)";
            ZipRadioButton.UseVisualStyleBackColor = true;
            // 
            // LogRadioButton
            // 
            LogRadioButton.AutoSize = true;
            LogRadioButton.Checked = true;
            LogRadioButton.Location = new System.Drawing.Point(194, 301);
            LogRadioButton.Name = "LogRadioButton";
            LogRadioButton.Size = new System.Drawing.Size(60, 17);
            LogRadioButton.TabIndex = 8;
            LogRadioButton.TabStop = true;
            LogRadioButton.Text = "(*.LOG)";
            LogRadioButton.UseVisualStyleBackColor = true;
            // 
            // DeleteLogСheckBox
            // 
            DeleteLogСheckBox.AutoSize = true;
            DeleteLogСheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            DeleteLogСheckBox.Location = new System.Drawing.Point(9, 348);
            DeleteLogСheckBox.Name = "DeleteLogСheckBox";
            DeleteLogСheckBox.Size = new System.Drawing.Size(229, 17);
            DeleteLogСheckBox.TabIndex = 10;
            DeleteLogСheckBox.Text = "Очистка лога после успешной отправки";
            DeleteLogСheckBox.UseVisualStyleBackColor = true;
            // 
            // FormatLabel
            // 
            FormatLabel.AutoSize = true;
            FormatLabel.Location = new System.Drawing.Point(9, 303);
            FormatLabel.Name = "FormatLabel";
            FormatLabel.Size = new System.Drawing.Size(49, 13);
            FormatLabel.TabIndex = 8;
            FormatLabel.Text = "Формат";
            // 
            // EmailTextBox
            // 
            EmailTextBox.Location = new System.Drawing.Point(168, 18);
            EmailTextBox.Name = "EmailTextBox";
            EmailTextBox.Size = new System.Drawing.Size(243, 20);
            EmailTextBox.TabIndex = 1;
            // 
            // EmailLabel
            // 
            EmailLabel.AutoSize = true;
            EmailLabel.Location = new System.Drawing.Point(9, 21);
            EmailLabel.Name = "EmailLabel";
            EmailLabel.Size = new System.Drawing.Size(35, 13);
            EmailLabel.TabIndex = 1;
            EmailLabel.Text = "E-mail";
            // 
            // CloseButton
            // 
            CloseButton.Location = new System.Drawing.Point(309, 491);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new System.Drawing.Size(102, 29);
            CloseButton.TabIndex = 14;
            CloseButton.Text = "Выйти";
            CloseButton.UseVisualStyleBackColor = true;
            CloseButton.Click += new EventHandler(OnCloseButtonClick);
            // 
            // ConfigForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new System.Drawing.Size(434, 532);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.UserLabel);
            this.Controls.Add(this.SMTPPortLabel);
            this.Controls.Add(this.SMTPServLabel);
            this.Controls.Add(this.EmailSenderLabel);
            this.Controls.Add(this.SubjectLabel);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.UserTextBox);
            this.Controls.Add(this.SMTPPortTextBox);
            this.Controls.Add(this.SMTPServTextBox);
            this.Controls.Add(this.EmailSenderTextBox);
            this.Controls.Add(this.SubjectTextBox);
            this.Controls.Add(this.EventsComboBox);
            this.Controls.Add(this.EventLabel);
            this.Controls.Add(this.ZipRadioButton);
            this.Controls.Add(this.LogRadioButton);
            this.Controls.Add(this.DeleteLogСheckBox);
            this.Controls.Add(this.FormatLabel);
            this.Controls.Add(this.EmailTextBox);
            this.Controls.Add(this.EmailLabel);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.TestButton);
            this.MaximizeBox = false;
            this.Name = "ConfigForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Настройка электронной почты";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
