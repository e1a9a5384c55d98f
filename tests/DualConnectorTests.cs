/*
 * Copies the shipped DualConnector.xml into a temporary install folder with its port rewritten,
 * points DCINSTALL at that folder and starts the Python service script there. The tests then drive
 * DCLink, ProcessDevice, ConfigManager, the SA converter and five FileTracer instances against it.
 * xUnit shares one DcServiceFixture across every class in the "DCINSTALL" collection and runs
 * those classes one after another. Because of that, a test that changes DCINSTALL or the config
 * file puts it back in a finally block. The alias gives the assembly referenced as updater its own
 * root namespace, so its DualConnector.FileTracer can be named beside the other tracers.
 */
extern alias updater;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DC.Shared.Converters;
using DC.Shared.Enums;
using DC.Shared.Infrastructure;
using DC.Shared.Models;
using DC.Shared.Process;
using DualConnector;
using Xunit;

namespace DC.Tests
{
    /// <summary>An install folder (DCINSTALL) with DualConnector.xml, and the DC service stand-in on a free port.</summary>
    public class DcServiceFixture : IDisposable
    {
        /// <summary>
        /// Computed once per process by walking up from the test binaries to the first folder that
        /// contains "stubs". The shipped config and every service script are read relative to it.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Each fixture gets a fresh GUID-named folder, so configs written in earlier runs are
        /// never picked up.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dc-install-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port is picked before the config is written, because it is written into that config.
        /// </summary>
        public readonly int Port = FreePort();
        private readonly Process _service;

        public DcServiceFixture()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "DualConnector.xml"),
                File.ReadAllText(Path.Combine(Root, "004_DualConnector/src/DualConnector/DualConnector.xml")).Replace("9015", Port.ToString()));
            // Environment variables are process-wide, so every test in the collection sees this
            // folder unless it changes the variable and restores Folder afterwards.
            Environment.SetEnvironmentVariable("DCINSTALL", Folder);
            // The script is given the rewritten config path, so it listens on the port written
            // there.
            _service = Process.Start(new ProcessStartInfo("python3", $"\"{Root}/stubs/dc_service.py\" \"{Folder}/DualConnector.xml\"") { UseShellExecute = false });
            // Polls with a connect up to 100 times, 100 apart in Thread.Sleep terms (about ten
            // seconds). The first connection that succeeds is disposed at once and ends the
            // constructor.
            for (var i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // The process is killed and DCINSTALL is cleared. The temporary folder itself is left
            // on disk.
            _service.Kill();
            Environment.SetEnvironmentVariable("DCINSTALL", null);
        }

        /// <summary>
        /// Binding port 0 on loopback makes the OS assign a port. Its number is read and the
        /// listener is stopped before returning, so another process can bind that number.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>One exchange as the cash-register program runs it.</summary>
        public static DCLink Exchange(ISAPacket request, out ISAPacket response)
        {
            // The response is created before init, so the out value is non-null even when
            // InitResources fails.
            response = new SAPacket();
            var link = new DCLink();
            link.InitResources();
            // The exchange is attempted only when init left ErrorCode at 0. A config or load
            // failure is therefore reported through the returned link without touching the
            // service.
            if (link.ErrorCode == 0)
                link.Exchange(ref request, ref response, 30000);
            // FreeResources runs on both paths, so each helper call leaves no link open.
            link.FreeResources();
            return link;
        }
    }

    /// <summary>
    /// Marks DcServiceFixture as a collection fixture. One instance is built for the first class in
    /// "DCINSTALL" and disposed after the last, and xUnit does not run that collection's classes in
    /// parallel.
    /// </summary>
    [CollectionDefinition("DCINSTALL")]
    public class InstallFolderCollection : ICollectionFixture<DcServiceFixture> { }

    [Collection("DCINSTALL")]
    public class DCLinkTests
    {
        private readonly DcServiceFixture _dc;

        public DCLinkTests(DcServiceFixture dc) { _dc = dc; }

        [Fact]
        public void SaleThroughTheServiceComesBackApproved()
        {
            var results = 0;
            var link = new DCLink();
            // Counts OnExchange raises; one successful exchange must raise it exactly once.
            link.OnExchange += r => results++;
            link.InitResources();
            // The script echoes operation 1, amount "1000" and currency "643", and answers with
            // status 1 and host code "00", as the asserts check.
            ISAPacket request = new SAPacket { OperationCode = 1, Amount = "1000", CurrencyCode = "643" };
            ISAPacket response = new SAPacket();
            Assert.Equal(0, link.Exchange(ref request, ref response, 30000));
            Assert.Equal(1, results);
            Assert.Equal((1, "1000", "643", 1, "00"), (response.OperationCode, response.Amount, response.CurrencyCode, response.Status, response.ResponseCodeHost));
            Assert.Contains("Amount: 1000", response.ReceiptData);
            // FREERESOURCE_AUTO is ON in the shipped config: the link must be initialised again.
            Assert.Equal((int)DCLink.ErrCode.REQUEST_ERROR, link.Exchange(ref request, ref response, 30000));
        }

        [Fact]
        public void ServiceErrorDocumentBecomesTheErrorCode()
        {
            // Operation code 77 makes the service answer with an error document. Its code becomes
            // ErrorCode, and its description is the enum name "REQUEST_ERROR".
            var link = DcServiceFixture.Exchange(new SAPacket { OperationCode = 77 }, out _);
            Assert.Equal((int)DCLink.ErrCode.REQUEST_ERROR, link.ErrorCode);
            Assert.Equal("REQUEST_ERROR", link.ErrorDescription);
        }

        [Fact]
        public void SecondRunOnOneDeviceWaitsForItsOwnAnswer()
        {
            var manager = new ConfigManager();
            // A bare file name loads here. The address check in the reload test shows that this is
            // the fixture's rewritten copy.
            Assert.True(manager.Load("DualConnector.xml"));
            var device = new ProcessDevice(manager.Configuration, null, 30000);
            var response = new SAPacket();
            // Two runs on the same device object: the second must come back with its own amount
            // "200", not with the first answer "100".
            foreach (var amount in new[] { "100", "200" })
            {
                device.Run(new SAPacket { OperationCode = 1, Amount = amount });
                // Waits up to 100 times 50 (about five seconds) for STATUS.END. GetResponse is
                // called whether or not the wait ended.
                for (var i = 0; i < 100 && device.Status != ProcessDevice.STATUS.END; i++)
                    Thread.Sleep(50);
                device.GetResponse(response);
            }
            Assert.Equal((DCLink.ErrCode.OK, "200"), (device.Error, response.Amount));
        }

        [Fact]
        public void NoServiceGivesErrorConnect()
        {
            // The shared config is edited in place; the finally block writes the original text
            // back, so later tests reach the service again.
            var config = Path.Combine(_dc.Folder, "DualConnector.xml");
            var text = File.ReadAllText(config);
            try
            {
                // Swapping the fixture port for another free one leaves nothing listening at the
                // configured address, which yields ERROR_CONNECT.
                File.WriteAllText(config, text.Replace(_dc.Port.ToString(), DcServiceFixture.FreePort().ToString()));
                Assert.Equal((int)DCLink.ErrCode.ERROR_CONNECT, DcServiceFixture.Exchange(new SAPacket { OperationCode = 26 }, out _).ErrorCode);
            }
            finally { File.WriteAllText(config, text); }
        }

        [Fact]
        public void MissingOrBrokenConfigGivesConfigError()
        {
            // An empty subfolder of the install folder, used as DCINSTALL, so no DualConnector.xml
            // is found.
            var folder = Path.Combine(_dc.Folder, "empty");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("DCINSTALL", folder);
            try
            {
                // A missing file gives CONFIG_ERROR_DEVICES. The truncated document written next,
                // "<ROOT><DEVICES>", gives the same code.
                Assert.Equal((int)DCLink.ErrCode.CONFIG_ERROR_DEVICES, DcServiceFixture.Exchange(new SAPacket { OperationCode = 26 }, out _).ErrorCode);
                File.WriteAllText(Path.Combine(folder, "DualConnector.xml"), "<ROOT><DEVICES>");
                Assert.Equal((int)DCLink.ErrCode.CONFIG_ERROR_DEVICES, DcServiceFixture.Exchange(new SAPacket { OperationCode = 26 }, out _).ErrorCode);
            }
            finally { Environment.SetEnvironmentVariable("DCINSTALL", _dc.Folder); }
        }

        [Fact]
        public void SavedConfigReloadsWithTheSameServiceAddress()
        {
            var manager = new ConfigManager();
            Assert.True(manager.Load("DualConnector.xml"));
            // ServiceIpAddres holds the "host:port" text read from the config. The check is
            // repeated after a Save and a Load of that saved file, to prove the round trip keeps
            // it.
            Assert.Equal("127.0.0.1:" + _dc.Port, manager.Configuration.ServiceIpAddres);
            Assert.True(manager.Save("saved.xml"));
            Assert.True(manager.Load("saved.xml"));
            Assert.Equal("127.0.0.1:" + _dc.Port, manager.Configuration.ServiceIpAddres);
        }
    }

    public class SAConverterTests
    {
        // DCLink.InitResources creates the shared trace the converter logs to.
        public SAConverterTests() { new DC.Shared.Helpers.LogHelper(new DC.Shared.Helpers.TraceSourceHelper("DualConnector")); }

        [Fact]
        public void FillRequestPutsPropertiesUnderTheirFieldNumbers()
        {
            var decoder = new DecoderSA();
            // The expected pairs map the properties to fields: Amount 0, CurrencyCode 4,
            // OperationCode 25, Status 39, ReceiptData 90. TextResponse is "", and no field for it
            // appears in the expected list.
            var packet = new SAPacket { Amount = "500", CurrencyCode = "643", OperationCode = 59, Status = 1, TextResponse = "", ReceiptData = "r" };
            // A raw field set by number travels with the others and comes back through GetFields.
            packet.SetField(22, "x");
            ProcessDevice.FillRequest(packet, decoder);
            // Both sides are sorted, so only the set of "id=value" pairs is compared, not their
            // order.
            Assert.Equal(new[] { "0=500", "4=643", "25=59", "39=1", "90=r", "22=x" }.OrderBy(s => s),
                decoder.GetFields().Select(f => f.id + "=" + f.value).OrderBy(s => s));

            var back = new SAPacket();
            ProcessDevice.FillResponse(back, decoder);
            // Reading the same decoder back restores each property. TrxID, whose field was never
            // set, reads as -1.
            Assert.Equal(("500", "643", 59, 1, "r", -1), (back.Amount, back.CurrencyCode, back.OperationCode, back.Status, back.ReceiptData, back.TrxID));
            Assert.Equal("x", back.GetFields().Single(f => f.id == 22).value);
        }

        [Fact]
        public void BinaryAndControlCharacterFieldsTravelAsHex()
        {
            var packet = new SAPacket { OperationCode = 1, AdditionalData = "0102", TextResponse = "a\u0002b" };
            var config = new ConfigManager().Configuration;
            var xml = SAConverter.SAToXml(packet, config, 30);
            Assert.Contains("<field id=\"86\" hex=\"True\">0102</field>", xml);
            Assert.Contains("<field id=\"19\" hex=\"True\">610262</field>", xml);
            // The third SAToXml argument is written as the timeout element.
            Assert.Contains("<timeout>30</timeout>", xml);

            config.HexStringFormat = "OFF";
            Assert.Contains("<field id=\"19\">ab</field>", SAConverter.SAToXml(packet, config, 0));

            var response = SAConverter.XmlToSa("<response><field id=\"19\" hex=\"True\">610262</field><field id=\"86\">AB</field><field id=\"25\">1</field></response>");
            Assert.Equal(("a\u0002b", "4142", 1), (response.TextResponse, response.AdditionalData, response.OperationCode));
        }

        [Fact]
        public void SerialDeviceSendsPortAndBaudrate()
        {
            // A new ConfigurationModel already has a device at index 0; its connection is replaced
            // by a serial one.
            var config = new ConfigurationModel();
            config.Devices[0].Connection = new ConnectionModel { Type = ConnectionType.COM, Port = "COM3", Baudrate = PortBaudrate.Br9600 };
            // The port name "COM3" is sent as ncom 3, and the Br9600 value as baudrate 9600.
            var xml = SAConverter.SAToXml(new SAPacket { OperationCode = 26 }, config, 0);
            Assert.Contains("<ncom>3</ncom>", xml);
            Assert.Contains("<baudrate>9600</baudrate>", xml);
        }
    }

    public class FileTracerTests
    {
        [Fact]
        public void EachTracerWritesBracesAsTextToItsOwnFile()
        {
            // The directory is not created here; each tracer must create it for its file.
            var dir = Path.Combine(Path.GetTempPath(), "tracers-" + Guid.NewGuid().ToString("N"));
            var tracers = new TraceListener[] { new DC.Shared.FileTracer(Path.Combine(dir, "a"), ".log"), new DC.Shared.FileTracer(Path.Combine(dir, "b"), ".log"),
                new RALNEZO.PosGui.FileTracer(Path.Combine(dir, "c"), ".log"), new DC.PosGui2.FileTracer(Path.Combine(dir, "d"), ".log"), new updater::DualConnector.FileTracer(Path.Combine(dir, "e"), ".log") };
            foreach (var tracer in tracers)
            {
                // Tracer i writes "{i}". The braces check that the text is written literally and
                // not treated as a format placeholder.
                tracer.WriteLine("{" + Array.IndexOf(tracers, tracer) + "}");
                // Closing flushes each file before it is read below.
                tracer.Close();
            }
            for (var i = 0; i < tracers.Length; i++)
                Assert.Contains("{" + i + "}\tID", File.ReadAllText(Path.Combine(dir, "abcde"[i] + ".log")));
        }
    }
}
