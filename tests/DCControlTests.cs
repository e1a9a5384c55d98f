/*
 * Tests three things: the service configuration's save and load of a shared file and a
 * per-terminal file, the packing of an empty operation, and that every operation field id reaches
 * the XML as its number. The DCINSTALL collection keeps these tests from running in parallel with
 * the updater tests, which also change CSINSTALL.
 */
using System;
using System.IO;
using System.Linq;
using DC.Control;
using DC.Shared.Converters;
using DC.Shared.Enums;
using DC.Shared.Infrastructure;
using DualConnector;
using Xunit;

namespace DC.Tests
{
    [Collection("DCINSTALL")]
    public class DCControlTests
    {
        private readonly DcServiceFixture _dc;

        public DCControlTests(DcServiceFixture dc)
        {
            _dc = dc;
            new DC.Shared.Helpers.LogHelper(new DC.Shared.Helpers.TraceSourceHelper("DualConnector"));
        }

        [Fact]
        public void ServiceConfigSavesAndLoadsTheSharedAndTerminalFiles()
        {
            // A fresh folder per run keeps files from earlier runs from satisfying the loads
            // below.
            var install = Path.Combine(_dc.Folder, "service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(install);
            // The previous CSINSTALL is restored in finally, so later tests see it even when an
            // assertion fails.
            var before = Environment.GetEnvironmentVariable("CSINSTALL");
            Environment.SetEnvironmentVariable("CSINSTALL", install);
            try
            {
                var shared = new ServiceConfig();
                shared.Configuration.connectionType = ConnectionType.Ethernet;
                shared.Configuration.IpAddres = "10.0.0.5:2000";
                Assert.True(shared.Save(@"Service\config\Connector.xml"));
                // The terminal config starts from the shared one and changes only Port, so its
                // file must still carry the shared address.
                var terminal = new ServiceConfig(shared);
                terminal.Configuration.Port = "COM4";
                Assert.True(terminal.Save(@"Service\config\T1\Connector.xml"));

                var loaded = new ServiceConfig();
                Assert.True(loaded.Load(@"Service\config\Connector.xml"));
                // Fields the test never set must come back with these values.
                Assert.Equal((9015, "COM1", "10.0.0.5:2000", 6, 45, SwitchState.ON), (loaded.Configuration.ServerPort, loaded.Configuration.Port,
                    loaded.Configuration.IpAddres, loaded.Configuration.WaitAck, loaded.Configuration.WaitPacket, loaded.Configuration.TripleAck));
                Assert.True(loaded.Load(@"Service\config\T1\Connector.xml"));
                Assert.Equal(("COM4", "10.0.0.5:2000"), (loaded.Configuration.Port, loaded.Configuration.IpAddres));
                // No T2 file was saved, so Load reports false.
                Assert.False(loaded.Load(@"Service\config\T2\Connector.xml"));
            }
            finally { Environment.SetEnvironmentVariable("CSINSTALL", before); }

            // the import of an old DualConnector.xml reads the file the dialog names
            var manager = new ConfigManager();
            // This file is read from the fixture folder directly, outside the CSINSTALL folder
            // restored above.
            Assert.True(manager.Load(Path.Combine(_dc.Folder, "DualConnector.xml")));
            Assert.Equal("COM1", manager.Configuration.Devices[0].Connection.Port);
        }

        [Fact]
        public void NewOperationPacksWithEmptyFieldLists()
        {
            var node = new SAOperation().Pack(new System.Xml.XmlDocument());
            Assert.Equal(("", ""), (node["FIELDS"].InnerText, node["FIELDSRESP"].InnerText));
        }

        [Fact]
        public void FieldIdsAreTheNumbersDualConnectorSends()
        {
            // Each field id is cast to ESAPacket by its number, and that name picks the ISAPacket
            // property. The value 7 or "07" is set to match the property type, and the XML must
            // then contain that same number as a field id.
            foreach (SAOperation.E_FieldID id in Enum.GetValues(typeof(SAOperation.E_FieldID)))
            {
                var property = typeof(ISAPacket).GetProperty(((ESAPacket)id).ToString());
                var packet = new SAPacket();
                property.SetValue(packet, property.PropertyType == typeof(int) ? (object)7 : "07");
                Assert.Contains($"<field id=\"{(int)id}\"", SAConverter.SAToXml(packet, new ConfigManager().Configuration, 0));
            }
        }
    }
}
