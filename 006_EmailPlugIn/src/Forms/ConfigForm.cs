/*
 * Lets a user view and edit the mail settings of a DCPlugIn, send a test message and save the
 * settings. SetPlugin must be called first: it stores the plugin and copies its ConfigurationModel
 * into the controls, and until then the Test and Save buttons do nothing. Both buttons first run
 * UpdateConfiguration, which writes the control values back into the model returned by GetConfig.
 * Test then overwrites DualConnector.log in the plugin's LogsPath with a sample line and calls
 * Execute, while Save calls SaveConfig and closes the form only when it returns true. Errors from
 * either call are shown in a message box with the exception message and, if present, the inner
 * exception message.
 */
using System;
using System.Windows.Forms;
using EmailPlugIn.Models;
using System.IO;
using EmailPlugIn.Enums;
using System.Text;

namespace EmailPlugIn.Forms
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Null until SetPlugin is called; each button handler that uses it checks for null first
        /// and otherwise does nothing.
        /// </summary>
        private DCPlugIn emailPlugin;

        public ConfigForm()
        {
            InitializeComponent();
        }

        public void SetPlugin(DCPlugIn plugin)
        {
            emailPlugin = plugin;
            // Null or empty strings in the model leave the matching text box as the designer
            // created it, which is blank.
            ConfigurationModel config = emailPlugin.GetConfig();
            
            if (!string.IsNullOrEmpty(config.Email))
            {
                EmailTextBox.Text = config.Email;
            }

            if (!string.IsNullOrEmpty(config.EmailSender))
            {
                EmailSenderTextBox.Text = config.EmailSender;
            }

            if (!string.IsNullOrEmpty(config.Subject))
            {
                SubjectTextBox.Text = config.Subject;
            }

            if (!string.IsNullOrEmpty(config.SMTPServer))
            {
                SMTPServTextBox.Text = config.SMTPServer;
            }

            // The port is turned into text before the check, so only a null or empty conversion
            // result skips it; the "00000" mask then accepts at most five digits of that text.
            if (!string.IsNullOrEmpty(Convert.ToString(config.SMTPPort)))
            {
                SMTPPortTextBox.Text = Convert.ToString(config.SMTPPort);
            }

            if (!string.IsNullOrEmpty(config.UserName))
            {
                UserTextBox.Text = config.UserName;
            }

            if (!string.IsNullOrEmpty(config.UserPassword))
            {
                PasswordTextBox.Text = config.UserPassword;
            }

            // Any Format other than LOG selects the ZIP button.
            if (config.Format == AttachmentFileType.LOG)
            {
                LogRadioButton.Checked = true;
            }
            else
            {
                ZipRadioButton.Checked = true;
            }

            if (config.ClearLog == SwitchState.ON)
            {
                DeleteLogСheckBox.Checked = true;
            }
            else
            {
                DeleteLogСheckBox.Checked = false;
            }

            // Items[0] is the "Проверка Соединения" entry and Items[1] is "Сверка Итогов"; any
            // EventSend other than CONNECTION selects the second, so this mapping, the one in
            // UpdateConfiguration and the designer's item order must change together.
            if (config.EventSend == EventType.CONNECTION)
            {
                EventsComboBox.SelectedItem = EventsComboBox.Items[0];
            }
            else
            {
                EventsComboBox.SelectedItem = EventsComboBox.Items[1];
            }
        }

        /// <summary>
        /// Copies the controls into the model returned by GetConfig. Text fields left empty keep
        /// the value already in the model, so a setting cannot be cleared from this form.
        /// </summary>
        private void UpdateConfiguration()
        {
            if(emailPlugin != null)
            {
                ConfigurationModel config = emailPlugin.GetConfig();

                if (!string.IsNullOrEmpty(EmailTextBox.Text))
                {
                    config.Email = EmailTextBox.Text;
                }

                if (!string.IsNullOrEmpty(EmailSenderTextBox.Text))
                {
                    config.EmailSender = EmailSenderTextBox.Text;
                }

                if (!string.IsNullOrEmpty(SubjectTextBox.Text))
                {
                    config.Subject = SubjectTextBox.Text;
                }

                if (!string.IsNullOrEmpty(SMTPServTextBox.Text))
                {
                    config.SMTPServer = SMTPServTextBox.Text;
                }

                if(!string.IsNullOrWhiteSpace(SMTPPortTextBox.Text))
                {
                    // The "00000" mask with a space prompt can leave spaces in unfilled positions.
                    // These are stripped before parsing, so "25   " gives 25; a field of spaces
                    // only keeps the port as it was. The mask allows at
                    // most five digits, so values up to 99999 can reach this line.
                    config.SMTPPort = Convert.ToInt32(SMTPPortTextBox.Text.Replace(" ", string.Empty));
                }

                if (!string.IsNullOrEmpty(UserTextBox.Text))
                {
                    config.UserName = UserTextBox.Text;
                }

                if (!string.IsNullOrEmpty(PasswordTextBox.Text))
                {
                    config.UserPassword = PasswordTextBox.Text;
                }

                if (LogRadioButton.Checked)
                {
                    config.Format = AttachmentFileType.LOG;
                }
                else
                {
                    config.Format = AttachmentFileType.ZIP;
                }

                if (DeleteLogСheckBox.Checked)
                {
                    config.ClearLog = SwitchState.ON;
                }
                else
                {
                    config.ClearLog = SwitchState.OFF;
                }

                // A SelectedIndex of -1, when nothing is selected or typed text matches no item,
                // also falls through to RECONCILIATION.
                if (EventsComboBox.SelectedIndex == 0)
                {
                    config.EventSend = EventType.CONNECTION;
                }
                else
                {
                    config.EventSend = EventType.RECONCILIATION;
                }
            }
        }

        private void OnClickTestButton(object sender, EventArgs e)
        {
            if (emailPlugin != null)
            {
                // The test runs with the edited values even though SaveConfig is not called.
                UpdateConfiguration();

                // FileMode.Create truncates any existing DualConnector.log in the folder whose logs
                // Execute mails and replaces it with the sample line.
                using (FileStream stream = new FileStream(Path.Combine(emailPlugin.LogsPath, "DualConnector.log"), FileMode.Create))
                {
                    // The sample text contains only ASCII characters, so ASCII encoding keeps it
                    // intact.
                    byte[] msg = Encoding.ASCII.GetBytes("Test DualConnector Log.");

                    // Add some information to the file.
                    stream.Write(msg, 0, msg.Length);
                    // Flushing and closing here, before Execute, ensures the sample line is on
                    // disk and the file is no longer held by this stream while Execute runs; the
                    // dispose at the end of the using block is harmless after Close.
                    stream.Flush();
                    stream.Close();

                    try
                    {
                        emailPlugin.Execute();

                        MessageBox.Show("Письмо успешно отправлено", "Успешное выполнение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    catch (Exception ex)
                    {
                        // When an inner exception exists its message follows the outer one, e.g.
                        // "Письмо не отправлено: outer inner ".
                        string message = null;

                        if (ex.InnerException != null)
                        {
                            message = string.Format("Письмо не отправлено: {0} {1} ", ex.Message, ex.InnerException.Message);
                        }
                        else
                        {
                            message = string.Format("Письмо не отправлено: {0} ", ex.Message);
                        }

                        MessageBox.Show(message, "Ошибка выполнения", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
            }
        }

        private void OnClickSaveButton(object sender, EventArgs e)
        {
            if(emailPlugin != null)
            {
                UpdateConfiguration();

                try
                {
                    // A false result leaves the form open with a warning so the values can be
                    // corrected and saved again.
                    if (!emailPlugin.SaveConfig())
                    {
                        MessageBox.Show("Неверный параметр", "Format Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    string message = null;

                    if (ex.InnerException != null)
                    {
                        message = string.Format("{0} {1} ", ex.Message, ex.InnerException.Message);
                    }
                    else
                    {
                        message = string.Format("{0} ", ex.Message);
                    }

                    MessageBox.Show(message, "Ошибка сохранения", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// Closes the form without calling SaveConfig.
        /// </summary>
        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void SMTPPortTextBox_MaskInputRejected(object sender, MaskInputRejectedEventArgs e)
        {

        }
    }
}
