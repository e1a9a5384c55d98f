/*
 * Converts device packets to and from an XML form built from SaXmlFormatRequest and
 * SaXmlFormatResponse. SAToXml has ProcessDevice fill a DecoderSA from the packet and turns each
 * SARecord into an SAField. It then adds the timeout and the first device's connection settings
 * and serializes the request. XmlToSa deserializes a response, rebuilds SARecords in a fresh
 * DecoderSA and has ProcessDevice fill a new SAPacket from it. Values containing anyOf characters
 * are either hex-encoded through code page 1251 and flagged with hex, or stripped, and flagged
 * values are decoded on the way back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text.RegularExpressions;
using DualConnector;
using DC.Shared.Models;
using DC.Shared.Infrastructure;
using DC.Shared.Process;
using DC.Shared.Helpers;

namespace DC.Shared.Converters
{
    public static class SAConverter
    {
        /// <summary>
        /// Сериализует объект в строку
        /// </summary>
        static public string SerializeToString<T>(T value)
        {
            // The single empty qualified name stops the serializer from writing its default xsi
            // and xsd namespace declarations on the root element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            // Uses the runtime type of value, so a derived instance is serialized with its own
            // members; value must not be null here.
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true; // extremely important to do this because the xml message data goes all on one line
            settings.OmitXmlDeclaration = true;
            using (StringWriter textWriter = new StringWriter())
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value, ns);
                    return textWriter.ToString();
                }
        }

        // The presence of any of these characters in our generated xml seems to cause some of the
        // xmlWriters to throw exceptions.
        private static char[] anyOf = { '\x0000', '\x0001', '\x0002', '\x0003', '\x0004', '\x0005', '\x0006', '\x0007', '\x0008', '\x000B', '\x000C', '\x000E', '\x000F',
            '\x0010', '\x0011', '\x0012', '\x0013', '\x0014', '\x0015', '\x0016', '\x0017', '\x0018', '\x0019', '\x001A', '\x001B', '\x001C', '\x001D', '\x001E', '\x001F'};

        /// <summary>
        /// Проверяет, чтобы все символы были рабочими
        /// </summary>
        private static bool CheckXMLCharset(string str)
        {
            // True when str has none of the anyOf characters, since IndexOfAny returns -1 when
            // nothing matches.
            return str.IndexOfAny(anyOf) < 0;
        }

        /// <summary>
        /// Переводит строку в шестнадцатеричную запись
        /// </summary>
        private static string BinaryToString(string str)
        {
            // Each character becomes its code page 1251 byte, written as two uppercase hex digits
            // with BitConverter's dashes removed, e.g. "AB" gives "41-42" and then "4142".
            return BitConverter.ToString(Encoding.GetEncoding(1251).GetBytes(str)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Переводит шестнадцатеричную запись в строку
        /// </summary>
        private static string StringToBinary(string hex)
        {
            // Reverses BinaryToString by reading two hex digits per byte, e.g. "4142" gives bytes
            // 0x41 and 0x42, which code page 1251 turns back into "AB".
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return Encoding.GetEncoding(1251).GetString(bytes);
        }

        /// <summary>
        /// Удаляет все невалидные ХМЛ-сиволы из строки
        /// </summary>
        private static string Normalize(string str)
        {
            int indx;

            var sb = new StringBuilder(str);
            // Removes the first match and searches the rebuilt string again until no anyOf
            // character is left, so every occurrence is dropped.
            while ((indx = sb.ToString().IndexOfAny(anyOf)) >= 0)
            {
                sb.Remove(indx, 1);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Преобразует пакет в ХМЛ
        /// </summary>
        public static string SAToXml(ISAPacket packet, ConfigurationModel config, int timeoutSec)
        {
            DecoderSA response = new DecoderSA();
            SaXmlFormatRequest statement = new SaXmlFormatRequest();

            ProcessDevice.FillRequest(packet, response);
            List<SARecord> records = response.GetFields();
            // Hex encoding is on by default, including when config is null; only a config with
            // HexStringFormatSpecified false turns it off, leaving Normalize to strip the
            // characters.
            bool HexString = true;
            LogHelper.GetTrace.TraceInformation("Hex string format = " + (config != null ? config.HexStringFormatSpecified.ToString() : string.Empty));
            if (config != null && !config.HexStringFormatSpecified)
                HexString = false;

                foreach (var a in records)
            {
                SAField field = new SAField();
                field.id = a.id.ToString();
                // Only values that contain anyOf characters get the hex flag, which XmlToSa checks
                // to decode them; other values pass through Normalize unchanged.
                if (HexString && !CheckXMLCharset(a.value))
                {
                    field.hex = true.ToString();
                    field.Value = BinaryToString(a.value);
                }
                else
                {
                    field.Value = Normalize(a.value);
                }
                statement.SAFields.Add(field);
            }
            // A zero or negative timeout leaves Timeout at its default.
            if (timeoutSec > 0) statement.Timeout = timeoutSec;
            // Only the first configured device is used, and only when it has a Connection.
            if (config != null && config.Devices != null && config.Devices.Length != 0 && config.Devices[0].Connection != null)
            {
                if (config.Devices[0].Connection.Type == ConnectionType.ComPort)
                {
                    // Keeps the first run of digits in the port name, e.g. "COM3" gives "3"; a
                    // name with no digits gives an empty string.
                    statement.Port = Regex.Match(config.Devices[0].Connection.Port, @"\d+").Value;
                    statement.Baudrate = ((int)config.Devices[0].Connection.Baudrate).ToString();
                    
                }
                else
                {
                    statement.IpAddres = config.Devices[0].Connection.IpAddres;
                }
            }
           

            return SerializeToString<SaXmlFormatRequest>(statement);
        }

        /// <summary>
        /// Преобразует ХМЛ в пакет
        /// </summary>
        public static ISAPacket XmlToSa(string data)
        {
            DecoderSA response = new DecoderSA();
            try
            {
               
                XmlSerializer serializer1 = new XmlSerializer(typeof(SaXmlFormatResponse));
                // CheckCharacters false lets the reader accept characters XML normally rejects, so
                // values that were not hex-encoded still parse.
                XmlReader reader = XmlReader.Create(new StringReader(data), new XmlReaderSettings { CheckCharacters = false });
                SaXmlFormatResponse packet = (SaXmlFormatResponse)serializer1.Deserialize(reader);

                List<SARecord> records = response.GetFields();
                foreach (var a in packet.SAFields)
                {
                    SARecord record = new SARecord();
                    byte id = 0;
                    // An id that is not a valid byte becomes 0, because the TryParse result is not
                    // checked.
                    byte.TryParse(a.id, out id);
                    record.id = id;
                    // Any non-empty hex attribute marks the value as hex, whatever its text;
                    // SAToXml writes "True".
                    if (string.IsNullOrEmpty(a.hex))
                    {
                        record.value = a.Value;
                    }
                    else
                    {
                        record.value = StringToBinary(a.Value);
                        LogHelper.GetTrace.TraceVerbose(" hex strtring = " + a.Value);
                        LogHelper.GetTrace.TraceVerbose(" converted string  = " + record.value);
                    }
                    records.Add(record);
                }
            }
                catch (Exception e)
            {
                // Errors are only logged; a packet is still built and returned from whatever the
                // decoder holds.
                LogHelper.GetTrace.TraceInformation(e.Message);
            }
            SAPacket sapacket = new SAPacket();
            ProcessDevice.FillResponse(sapacket, response);
            return sapacket;
        }
    }
}
