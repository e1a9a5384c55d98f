/*
 * Extends TraceSource with shorthand Error, Warning and Verbose calls, all using event id 0, and
 * adds a hex dump routine. The switch starts at Error and is replaced by LogHelper.SetSettings.
 * The dump writes through LogHelper.GetTrace, so a LogHelper must first have been built with a
 * trace. Each dump line shows 16 bytes as hex followed by their readable characters.
 */
using System.Diagnostics;

namespace DC.Shared.Helpers
{
    /// <summary>
    /// Класс для работы с TraceSource
    /// </summary>
    public class TraceSourceHelper : TraceSource
    {
        private string _name;

        /// <summary>
        /// Sets 16 bytes per dump line. 65 is the full line width: 16 × 3 hex characters, one
        /// space, then 16 text characters.
        /// </summary>
        private const int bInStr = 16, STRING_LEN = 65;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">название</param>
        public TraceSourceHelper(string name) : base(name)
        {
            // Only errors pass until LogHelper.SetSettings assigns a new switch.
            Switch.Level = System.Diagnostics.SourceLevels.Error;
            _name = name;
        }
        #endregion

        #region Trace formated string
        #region Error
        /// <summary>
        /// Сообщение с типом - ошибка
        /// </summary>
        /// <param name="message"></param>
        public void TraceError(string message)
        {
            // This overload passes the text unformatted, so braces in the message are written as
            // they are.
            TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
        }

        /// <summary>
        /// Сообщение с типом - ошибка
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void TraceError(string format, params object[] args)
        {
            TraceEvent(System.Diagnostics.TraceEventType.Error, 0, format, args);
        }
        #endregion Error

        #region Warning
        /// <summary>
        /// Сообщение с типом - предупреждение
        /// </summary>
        /// <param name="message"></param>
        public void TraceWarning(string message)
        {
            TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, message);
        }

        /// <summary>
        /// Сообщение с типом - предупреждение
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void TraceWarning(string format, params object[] args)
        {
            TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, format, args);
        }
        #endregion Warning

        #region Verbose
        /// <summary>
        /// Сообщение с типом - уведомление
        /// </summary>
        /// <param name="message"></param>
        public void TraceVerbose(string message)
        {
            TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, message);
        }

        /// <summary>
        /// Сообщение с типом - уведомление
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void TraceVerbose(string format, params object[] args)
        {
            TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, format, args);
        }
        #endregion Verbose
        #endregion Trace formated string

        #region Trace
        /// <summary>
        /// A null buffer is ignored; otherwise the whole buffer is dumped.
        /// </summary>
        private static void TraceBuffer(byte[] buf)
        {
            if (buf != null)
            {
                TraceBuffer(buf, 0, buf.Length);
            }
        }

        private static void TraceBuffer(byte[] buf, int offset, int length)
        {
            if (buf != null)
            {
                System.Text.StringBuilder strBuf = new System.Text.StringBuilder(STRING_LEN); //hex
                System.Text.StringBuilder asc = new System.Text.StringBuilder(bInStr); //ascii
                int i = 0;
                // The loop also stops at the buffer's end, so a length running past it is clipped.
                for (int iSch = offset; iSch < offset + length && iSch < buf.Length; iSch++)
                {
                    byte bt = buf[iSch];
                    strBuf.Append(string.Format("{0:X2} ", bt));
                    asc.Append(MakeChar(bt)); //ascii
                    // After the 16th byte of a line, the text column is appended and the line is
                    // written. For 20 bytes, this emits one full line and leaves 4 bytes for the
                    // tail.
                    if (i++ == bInStr - 1)
                    {
                        strBuf.Append(' ');
                        strBuf.Append(asc.ToString());
                        // Written at Information level through the static trace held by LogHelper.
                        DC.Shared.Helpers.LogHelper.GetTrace.TraceInformation(strBuf.ToString());
                        strBuf.Remove(0, strBuf.Length);
                        asc.Remove(0, asc.Length);
                        i = 0;
                    }
                }
                if (strBuf.Length != 0)
                {
                    // Pads the last partial line so its text column lines up. For example, 4 bytes
                    // give 12 hex characters, and 16 × 3 + 1 − 12 = 37 spaces bring it to column
                    // 49, as in a full line.
                    strBuf.Insert(strBuf.Length, " ", bInStr * 3 + 1 - strBuf.Length);
                    strBuf.Append(asc.ToString());
                    DC.Shared.Helpers.LogHelper.GetTrace.TraceInformation(strBuf.ToString());
                }
            }
        }

        private static char MakeChar(byte bt)
        {
            // The listed control bytes show as a dot. Any other byte is decoded with code page
            // 1251, and a decoding failure or an empty result also leaves the dot.
            char res = '.';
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
                    char[] buf;
                    try
                    {
                        buf = System.Text.Encoding.GetEncoding(1251).GetChars(new byte[] { bt });
                        if (buf.Length != 0)
                        {
                            res = buf[0];
                        }
                        break;
                    }
                    catch { break; }
                    finally { buf = null; }
            }
            return res;
        }
        #endregion
    }
}
