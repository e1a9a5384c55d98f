/*
 * Drives the DC.XmlGenerator config forms as a user would and checks the DualConnector.xml they
 * write. Ui.Run hosts each form on a new STA thread, closes every modal box it finds every 100 ms
 * while recording its caption, and rethrows UI failures on the test thread. Before each test
 * DCINSTALL points at the output folder, and Dispose puts back the file's text and the variable.
 * Saved files are read back with ConfigManager, and test parallelization is off for the assembly
 * because the tests share the file and the process environment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DC.Shared.Infrastructure;
using DC.XmlGenerator.Forms.FullConfig;
using DC.XmlGenerator.Forms.LiteConfig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DC.Tests
{
    /// <summary>
    /// Helpers for running a form on its own UI thread and finding its controls by name.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Shows the form on its own STA thread (invariant culture, as with LANG unset), runs the
        /// user's steps and closes it. The captions of the message boxes it opened come back in
        /// order; each box is closed as a user would.
        /// </summary>
        public static List<string> Run(Func<Form> create, Action<Form> steps)
        {
            // captions is written only by the timer on the UI thread and read after Join, so it
            // needs no lock.
            var captions = new List<string>();
            // Holds an exception from the UI thread, which would otherwise be lost with that
            // thread instead of failing the test.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    var form = create();
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        // A modal box runs its own message loop on this thread, so the timer keeps
                        // ticking and can close the box while steps is blocked in PerformClick.
                        timer.Tick += (s, e) =>
                        {
                            // ToList takes a copy first, because closing a form changes OpenForms
                            // during the loop.
                            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                            {
                                captions.Add(box.Text);
                                box.Close();
                            }
                        };
                        timer.Start();
                        form.Show();
                        // Handles the messages queued by Show before steps starts reading and
                        // changing controls.
                        Application.DoEvents();
                        steps(form);
                    }
                    // steps may already have closed the form, and Close on a disposed form would
                    // throw.
                    if (!form.IsDisposed)
                        form.Close();
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks the test until the UI thread ends, so captions and error are complete
            // when they are read.
            thread.Join();
            if (error != null)
                throw new Exception("UI steps failed", error);
            return captions;
        }

        /// <summary>
        /// Find also searches nested containers, and Single throws if the name is missing or
        /// appears more than once.
        /// </summary>
        public static T Get<T>(this Form form, string name) where T : System.Windows.Forms.Control => (T)form.Controls.Find(name, true).Single();

        public static void Choose(this Form form, string combo, object item)
        {
            var box = form.Get<ComboBox>(combo);
            // FindIndex gives -1 for an item that is not in the list, which clears the selection
            // instead of failing.
            box.SelectedIndex = box.Items.Cast<object>().ToList().FindIndex(i => i.Equals(item));
        }
    }

    [Collection("DCINSTALL")]
    public class XmlGeneratorTests : IDisposable
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string File_ = Path.Combine(Folder, "DualConnector.xml");
        /// <summary>
        /// Field initializers run for each test, so the file text read here is written back in
        /// Dispose and one test's save does not reach the next.
        /// </summary>
        private readonly string _original = File.ReadAllText(File_);
        private readonly string _install = Environment.GetEnvironmentVariable("DCINSTALL");

        /// <summary>
        /// DCINSTALL points at the output folder, where DualConnector.xml is loaded and saved.
        /// </summary>
        public XmlGeneratorTests() { Environment.SetEnvironmentVariable("DCINSTALL", Folder); }

        public void Dispose()
        {
            File.WriteAllText(File_, _original);
            Environment.SetEnvironmentVariable("DCINSTALL", _install);
        }

        private static void EnterEthernet(Form form, string ip, string port)
        {
            form.Choose("ConnectionTypeComboBox", DC.XmlGenerator.Enums.ConnectionType.Ethernet);
            form.Get<MaskedTextBox>("IpAddressMaskedTextBox").Text = ip;
            form.Get<MaskedTextBox>("IpPortMaskedTextBox").Text = port;
        }

        [Fact]
        public void FullFormLoadsTheFileAndDefaultResetsIt()
        {
            // Two values in the file are changed so that loading shows 77 and COM7, and the
            // Default button should bring back 30 and COM1.
            File.WriteAllText(File_, _original.Replace("<CLEARTIME>30", "<CLEARTIME>77").Replace("<PORT>COM1", "<PORT>COM7"));
            Ui.Run(() => new FullConfigForm(), form =>
            {
                Assert.Equal(("77", "COM7"), (form.Get<TextBox>("LogClearTimeTextBox").Text, form.Get<ComboBox>("PortNumberComboBox").Text));
                form.Get<Button>("DefaultButton").PerformClick();
                Assert.Equal(("30", "COM1"), (form.Get<TextBox>("LogClearTimeTextBox").Text, form.Get<ComboBox>("PortNumberComboBox").Text));
            });
        }

        [Fact]
        public void FullFormSavesWhatDualConnectorReadsBack()
        {
            var captions = Ui.Run(() => new FullConfigForm(), form =>
            {
                form.Choose("LogTypeComboBox", DC.XmlGenerator.Enums.LogType.DEBUG);
                form.Get<TextBox>("LogClearTimeTextBox").Text = "15";
                EnterEthernet(form, "192.168.001.010", "8080");
                form.Get<Button>("SaveButton").PerformClick();
            });
            // Exactly one message box, captioned "Успешно", is expected from the save.
            Assert.Equal(new[] { "Успешно" }, captions);

            var manager = new ConfigManager();
            Assert.True(manager.Load("DualConnector.xml"));
            var config = manager.Configuration;
            var device = config.Devices.Single();
            // The steps never set WaitAck 6 or WaitPacket 45, so these come from what the form
            // writes on its own.
            Assert.Equal((DC.Shared.Enums.ConnectionType.Ethernet, "192.168.1.10:8080", 6, 45),
                (device.Connection.Type, device.Connection.IpAddres, device.Sa.WaitAck, device.Sa.WaitPacket));
            Assert.Equal((DC.Shared.Enums.LogType.DEBUG, "15", DC.Shared.Enums.SwitchState.ON), (config.LogConfig.LogType, config.LogConfig.ClearTime, config.FreeResourceAuto));
        }

        /// <summary>
        /// Each row makes one field invalid, with an octet of 256, port 0 or a clear time of 366,
        /// and leaves the other two valid.
        /// </summary>
        [Theory]
        [InlineData("192.168.001.256", "8080", "30")]
        [InlineData("192.168.001.010", "0", "30")]
        [InlineData("192.168.001.010", "8080", "366")]
        public void FullFormRejectsABadAddressPortOrClearTime(string ip, string port, string clearTime)
        {
            var captions = Ui.Run(() => new FullConfigForm(), form =>
            {
                form.Get<TextBox>("LogClearTimeTextBox").Text = clearTime;
                EnterEthernet(form, ip, port);
                form.Get<Button>("SaveButton").PerformClick();
            });
            Assert.Equal(new[] { "Ошибка формата" }, captions);
            // A rejected save must leave the file byte for byte as it was.
            Assert.Equal(_original, File.ReadAllText(File_));
        }

        [Fact]
        public void LiteFormSavesTheConnection()
        {
            Ui.Run(() => new LiteConfigForm(), form =>
            {
                EnterEthernet(form, "010.000.000.001", "9100");
                form.Get<Button>("SaveButton").PerformClick();
            });
            var manager = new ConfigManager();
            Assert.True(manager.Load("DualConnector.xml"));
            Assert.Equal("10.0.0.1:9100", manager.Configuration.Devices[0].Connection.IpAddres);
        }
    }
}
