/*
 * Provides tracing for the connector. TraceSourceHelper is a TraceSource whose level starts at
 * Error; it adds byte-buffer dumps that can decode a protocol packet, mask card-related fields and
 * print sixteen bytes per hex line. LogHelper holds the shared static trace source, attaches a
 * file listener to it, keeps the list of log folders and applies the level and retention settings.
 * Buffer dumps always write through the static LogHelper.GetTrace, so that source's switch and
 * listeners decide what appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using DualConnector.Contracts;

namespace DualConnector.Helpers
{
    /// <summary>
    /// String overloads forward to TraceEvent with id 0. Byte overloads choose a raw or a decoded
    /// dump by comparing numeric SourceLevels values: Error 3, Warning 7, Information 15, Verbose
    /// 31.
    /// </summary>
    public class TraceSourceHelper : TraceSource
    {
        string _name;
        private const int bInStr = 16;                      // Количество HEX байт в строке одной для Write, Read
        /// <summary>
        /// One dump line holds three characters per hex byte (48), a separator space and sixteen
        /// text characters, 65 in all.
        /// </summary>
        private const int STRING_LEN = 16 * 4 + 1;
        public TraceSourceHelper(string name)
            : base(name)
        {
            // Only errors pass until LogHelper.SetSettings installs a new switch.
            Switch.Level = SourceLevels.Error;
            _name = name;
        }

        public void TraceError(string message)
        {
            TraceEvent(TraceEventType.Error, 0, message);
        }

        public void TraceError(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Error, 0, format, args);
        }

        public void TraceWarning(string message)
        {
            TraceEvent(TraceEventType.Warning, 0, message);
        }

        public void TraceWarning(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Warning, 0, format, args);
        }

        public void TraceVerbose(string message)
        {
            TraceEvent(TraceEventType.Verbose, 0, message);
        }

        public void TraceVerbose(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Verbose, 0, format, args);
        }

        /// <summary>
        /// Dumps raw bytes when the switch is at Verbose, and also at any level for buffers of five
        /// bytes or fewer, such as single control bytes. Null is ignored.
        /// </summary>
        public void TraceVerbose(byte[] data)
        {
            var level = Switch.Level;
            if (data != null && ((int)level >= (int)SourceLevels.Verbose || data.Length <= 5))
            {
                TraceBuffer(data);
            }
        }

        /// <summary>
        /// Passes Information when the switch is at Information or Verbose, so both levels get the
        /// decoded and masked form; below that nothing is written. It reads data.Length without a
        /// null check, so it needs a buffer.
        /// </summary>
        public void TraceDebug(byte[] data)
        {
            var level = Switch.Level;
            TraceInformation(data, data.Length, (int)level >= (int)SourceLevels.Information ? SourceLevels.Information : level);
        }

        /// <summary>
        /// Keeps the current level: Information decodes and masks, Verbose dumps raw, lower levels
        /// write nothing.
        /// </summary>
        public void TraceInformation(byte[] data)
        {
            if (data != null)
            {
                var level = Switch.Level;
                TraceInformation(data, data.Length, level);
            }
        }
        /// <summary>
        /// Decoding happens only at exactly Information and only for buffers longer than five
        /// bytes; other buffers at Information or above are dumped as they are. Exceptions are
        /// reported as a warning instead of propagating.
        /// </summary>
        private void TraceInformation(byte[] data, long length, SourceLevels sourceLevel)
        {
            if (data != null && (int)sourceLevel >= (int)SourceLevels.Information)
            {
                try
                {
                    if (sourceLevel == SourceLevels.Information && data.Length > 5)
                    {
                        var packet = new DecoderSA();
                        int bytesLeft = 0;
                        DecoderSA.DecodeErrors err = packet.ParsePacket(data, ref bytesLeft);
                        switch (err)
                        {
                            case DecoderSA.DecodeErrors.OK_PARTIAL:
                            case DecoderSA.DecodeErrors.DATA_LEN_ERROR:
                            case DecoderSA.DecodeErrors.IO_PENDING:
                                TraceInformation("Wait data");
                                break;
                            case DecoderSA.DecodeErrors.OK:
                                {
                                    byte[] msg = PacketToArray(packet);
                                    if (msg != null)
                                    {
                                        byte[] body;
                                        packet.MakeBody(out body);
                                        // The masked copy is rebuilt from decoded fields, so its
                                        // CRC differs; this puts the two received CRC bytes in its
                                        // place. Example: 20 bytes with 3 trailing give source
                                        // index 15.
                                        Array.Copy(data, data.Length - 2 - bytesLeft, msg, msg.Length - 2, 2);
                                        TraceBuffer(msg);
                                    }
                                    break;
                                }
                            default:
                                TraceInformation(err.ToString());
                                break;

                        }
                        // Trailing bytes are moved to the front and the local reference is shrunk
                        // to them. A tail of five bytes or fewer that does not start a frame, such
                        // as an ACK, is dumped.
                        if (bytesLeft > 0)
                        {
                            Array.Copy(data, data.Length - bytesLeft, data, 0, bytesLeft);
                            Array.Resize(ref data, bytesLeft);
                            if (bytesLeft <= 5 && data[0] != (byte)TransportSA.SASignals.STX && data[0] != (byte)TransportSA.SASignals.SOH)
                            {
                                TraceBuffer(data);
                                data = null;
                            }
                        }
                    }
                    else
                    {
                        TraceBuffer(data);
                    }
                }
                catch (Exception ex)
                {
                    TraceWarning("Ошибка логирования {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a mask the length of the field. Binary fields, held as hex text, get "2A" pairs,
        /// the hex code of '*'; other fields get '*'. Example: length 6 gives "2A2A2A" or "******";
        /// length 5 gives only two pairs.
        /// </summary>
        private static string SecretString(DecoderSA.ESAField id, int length)
        {
            string s;
            if (DecoderSA.CheckFieldBinary(id))
            {
                s = "2A";
                s = new StringBuilder(length).Insert(0, s, length / 2).ToString();
            }
            else
            {
                s = new string('*', length);
            }
            return s;
        }

        /// <summary>
        /// Copies each non-empty field from SAF_TRX_AMOUNT up to, not including, SAF_SIZE into a
        /// fresh decoder. PAN, track, PIN, expiry, CVV2, MAC, file and tag fields are replaced by
        /// same-length masks. The result is framed as a whole STX packet, or null for an empty
        /// packet.
        /// </summary>
        private static byte[] PacketToArray(DecoderSA packet)
        {
            if (!packet.IsEmpty())
            {
                var p1 = new DecoderSA();
                for (DecoderSA.ESAField i = DecoderSA.ESAField.SAF_TRX_AMOUNT; i < DecoderSA.ESAField.SAF_SIZE; i++)
                {
                    var v = packet.GetField(i);
                    if (!string.IsNullOrEmpty(v))
                    {
                        switch (i)
                        {
                            case DecoderSA.ESAField.SAF_PAN:
                            case DecoderSA.ESAField.SAF_PAN_MERCH:
                                p1.SetField(i, SecretString(i, v.Length));
                                continue;
                            case DecoderSA.ESAField.SAF_EXP_DATE:
                            case DecoderSA.ESAField.SAF_TRACK2_DATA:
                            case DecoderSA.ESAField.SAF_PIN_DATA:
                            case DecoderSA.ESAField.SAF_MAC:
                            case DecoderSA.ESAField.SAF_TRACK2_DATA_MERCH:
                            case DecoderSA.ESAField.SAF_PIN_DATA_MERCH:
                            case DecoderSA.ESAField.SAF_EXP_DATE_MERCH:
                            case DecoderSA.ESAField.SAF_TRACK1_DATA:
                            case DecoderSA.ESAField.SAF_CVV2_DATA:
                            case DecoderSA.ESAField.SAF_CARD_SEQ_NUMBER:
                            case DecoderSA.ESAField.SAF_FILE_DATA:
                            case DecoderSA.ESAField.SAF_PULSAR_TAGS:
                            case DecoderSA.ESAField.SAF_TRACK3_DATA:
                                p1.SetField(i, SecretString(i, v.Length));
                                continue;
                            default:
                                p1.SetField(i, v);
                                break;
                        }
                    }
                }
                byte[] body;
                p1.MakeBody(out body);
                byte[] packet1;
                TransportSA.GetTransportPacket(body, out packet1);
                return packet1;
            }
            return null;
        }

        private static void TraceBuffer(byte[] buf)
        {
            if (buf != null)
            {
                TraceBuffer(buf, 0, buf.Length);
            }
        }

        /// <summary>
        /// Prints sixteen bytes per line as "XX " groups, then a space, then the same bytes as
        /// characters. The loop also stops at the buffer end.
        /// </summary>
        private static void TraceBuffer(byte[] buf, int offset, int length)
        {
            if (buf != null)
            {
                var lineText = new StringBuilder(STRING_LEN);
                var inString = new StringBuilder(bInStr);
                int nBytes = 0;
                for (int i = offset; i < offset + length && i < buf.Length; i++)
                {
                    var bt = buf[i];
                    lineText.Append(string.Format("{0:X2} ", bt));
                    inString.Append(MakeChar(bt));
                    if (nBytes++ == bInStr - 1)
                    {
                        lineText.Append(' ');
                        lineText.Append(inString.ToString());
                        LogHelper.GetTrace.TraceInformation(lineText.ToString());
                        lineText.Remove(0, lineText.Length);
                        inString.Remove(0, inString.Length);
                        nBytes = 0;
                    }
                }
                if (lineText.Length != 0)
                {
                    // Pads a short last line to 49 characters, the width of a full hex part plus
                    // separator, so the text columns line up. Example: 3 bytes take 9 characters,
                    // so 40 spaces are inserted.
                    lineText.Insert(lineText.Length, " ", bInStr * 3 + 1 - lineText.Length);
                    lineText.Append(inString);
                    LogHelper.GetTrace.TraceInformation(lineText.ToString());
                }
            }
        }

        /// <summary>
        /// NUL, bell, tab, line feed, form feed, carriage return and 0x0E print as '.', which keeps
        /// each dump on one line. Other bytes are decoded with code page 1251; if that fails, the
        /// empty catch leaves '.'.
        /// </summary>
        private static char MakeChar(byte bt)
        {
            var ch = '.';
            switch (bt)
            {
                case 0x00:
                case 0x07:
                case 0x09:
                case 0x0a:
                case 0x0c:
                case 0x0d:
                case 0x0e:
                    break;
                default:
                    {
                        try
                        {
                            var ret = Encoding.GetEncoding(1251).GetChars(new[] { bt });
                            if (ret.Length > 0)
                            {
                                ch = ret[0];
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
            }
            return ch;
        }
    }

    public class LogHelper : ILogHelper
    {
        #region Const

        private const string _fileName = "DualConnector";

        #endregion

        #region Member Fields

        private FileTracer fileTracer;
        /// <summary>
        /// Holds every folder passed to Initialise or ChangePath, without duplicates. Old folders
        /// stay, so cleanup still covers them.
        /// </summary>
        private List<string> _logFolders = new List<string>();
        /// <summary>
        /// Holds retention in days; int.MaxValue keeps every file until SetSettings.
        /// </summary>
        private int _logClearTime = int.MaxValue;
        /// <summary>
        /// It is static, so the source given to any instance is shared by all of them and by
        /// GetTrace, which TraceSourceHelper and TransportSA use.
        /// </summary>
        private static TraceSourceHelper _trace;
        #endregion

        #region Constructor

        public LogHelper(TraceSourceHelper trace)
        {
            if (trace != null)
            {
                _trace = trace;
            }
        }

        public static TraceSourceHelper GetTrace
        {
            get { return _trace; }
        }

        #endregion

        #region Behaviour

        void DisposeFileTracer()
        {
            if (fileTracer != null)
            {
                _trace.Listeners.Remove(fileTracer);
                fileTracer.Dispose();
                fileTracer = null;
            }
        }

        /// <summary>
        /// Does nothing while a listener exists, so callers dispose the old one first.
        /// </summary>
        void AddNewFileTracer(string path)
        {
            if (fileTracer == null)
            {
                fileTracer = new FileTracer(Path.Combine(path, _fileName), ".log", true);
                if (!_trace.Listeners.Contains(fileTracer))
                {
                    _trace.Listeners.Add(fileTracer);
                }
            }
        }
        void AddLogFolder(string path)
        {
            if (!_logFolders.Contains(path))
            {
                _logFolders.Add(path);
            }
        }

        /// <summary>
        /// Registers the folder, then replaces any listener with one in that folder. The
        /// constructor must have set the trace source. ChangePath does the same steps.
        /// </summary>
        public void Initialise(string path)
        {
            AddLogFolder(path);
            DisposeFileTracer();
            AddNewFileTracer(path);
        }

        public void ChangePath(string path)
        {
            DisposeFileTracer();
            AddNewFileTracer(path);
            AddLogFolder(path);
        }

        /// <summary>
        /// Must follow Initialise or ChangePath, because it sets the filter on fileTracer. Stores
        /// the retention and purges old files in all registered folders at once. Then it maps the
        /// log type to a switch level and a filter number; an unlisted type gives Off and 0.
        /// </summary>
        public void SetSettings(int clearTime, ConfigParameters.LOG_TYPE logType)
        {
            _logClearTime = clearTime;
            ClearOutdatedLogFiles(_logFolders, _logClearTime);
            // Уровень лога из настроек
            int iLevel = 0;
            var srcLevel = SourceLevels.Off;
            switch (logType)
            {
                case ConfigParameters.LOG_TYPE.VERBOSE:
                    // Each number equals the integer value of the SourceLevels chosen with it.
                    iLevel = 31;
                    srcLevel = SourceLevels.Verbose;
                    break;
                case ConfigParameters.LOG_TYPE.DEBUG:
                    iLevel = 15;
                    srcLevel = SourceLevels.Information;
                    break;
                case ConfigParameters.LOG_TYPE.ADVANCED:
                    iLevel = 7;
                    srcLevel = SourceLevels.Warning;
                    break;
                case ConfigParameters.LOG_TYPE.SYSTEM:
                    iLevel = 3;
                    srcLevel = SourceLevels.Error;
                    break;

                default:
                    break;
            }
            // Logged before the switch is replaced, so the previous level and filter decide
            // whether it appears.
            _trace.TraceError("Log TYPE is '" + logType + "'");
            _trace.Switch = new SourceSwitch("SourceSwitch") { Level = srcLevel };
            fileTracer.Filter = new LevelTraceFilter(iLevel);
        }

        /// <summary>
        /// Flushes before the listener is detached and disposed. SetSettings and ClearLogs then
        /// need a new Initialise or ChangePath.
        /// </summary>
        public void FreeResources()
        {
            if (fileTracer != null)
            {
                fileTracer.Flush();
            }
            DisposeFileTracer();
        }

        public void Flush()
        {
            if (fileTracer != null)
            {
                fileTracer.Flush();
            }
        }

        #endregion

        #region Clear old logs

        /// <summary>
        /// Names are read as "DualConnector" followed by yyyyMMdd. Age runs from that midnight to
        /// the current local time, and files at least logClearTime days old are deleted. Example:
        /// with 7 days, a file dated the 1st goes from the 8th 00:00 on but stays on the 7th at
        /// 23:00 (6.96 days).
        /// </summary>
        static void ClearOutdatedLogFiles(IEnumerable<string> directories, int logClearTime)
        {
            foreach (var directory in directories)
            {
                try
                {
                    foreach (string fileName in Directory.GetFiles(directory,
                                                                    _fileName + "*.log",
                                                                    SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            string fName = Path.GetFileNameWithoutExtension(fileName);
                            if (fName != null)
                            {
                                // For example, "DualConnector.log" leaves an empty string,
                                // Substring throws and the general catch keeps the file.
                                string shortName = fName.Substring(_fileName.Length);
                                var year = int.Parse(shortName.Substring(0, 4));
                                var month = int.Parse(shortName.Substring(4, 2));
                                var day = int.Parse(shortName.Substring(6, 2));
                                var filePath = new DateTime(year, month, day);
                                TimeSpan ts = DateTime.Now.Subtract(filePath);
                                if (ts.TotalDays < logClearTime)
                                {
                                    continue;
                                }
                                File.Delete(fileName);
                            }
                        }
                        catch (IOException)
                        {
                            // An IOException, such as a file in use, is only logged, and the scan
                            // goes on.
                            _trace.TraceInformation("Can't delete outdated file {0}", fileName);
                        }
                        catch (Exception)
                        {
                            // a name without a date is skipped
                        }
                    }
                }
                catch
                {
                    // No action - bad directory name
                }
            }
        }

        /// <summary>
        /// Deletes every DualConnector*.log file in all registered folders regardless of age. The
        /// file the listener is writing is emptied through ClearFile instead. Relies on fileTracer
        /// being set.
        /// </summary>
        public void ClearLogs()
        {
            foreach (var directory in _logFolders)
            {
                try
                {
                    foreach (string fileName in Directory.GetFiles(directory,
                                                                    _fileName + "*.log",
                                                                    SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            // GetFiles returns paths built from the registered folder, so this
                            // ordinal comparison matches only when CurrentFileName is written the
                            // same way.
                            if (string.Equals(fileName, fileTracer.CurrentFileName))
                            {
                                fileTracer.ClearFile();
                            }
                            else
                            {
                                File.Delete(fileName);
                            }
                        }
                        catch (IOException)
                        {
                            _trace.TraceInformation("Can't delete outdated file {0}", fileName);
                        }
                    }
                }
                catch
                {
                    // No action - bad directory name
                }
            }
        }
        #endregion
    }
}
