/*
 * Mails the DualConnector*.log files from a log folder after a chosen host operation, either as
 * separate copies or packed into one zip. Initialization(context) must run before Execute, because
 * it stores the host context, fixes the log folder and loads EmailPlugIn.xml from the install
 * folder through ConfigManager. Execute(packet) filters on the operation code and the configured
 * event, then calls Execute(). Execute() validates the settings, gathers attachments in a fresh
 * temporary directory, sends over SMTP with SSL and may clear the logs. GetConfig hands out the
 * live settings object, and SaveConfig writes that same object back through the one ConfigManager.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Net;
using System.Net.Mail;

namespace EmailPlugIn
{
    public class DCPlugIn : DualConnector.IPlugin
    {
        /// <summary>
        /// Operation codes compared with packet.OperationCode in Execute(packet); the first pairs
        /// with the CONNECTION event, the second with RECONCILIATION.
        /// </summary>
        private const int TEST_CONNECTION = 26;
        private const int SETTLEMENT = 59;

        /// <summary>
        /// Saved by Initialization(context); Execute reads its LogHelper, so it needs
        /// Initialization to have run first.
        /// </summary>
        private DualConnector.Models.PluginContext _context;
        /// <summary>
        /// Created with a blank model, so Configuration is never null, even before Load or when the
        /// settings file is missing.
        /// </summary>
        private EmailPlugIn.Infrastructure.ConfigManager _configManager = new EmailPlugIn.Infrastructure.ConfigManager();
        /// <summary>
        /// Bare file name: Initialization joins it to the install folder itself, and
        /// ConfigManager.Save does the same, so reading and writing hit the same file.
        /// </summary>
        const string _configFileName = "EmailPlugIn.xml";

        private string logsPath;

        /// <summary>
        /// Folder whose DualConnector*.log files are mailed.
        /// </summary>
        internal string LogsPath => logsPath;
        /// <summary>
        /// Set only when the settings file is missing; ErrorMsg turns null into an empty string.
        /// </summary>
        private string errorMsg;

        public DCPlugIn()
        {
             
            logsPath = null;
            errorMsg = null;
        }

        /// <summary>
        /// Takes the log folder from the host parameters, falling back to the install folder when
        /// logPath is empty; with no Parameters at all, logsPath stays null and the private
        /// overload fills it. The result is that of loading the settings.
        /// </summary>
        public bool Initialization(DualConnector.Models.PluginContext context)
        {
            _context = context;

            if (_context.Parameters != null)
            {
                if (!String.IsNullOrEmpty(_context.Parameters.logPath))
                {
                    logsPath = _context.Parameters.logPath;
                }
                else
                {
                    logsPath = DualConnector.Helpers.PathsHelper.GetInstallFolder();
                }
            }

            return Initialization();
        }

        /// <summary>
        /// Config is always read from the install folder, whatever logsPath is; a missing file
        /// gives false.
        /// </summary>
        private bool Initialization()
        {
            // Null here only when the host passed no Parameters.
            if (logsPath == null)
            {
                logsPath = DualConnector.Helpers.PathsHelper.GetInstallFolder();
            }

            var configFile = Path.Combine(DualConnector.Helpers.PathsHelper.GetInstallFolder(), _configFileName);
            if (!File.Exists(configFile))
            {
                errorMsg = "Не найден файл настроек " + configFile;
                return false;
            }
            // Load also returns false when a required field is empty, and lets exceptions from
            // opening or parsing the file reach the host; errorMsg is not set in those cases.
            return _configManager.Load(configFile);
        }

        private string pluginName = "EmailPlugIn";
        public string PluginDescription
        {
            get
            {
                return "Отправка логов DualConnector по email";
            }
        }

        public string PluginName
        {
            get
            {
                return pluginName; 
            }
        }

        public string Version
        {
            get
            {
                // Reads the file version resource of the plug-in's own assembly file.
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            }
        }

        public string ErrorMsg
        {
            get
            {
                if (errorMsg != null)
                {
                    return errorMsg;
                }

                return "";
            }
        }

        
        /// <summary>
        /// Sends only when the code matches the event chosen in settings: connection test for
        /// CONNECTION, settlement for RECONCILIATION.
        /// </summary>
        public void Execute(DualConnector.ISAPacket packet)
        {
            // Both the operation code and the configured event must agree; any other packet, or a
            // matching code under the other event, does nothing.
            if ((packet.OperationCode == TEST_CONNECTION && _configManager.Configuration.EventSend == EmailPlugIn.Enums.EventType.CONNECTION) ||
                (packet.OperationCode == SETTLEMENT && _configManager.Configuration.EventSend == EmailPlugIn.Enums.EventType.RECONCILIATION))
            {
                Execute();
            }
        }

        public string GetTemporaryDirectory()
        {
            // A random name under the user's temp folder, so each call gets its own directory for
            // copies and the zip.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        public void Execute()
        {
            // Every copy and the zip go into this folder, which the finally block deletes with its
            // contents whatever the outcome.
            string tempDirName = GetTemporaryDirectory();
            // Minute-precision stamp in yyyyMMddHHmm form; the file is only created in ZIP mode.
            string zipFileName = Path.Combine(tempDirName, "DualConnector" + DateTime.Now.ToString("yyyyMMddHHmm") + ".zip");

            try
            {

                // Bad settings throw here before any mail object is built; the catch below rewraps
                // the exception and the temp folder is still removed.
                CheckConfig();

                // Becomes true only after smtp.Send returns, and gates log clearing.
                bool messageSent = false;  
                // False once a log could not be attached; such logs are not cleared.
                bool allAttached = true;

                // Disposing the message disposes its attachments and closes their file streams,
                // which must happen before the finally block deletes the temp folder.
                using (MailMessage mail = new MailMessage())
                {

                    // от кого
                    MailAddress from = new MailAddress(_configManager.Configuration.EmailSender);
                    // кому
                    MailAddress mail_to = new MailAddress(_configManager.Configuration.Email);
                    // кому
                    mail.To.Add(mail_to);

                    // от кого
                    mail.From = from;

                    bool hasAttachment = false; 

                    // тема письма
                    mail.Subject = _configManager.Configuration.Subject;

                    // текст письма
                    mail.Body = "DualConnector logs";

                    // Holds only the latest attachment; the message's Attachments collection owns
                    // all of them.
                    Attachment data=null; 

                    if (_context.LogHelper != null)
                    {
                        // Flushed so lines buffered by the host logger are on disk before the
                        // files are copied or zipped.
                        _context.LogHelper.Flush(); 
                    }

                    // Если формат вложения файлы
                    if (_configManager.Configuration.Format == EmailPlugIn.Enums.AttachmentFileType.LOG)
                    {
                        // Non-recursive match in the log folder; with no matching file
                        // hasAttachment stays false and nothing is sent.
                        foreach (string fileName in Directory.GetFiles(logsPath, "DualConnector*.log", SearchOption.TopDirectoryOnly))
                        {
                            // Set before the copy, so a file whose copy fails still counts and the
                            // mail may be sent with fewer attachments; the logs are then kept.
                            hasAttachment = true; 
                            try
                            {
                                // Экземпляр вложения
                                string fname = Path.Combine(tempDirName, Path.GetFileName(fileName));

                                // Attachments read these copies, not the live logs; a failed copy
                                // or attachment is swallowed and only clears allAttached.
                                File.Copy(fileName, fname);

                                data = new Attachment(fname);
                                // прикрепляем        
                                mail.Attachments.Add(data);

                            }
                            catch { allAttached = false; }; 
                        }
                    }
                    else
                    {
                        //создаём zip
                        CompressFile(zipFileName, logsPath);

                        // CompressFile deletes an empty zip and passes its errors on after
                        // deleting the zip, so existence tells whether there is something to send.
                        if (File.Exists(zipFileName))
                        {
                            // Set only when CompressFile left a zip, which means at least one
                            // entry was started.
                            hasAttachment = true; 
                            // Экземпляр вложения
                            data = new Attachment(zipFileName);
                            // прикрепляем        
                            mail.Attachments.Add(data);
                        }
                    }

                    // Without an attachment no mail is sent and messageSent stays false, so
                    // logs are never cleared on an empty run.
                    if (hasAttachment)
                    {
                        // Host and port come straight from the settings; SSL is always requested
                        // and the credentials are always sent.
                        SmtpClient smtp = new SmtpClient(_configManager.Configuration.SMTPServer, _configManager.Configuration.SMTPPort);
                        smtp.Credentials = new NetworkCredential(_configManager.Configuration.UserName, _configManager.Configuration.UserPassword);
                        smtp.EnableSsl = true;

                        // A send failure throws out of the using block, so messageSent stays false
                        // and the logs are kept.
                        smtp.Send(mail);

                        messageSent = true; 
                    }

                }


                // In ZIP mode allAttached never changes, so clearing there depends only on a sent
                // message.
                if (_configManager.Configuration.ClearLog == EmailPlugIn.Enums.SwitchState.ON)
                {
                    if (_context.LogHelper != null && messageSent && allAttached)
                    {
                        _context.LogHelper.ClearLogs();
                    }
                }
                
            }
            
        
            catch (Exception e)
            {
                
                // Every failure reaches the host as a plain Exception carrying the original
                // message and the original's inner exception.
                throw new Exception(e.Message, e.InnerException);
            }
            finally
            {
                // The zip lies inside the temp folder, so the recursive delete below would remove
                // it too; both run even when sending failed.
                if (_configManager.Configuration.Format == EmailPlugIn.Enums.AttachmentFileType.ZIP && File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }
                Directory.Delete(tempDirName, true);
            }


        }

        /// <summary>
        /// Writes every DualConnector*.log in folderName into one zip; the zip is removed if no entry
        /// was written, or on an error, which then goes on to the caller.
        /// </summary>
        private static void CompressFile(string outPathName, string folderName)
        {
            // Goes false once any entry's read loop starts, and back to true if an exception
            // follows.
            bool removeZip = true;
            // FileMode.Create overwrites a zip of the same name; FileShare.Read lets others read
            // it while it is written.
            using (FileStream zipFile = new FileStream(outPathName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                try
                {
                    // Sets the library-wide code page used to encode entry names, so it affects
                    // any other SharpZipLib use in the process.
                    ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 1251; 


                    using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(zipFile))
                    {
                        // A middle setting on SharpZipLib's 0 to 9 compression scale.
                        s.SetLevel(4);

                        // One 64 KiB buffer reused for every file.
                        byte[] buffer = new byte[65536];
                        try
                        {
                            // Экземпляр вложения

                            foreach (string fileName in Directory.GetFiles(folderName, "DualConnector*.log", SearchOption.TopDirectoryOnly))
                            {
                                try
                                {
                                    // Opens the live log; if another process holds it without read
                                    // sharing, File.Open throws IOException and the catch works
                                    // from a copy instead.
                                    using (FileStream readStream = File.Open(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(fileName));
                                        // Entries are stamped with the time of zipping, not the
                                        // log's own modification time.
                                        entry.DateTime = DateTime.Now;
                                        // Size taken before reading; a log growing meanwhile is
                                        // packed up to that size only.
                                        entry.Size = new FileInfo(fileName).Length;
                                        s.PutNextEntry(entry);
                                        int sizeRead;
                                        do
                                        {
                                            // Cleared before the first read, so even an empty
                                            // log's entry keeps the zip.
                                            removeZip = false; 
                                            // Never asks for more than remains of the recorded
                                            // size: with Size 100000 and Position 65536 it reads
                                            // at most 34464 bytes; at Position equal to Size the
                                            // count is 0, Read returns 0 and the loop ends.
                                            sizeRead = readStream.Read(buffer, 0, (int)Math.Min(buffer.Length, entry.Size - readStream.Position));
                                            s.Write(buffer, 0, sizeRead);

                                        } while (sizeRead > 0);
                                    }
                                }
                                catch (IOException)
                                {
                                    // The copy goes to the system temp folder, not Execute's temp
                                    // directory, and overwrites any earlier copy of the same name.
                                    string fname = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));
                                    File.Copy(fileName, fname, true);
                                    using (FileStream readStream = File.OpenRead(fname))
                                    {
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(fileName));
                                        entry.DateTime = DateTime.Now;
                                        entry.Size = new FileInfo(fname).Length;
                                        s.PutNextEntry(entry);
                                        int sizeRead;
                                        do
                                        {
                                            removeZip = false; 
                                            // Here the whole copy is read, since the copy cannot
                                            // grow.
                                            sizeRead = readStream.Read(buffer, 0, buffer.Length);
                                            s.Write(buffer, 0, sizeRead);

                                        } while (sizeRead > 0);



                                    }

                                }

                            }


                        }
                        finally
                        {
                            // Finish writes the central directory, without which the archive
                            // cannot be opened; it runs even when the loop threw.
                            s.Finish();
                            s.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // On any error, including an IOException from the fallback copy, the partial
                    // zip is deleted and the exception goes on to Execute.
                    removeZip = true;
                    throw;
                }
                finally
                {
                    if (removeZip)
                    {
                        File.Delete(outPathName);
                    }
                }
            }
        }

        public EmailPlugIn.Models.ConfigurationModel GetConfig()
        {
            // Returns the live object, not a copy, so changes made through it are what SaveConfig
            // writes and Execute uses.
            return _configManager.Configuration; 
        }

        // Метод сохраняет конфиг
        public bool SaveConfig()
        {
            // Invalid settings throw with a field-specific message instead of returning false;
            // Save then checks again and returns false on failure or on any write error.
            CheckConfig();
            // A relative name; ConfigManager.Save places it in the install folder.
            return _configManager.Save(_configFileName);
        }

        // Форма конфига
        public Form GetConfigForm()
        {
            var configForm = new EmailPlugIn.Forms.ConfigForm();
            configForm.SetPlugin(this);
            return configForm;
        }

        // проверка ошибок в настройках
        private void CheckConfig()
        {
            // Covers the same fields as ConfigManager.Check, but throws a message naming the
            // field, and also parses both addresses with MailAddress.
            if (string.IsNullOrEmpty(_configManager.Configuration.Email))
            {
                throw new Exception("Ошибка в поле \"E-mail\", поле не может быть пустым.");
            }
            try
            {
                // Parsing is the format test; all three MailAddress exception types map to one
                // message, with the original as inner exception.
                MailAddress m = new MailAddress(_configManager.Configuration.Email);
            }

            catch (ArgumentNullException e)
            {
                throw new Exception("Ошибка в поле \"E-mail\", не соответствует формату.", e); 
            }
            catch (ArgumentException e)
            {
                throw new Exception("Ошибка в поле \"E-mail\", не соответствует формату.", e);
            }
            catch (FormatException e)
            {
                throw new Exception("Ошибка в поле \"E-mail\", не соответствует формату.", e);
            }
            
            if (string.IsNullOrEmpty(_configManager.Configuration.EmailSender))
            {
                throw new Exception("Ошибка в поле \"E-mail sender\", поле не может быть пустым.");
            }
            try
            {
                MailAddress m = new MailAddress(_configManager.Configuration.EmailSender);
            }

            catch (ArgumentNullException e)
            {
                throw new Exception("Ошибка в поле \"E-mail sender\", не соответствует формату.",e);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Ошибка в поле \"E-mail sender\", не соответствует формату.", e);
            }
            catch (FormatException e)
            {
                throw new Exception("Ошибка в поле \"E-mail sender\", не соответствует формату.", e);
            }

            if (string.IsNullOrEmpty(_configManager.Configuration.SMTPServer))
            {
                throw new Exception("Ошибка в поле: \"SMTP сервер\", поле не может быть пустым.");
            }
            // Only values above 65535 are rejected here.
            if (_configManager.Configuration.SMTPPort > 65535)
            {
                throw new Exception("Ошибка в поле: \"SMTP порт\", поле не может быть больше 65535.");
            }
            if (string.IsNullOrEmpty(_configManager.Configuration.UserName))
            {
                throw new Exception("Ошибка в поле: \"Пользователь\", поле не может быть пустым.");
            }
            if (string.IsNullOrEmpty(_configManager.Configuration.UserPassword))
            {
                throw new Exception("Ошибка в поле \"Пароль\", поле не может быть пустым.");
            }
        }
    }
}
