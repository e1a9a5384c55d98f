/*
 * Converts a packet to and from an XML message made of id/value fields. SAToXml has
 * ProcessDevice.FillRequest load the packet into a DecoderSA. It then turns each record into an
 * SAField, either hex-encoding it or stripping the characters listed in anyOf. It adds the timeout
 * and the first device's connection data and serializes the result with SerializeToString. XmlToSa
 * deserializes a response, rebuilds the records in a fresh DecoderSA and has
 * ProcessDevice.FillResponse copy them into a new SAPacket. Text and hex are converted through
 * code page 1251 both ways, so binary fields travel as raw characters in the XML but appear as hex
 * text in the packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DualConnector;
using DC.Shared.Process;
using System.Text.RegularExpressions;
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Shared.Models;

namespace DC.Shared.Converters
{
    public static class SAConverter
    {
        /// <summary>
        /// Characters SAToXml treats as unfit for XML text: a value holding any of them is either
        /// sent hex-encoded or has them removed by Normalize.
        /// </summary>
        private static char[] anyOf = new char[]{'\x00','\x01','\x02','\x03','\x04','\x05','\x06','\x07','\x08','\x0B','\x0C',
            '\x0E','\x0F','\x10','\x11','\x12','\x13','\x14','\x15','\x16','\x17','\x18','\x19','\x1A','\x1B','\x1C','\x1D','\x1E','\x1F' };

        /// <summary>
        /// Serializes with the runtime type of value, with no namespace declarations, no XML
        /// declaration and indented output; a null value throws because GetType is called on it.
        /// </summary>
        public static string SerializeToString<T>(T value)
        {
            // Configures how the Serialize method serializes strings and objects into XML documents.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            settings.Encoding = Encoding.GetEncoding(1251);
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value, ns);
                    return textWriter.ToString();
                }
            }
        }

        /// <summary>
        /// True when str holds none of the anyOf characters; a null str throws.
        /// </summary>
        private static bool CheckXMLCharset( string str ) {
            return str.IndexOfAny( anyOf ) < 0;
        }
        /// <summary>
        /// Encodes str with code page 1251 and writes each byte as two uppercase hex digits with no
        /// separator, e.g. "AB" gives "4142".
        /// </summary>
        private static string BinaryToString(string str) {
            return BitConverter.ToString( Encoding.GetEncoding(1251).GetBytes( str ) ).Replace( "-", string.Empty);
        }
        /// <summary>
        /// Reverse of BinaryToString: reads two hex digits at a time into bytes and decodes them
        /// with code page 1251, e.g. "4142" gives "AB". A non-hex pair throws FormatException and
        /// an odd length makes the last Substring throw; both callers catch this per field.
        /// </summary>
        private static string StringToBinary(string hex) {
            int len = hex.Length;
            byte[] raw = new byte[len / 2];
            for ( int i = 0 ; i < len ; i += 2 ) {
                raw[i / 2] = Convert.ToByte( hex.Substring( i, 2 ), 16 );
            }
            return Encoding.GetEncoding(1251).GetString(raw);
        }
        /// <summary>
        /// Removes anyOf characters one at a time, rescanning the whole text after each removal, so
        /// a value with one such character between 'a' and 'b' becomes "ab".
        /// </summary>
        private static string Normalize( string str ) {
            int index;
            StringBuilder sb = new StringBuilder(str);
            while (( index = sb.ToString().IndexOfAny(anyOf)) >= 0 ) {
                sb.Remove( index, 1);
            }
            return sb.ToString();
        }

        public static string SAToXml( ISAPacket packet, ConfigurationModel config, int timeoutSec )
        {
            DecoderSA lRequest = new DecoderSA();
            SaXmlFormatRequest msg = new SaXmlFormatRequest();
            
            ProcessDevice.FillRequest( packet, lRequest );
            List<SARecord> SAFields = lRequest.GetFields();

            // Hex mode is on by default and is turned off only when a config is given with
            // HexStringFormatSpecified false, so a null config keeps it on.
            bool hexStringFormat = true;
            LogHelper.GetTrace.TraceInformation( "Hex string format = " + ( ( config != null ) && config.HexStringFormatSpecified ) );
            if ( ( config != null ) && ( !config.HexStringFormatSpecified ) )
            {
                hexStringFormat = false;
            }
            foreach (SARecord pSaRecord in SAFields)
            {
                string value = pSaRecord.value;

                SAField field = new SAField();
                field.id = pSaRecord.id.ToString();

                try
                {
                    // Binary fields hold hex text in the packet and are turned back into raw
                    // characters here, so the checks below see the actual bytes.
                    if (  DecoderSA.CheckFieldBinary( ( ESAField)pSaRecord.id )) {
                        value = StringToBinary(value);
                    }
                    // With hex mode on, a value holding any anyOf character is sent as hex with
                    // hex set to "True"; otherwise those characters are stripped, which also drops
                    // them from a binary field's bytes.
                    if ( hexStringFormat && ! CheckXMLCharset( value ) ) 
                    {
                        field.hex = true.ToString();
                        field.Value = BinaryToString( value );
                    } else {
                        field.Value = Normalize( value );
                    }
                    
                    msg.SAFields.Add(field);
                }
                catch
                {
                    // A bad hex value or any other failure skips only this field; the rest of the
                    // message is still built.
                    LogHelper.GetTrace.TraceError( "Error create field id = " + field.id );
                }
            }
            if ( timeoutSec > 0 ) {
                msg.Timeout = timeoutSec;
            }
            // Only the first configured device is used, and only when it has a Connection.
            if ( ( config != null ) && ( config.Devices != null ) && ( config.Devices.Length > 0 ) && ( config.Devices[0].Connection != null ) )
            {
                if ( ( config.Devices[0].Connection.Type == ConnectionType.COM ) )
                {
                    // Keeps the first run of digits in the port name, e.g. "COM3" gives "3"; a
                    // name with no digits gives an empty string.
                    msg.Port = Regex.Match( config.Devices[0].Connection.Port, @"\d+" ).Value;
                    msg.Baudrate = ( ( int )config.Devices[0].Connection.Baudrate ).ToString();
                }
                else
                {
                    // ETHERNET
                    msg.IpAddres = config.Devices[0].Connection.IpAddres;
                }
            }

            return SerializeToString( msg );
        }

        public static ISAPacket XmlToSa( string data )
        {
            DecoderSA lRequest = new DecoderSA();
            try
            {
                XmlSerializer serializer = new XmlSerializer( typeof( SaXmlFormatResponse ) );
                // CheckCharacters is off so a response holding characters that XML text normally
                // forbids can still be read.
                XmlReader reader = XmlReader.Create( new StringReader( data ), new XmlReaderSettings { CheckCharacters = false } );

                SaXmlFormatResponse parsedMessage = ( SaXmlFormatResponse )serializer.Deserialize( reader );

                List<SARecord> fields = lRequest.GetFields();

                foreach ( SAField pFld in parsedMessage.SAFields )
                {
                    SARecord record = new SARecord();
                    byte id = 0;
                    try
                    {
                        // A missing or non-numeric id, or one above 255, fails TryParse and leaves
                        // id at 0, so the record is stored under id 0.
                        byte.TryParse( pFld.id, out id );
                        record.id = id;

                        string value = pFld.Value;
                        // Binary field values are re-encoded as hex text so the packet receives
                        // hex for them.
                        if ( DecoderSA.CheckFieldBinary( ( ESAField )record.id ) ) {
                            value = BinaryToString( value );
                        }
                        // A missing, empty or "false" hex attribute (in any case) means plain
                        // text; otherwise the value is hex-decoded. For a binary field the two
                        // steps cancel, e.g. "4142" becomes "34313432" and then "4142" again.
                        if (string.IsNullOrEmpty(pFld.hex) || pFld.hex.Equals(false.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            record.value = value;
                        }
                        else
                        {
                            record.value = StringToBinary( value );
                            LogHelper.GetTrace.TraceVerbose(" hex string field id = " + pFld.id);
                            LogHelper.GetTrace.TraceVerbose(" converted string length = " + record.value.Length);
                        }
                        fields.Add(record);
                    } catch
                    {
                        LogHelper.GetTrace.TraceError( "Error parse field id = " + pFld.id );
                    }
                }
            } catch ( Exception exc )
            {
                // A failure of the whole parse is only traced; the response is still built from
                // whatever records were added before it.
                LogHelper.GetTrace.TraceInformation(exc.Message);
            }
            SAPacket response = new SAPacket();
            ProcessDevice.FillResponse( response, lRequest );
            return response;
        }
    }
}
