/*
 * Exercises the email plug-in through real DCLink exchanges with a Python SMTP server script. Each
 * test instance copies the shared install folder's config and the plug-in DLL into its own
 * subfolder, points DCINSTALL there and restores it on Dispose. SmtpFixture runs one server per
 * test class, builds EmailPlugIn.xml text and lists the attachment names of stored mails. A test
 * takes Count before an exchange, so only mails arriving afterwards are inspected. The cases cover
 * which operation and EVENT pairs send mail, LOG versus ZIP format, clearing and locked logs, a
 * missing config, and the settings form opened from the config generator.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DC.XmlGenerator.Forms.FullConfig;
using DualConnector;
using Xunit;

namespace DC.Tests
{
    /// <summary>The SMTP stand-in (STARTTLS, AUTH test/secret) on a free port, storing mails in a folder.</summary>
    public class SmtpFixture : IDisposable
    {
        /// <summary>
        /// Uses the same loopback port picker as the DC service fixture.
        /// </summary>
        public readonly int Port = DcServiceFixture.FreePort();
        public readonly string Mails = Path.Combine(Path.GetTempPath(), "dc-mails-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;

        public SmtpFixture()
        {
            // The script receives the port, the mail folder, and the user and password that Config
            // writes into USER and PASSWORD.
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{DcServiceFixture.Root}/stubs/smtp_server.py\" {Port} \"{Mails}\" test secret") { UseShellExecute = false });
            // Waits for the listener the same way as the DC service fixture: up to 100 connects,
            // 100 apart.
            for (var i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose() => _server.Kill();

        /// <summary>
        /// format takes LOG or ZIP, eventSend takes CONNECTION or RECONCILIATION, and clear takes
        /// ON or OFF in these tests. The port is always this fixture's server.
        /// </summary>
        public string Config(string format, string eventSend, string clear) =>
            $"<ROOT><EMAIL>cashier@localhost</EMAIL><SUBJECT>Logs</SUBJECT><EMAILSEND>dc@localhost</EMAILSEND><SMTPSERV>localhost</SMTPSERV><SMTPPORT>{Port}</SMTPPORT>" +
            $"<USER>test</USER><PASSWORD>secret</PASSWORD><FORMAT>{format}</FORMAT><EVENT>{eventSend}</EVENT><CLEARSEND>{clear}</CLEARSEND></ROOT>";

        /// <summary>Attachment names of the mails received since the count was taken.</summary>
        public string[] Attachments(int since) =>
            Directory.GetFiles(Mails).OrderBy(f => f).Skip(since).SelectMany(File.ReadAllLines)
                .Where(l => l.StartsWith("content-disposition: attachment; filename=")).Select(l => l.Substring(42)).ToArray();

        /// <summary>
        /// Reads 0 while the server has not yet created the mail folder, so a count taken before
        /// the first mail stays valid.
        /// </summary>
        public int Count => Directory.Exists(Mails) ? Directory.GetFiles(Mails).Length : 0;
    }

    /// <summary>
    /// Joining the "DCINSTALL" collection injects the shared install fixture and keeps this class
    /// from running alongside others that change DCINSTALL. IClassFixture adds one SMTP server for
    /// the class.
    /// </summary>
    [Collection("DCINSTALL")]
    public class EmailPlugInTests : IClassFixture<SmtpFixture>, IDisposable
    {
        private readonly DcServiceFixture _dc;
        private readonly SmtpFixture _smtp;
        private readonly string _folder;

        public EmailPlugInTests(DcServiceFixture dc, SmtpFixture smtp)
        {
            _dc = dc;
            _smtp = smtp;
            // an install folder with the plug-in beside DualConnector, as DCLink finds it
            _folder = Path.Combine(dc.Folder, "plugin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(dc.Folder, "DualConnector.xml"), Path.Combine(_folder, "DualConnector.xml"));
            // The DLL is taken from the test output folder and placed beside DualConnector.xml,
            // which is where the plug-in must be for DCLink to find it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailPlugIn.dll"), Path.Combine(_folder, "EmailPlugIn.dll"));
            Environment.SetEnvironmentVariable("DCINSTALL", _folder);
        }

        /// <summary>
        /// Points DCINSTALL back at the shared folder, so tests in later classes do not run against
        /// this plug-in folder.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("DCINSTALL", _dc.Folder);

        private string[] ExchangeAndCollect(int operation, string config)
        {
            // Each call overwrites the plug-in config, so tests in one instance do not inherit
            // each other's settings.
            File.WriteAllText(Path.Combine(_folder, "EmailPlugIn.xml"), config);
            var before = _smtp.Count;
            // The exchange itself must succeed whether or not the plug-in sends mail. Attachments
            // are then read only from files stored after the count.
            Assert.Equal(0, DcServiceFixture.Exchange(new SAPacket { OperationCode = operation }, out _).ErrorCode);
            return _smtp.Attachments(before);
        }

        [Fact]
        public void ConnectionTestMailsTheLogs()
        {
            var attachments = ExchangeAndCollect(26, _smtp.Config("LOG", "CONNECTION", "OFF"));
            // A connection test with EVENT CONNECTION mails exactly one file: today's log, named
            // "DualConnector" plus the yyyyMMdd date plus ".log".
            Assert.Equal(new[] { "DualConnector" + DateTime.Now.ToString("yyyyMMdd") + ".log" }, attachments);
        }

        [Fact]
        public void SettlementMailsOneZipAndClearsTheLogs()
        {
            // Operation 59 with EVENT RECONCILIATION and ZIP format mails a single .zip. With
            // CLEARSEND ON, every DualConnector*.log left in the folder is emptied to length 0,
            // not deleted.
            var attachments = ExchangeAndCollect(59, _smtp.Config("ZIP", "RECONCILIATION", "ON"));
            Assert.Single(attachments);
            Assert.EndsWith(".zip", attachments[0]);
            Assert.All(Directory.GetFiles(_folder, "DualConnector*.log"), f => Assert.Equal(0, new FileInfo(f).Length));
        }

        [Theory]
        [InlineData("LOG")]
        [InlineData("ZIP")]
        public void LogThatCannotBeReadKeepsTheLogs(string format)
        {
            var today = Path.Combine(_folder, "DualConnector" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Yesterday's log name uses the same yyyyMMdd pattern. It is written and then held
            // open with FileShare.None for the whole exchange, so the plug-in can neither read nor
            // clear it.
            var locked = Path.Combine(_folder, "DualConnector" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + ".log");
            File.WriteAllText(locked, "yesterday");
            string[] attachments;
            using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                attachments = ExchangeAndCollect(26, _smtp.Config(format, "CONNECTION", "ON"));
            // the other logs still go out as files; a zip is only sent whole
            Assert.Equal(format == "LOG" ? new[] { Path.GetFileName(today) } : new string[0], attachments);
            // Even with CLEARSEND ON, the unreadable log keeps its content and today's log is not
            // emptied.
            Assert.Equal("yesterday", File.ReadAllText(locked));
            Assert.NotEqual(0, new FileInfo(today).Length);
        }

        [Theory]
        [InlineData(26, "RECONCILIATION")]
        [InlineData(59, "CONNECTION")]
        [InlineData(1, "CONNECTION")]
        public void OtherOperationsSendNothing(int operation, string eventSend)
        {
            // Each pair mismatches the operation with its event, or uses operation 1; none of them
            // may produce an attachment.
            Assert.Empty(ExchangeAndCollect(operation, _smtp.Config("LOG", eventSend, "OFF")));
        }

        [Fact]
        public void MissingConfigFailsInitialization()
        {
            var plugin = new EmailPlugIn.DCPlugIn();
            // With a default PluginContext and no EmailPlugIn.xml to read, initialization returns
            // false, and ErrorMsg names the missing file.
            Assert.False(plugin.Initialization(new DualConnector.Models.PluginContext()));
            Assert.Contains("EmailPlugIn.xml", plugin.ErrorMsg);
        }

        [Fact]
        public void SettingsFormFromTheGeneratorSavesAndTestSends()
        {
            var before = _smtp.Count;
            var captions = Ui.Run(() => new FullConfigForm(), generator =>
            {
                // The generator's plug-in combo box must be visible before its button opens the
                // plug-in's own ConfigForm, which is then found among the open forms.
                Assert.True(generator.Get<ComboBox>("PluginComboBox").Visible);
                generator.Get<Button>("PluginButton").PerformClick();
                var form = Application.OpenForms.OfType<EmailPlugIn.Forms.ConfigForm>().Single();
                form.Get<TextBox>("EmailTextBox").Text = "cashier@localhost";
                form.Get<TextBox>("EmailSenderTextBox").Text = "dc@localhost";
                form.Get<TextBox>("SMTPServTextBox").Text = "localhost";
                form.Get<MaskedTextBox>("SMTPPortTextBox").Text = _smtp.Port.ToString();
                form.Get<TextBox>("UserTextBox").Text = "test";
                form.Get<TextBox>("PasswordTextBox").Text = "secret";
                // Test sends a mail with the entered settings before Save writes EmailPlugIn.xml
                // into the current DCINSTALL folder.
                form.Get<Button>("TestButton").PerformClick();
                form.Get<Button>("SaveButton").PerformClick();
            });
            // Exactly one message caption is expected, the success text.
            Assert.Equal(new[] { "Успешное выполнение" }, captions);
            // The test send attaches "DualConnector.log", with no date in the name.
            Assert.Equal(new[] { "DualConnector.log" }, _smtp.Attachments(before));
            Assert.Contains($"<SMTPPORT>{_smtp.Port}</SMTPPORT>", File.ReadAllText(Path.Combine(_folder, "EmailPlugIn.xml")));
        }
    }
}
