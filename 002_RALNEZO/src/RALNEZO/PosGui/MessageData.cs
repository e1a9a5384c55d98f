/*
 * Holds one dialog request parsed from caret-delimited text and turns its numeric fields into
 * WinForms button and icon choices. The type given at construction decides which Parse overload
 * applies. Info and Message take one string, and List and Edit take a second string that fills
 * Queries. ParseMessage reads "level^control^caption^text", and GetNormString turns
 * semicolon-separated text into newline-separated lines. Every parse method returns 0 on success
 * or a nonzero code naming the step that failed, after tracing the error.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RALNEZO.PosGui
{
    internal class MessageData
    {
        public enum EType
        {
            Info,
            Message,
            List,
            Edit,
            Print,
            Close = 7
        }

        /// <summary>
        /// Bit values 1, 2, 4 and 8 (Ok, Yes, Cancel, No) are the bits that the Buttons property
        /// tests in Control.
        /// </summary>
        [Flags]
        public enum Ebuttons
        {
            MbOk = 1,
            MbYes = 2,
            MbCancel = 4,
            MbNo = 8,
            MbTimeout = 0x10,
            MbEscape = 0x20,
            MbError = 0x40
        }

        private const string std_err = "Error parse data string: {0}";
        public EType Type;
        public int Level;
        public int Control;
        public string Caption;
        public string Message;
        public string Queries;

        public int TimeoutSec;

        /// <summary>
        /// Masks are tried from the widest combination down. 14 (Yes, Cancel, No) gives
        /// YesNoCancel, 5 (Ok, Cancel) gives OKCancel, and 10 or a bare 2 gives YesNo. Any other
        /// value, including 0, falls through to OK. For example, Control 7 gives 7&amp;14=6, which
        /// fails, then 7&amp;5=5, so the result is OKCancel.
        /// </summary>
        public MessageBoxButtons Buttons
        {
            get
            {
                if ((Control & 14) == 14)
                    return MessageBoxButtons.YesNoCancel;
                if ((Control & 5) == 5)
                    return MessageBoxButtons.OKCancel;
                if ((Control & 10) == 10)
                    return MessageBoxButtons.YesNo;
                if ((Control & 2) == 2)
                    return MessageBoxButtons.YesNo;
                return (Control & 1) == 1 ? MessageBoxButtons.OK : MessageBoxButtons.OK;
            }
        }

        public MessageBoxIcon Icon
        {
            get
            {
                // Levels 1 to 4 map to increasing severity; 0 and any other value give no icon.
                switch (Level)
                {
                    case 1:
                        return MessageBoxIcon.Asterisk;
                    case 2:
                        return MessageBoxIcon.Question;
                    case 3:
                        return MessageBoxIcon.Exclamation;
                    case 4:
                        return MessageBoxIcon.Hand;
                    default:
                        return MessageBoxIcon.None;
                }
            }
        }

        /// <summary>
        /// With Level and Control at 0, Buttons yields OK and Icon yields None until a parse
        /// succeeds. Queries stays null until ParseList runs, and no parse method changes
        /// TimeoutSec.
        /// </summary>
        public MessageData(EType type)
        {
            Type = type;
            Level = 0;
            Control = 0;
            Caption = "";
            Message = "";
            TimeoutSec = 30;
        }

        /// <returns>0- Ok, !0- error</returns>
        public int Parse(string data)
        {
            if (Type == EType.Info)
            {
                return ParseInfo(data);
            }
            else if (Type == EType.Message)
            {
                return ParseMessage(data);
            }

            // Print, Close, List and Edit requests cannot use the one-string form and get code
            // 100.
            Trace.TraceError(std_err, "Unknow type message");
            return 100;
        }

        /// <returns>0- Ok, !0- error</returns>
        public int Parse(string message, string data)
        {
            if (Type == EType.List)
            {
                return ParseList(message, data);
            }

            if (Type == EType.Edit)
            {
                return ParseEdit(message, data);
            }

            // Code 101 separates a wrong type here from code 100 in the one-string overload.
            Trace.TraceError(std_err, "Unknow type message");
            return 101;
        }

        /// <summary>
        /// Rejoins the parts with '\n', so "a;b" becomes "a\nb". A newline is added only once the
        /// builder is non-empty, so leading empty parts vanish: ";;b" becomes "b". Null or empty
        /// input gives "".
        /// </summary>
        private string GetNormString(string data)
        {
            var result = new System.Text.StringBuilder(string.IsNullOrEmpty(data) ? 0 : data.Length + 50);
            if (!string.IsNullOrEmpty(data))
            {
                foreach (var s in data.Split(new[] { ';' }))
                {
                    if (result.Length != 0) result.Append('\n');
                    result.Append(s);
                }
            }
            return result.ToString();
        }


        /// <returns>0- Ok, !0- error</returns>
        public int ParseInfo(string data) => ParseMessage(data);

        /// <returns>0- Ok, !0- error</returns>
        public int ParseMessage(string data)
        {
            // Three carets are the minimum well-formed input, so "^^^" still parses. It leaves
            // every field at its previous value.
            if (string.IsNullOrEmpty(data) || data.Length < 3)
            {
                Trace.TraceError(std_err, "Empty data string");
                return 1;
            }
            try
            {
                var start = data.IndexOf('^');
                if (start < 0)
                {
                    Trace.TraceError(std_err, "Absent 1-st element `^`");
                    return 2;
                }
                // An empty level field keeps Level as it was. A failed TryParse writes 0 into
                // Level before code 3 is returned.
                if (start > 0 && !int.TryParse(data.Substring(0, start), out Level))
                {
                    Trace.TraceError(std_err, "unknown level");
                    return 3;
                }
                start++;

                var end = data.IndexOf('^', start);
                if (end < 0)
                {
                    Trace.TraceError(std_err, "Absent 2-nd element `^`");
                    return 4;
                }
                // As with the level, an empty control field keeps Control, and a failed parse
                // leaves it at 0.
                if ((end - start) > 0 && !int.TryParse(data.Substring(start, end - start), out Control))
                {
                    Trace.TraceError(std_err, "unknown control");
                    return 5;
                }
                end++;

                var next = data.IndexOf('^', end);
                if (next < 0)
                {
                    Trace.TraceError(std_err, "Absent 3-rd element `^`");
                    return 6;
                }
                // An empty caption keeps the previous Caption instead of clearing it.
                if ((next - end) > 0)
                    Caption = data.Substring(end, next - end);
                next++;
                // Everything after the third caret becomes the message, including any further
                // carets. For example, "2^5^Title^a;b" gives Level 2 (Question), Control 5
                // (OKCancel), Caption "Title" and Message "a\nb".
                if (data.Length > next)
                    Message = GetNormString(data.Substring(next, data.Length - next));
            }
            catch (Exception e)
            {
                Trace.TraceError(std_err, e.Message);
                return 16;
            }
            return 0;
        }

        /// <returns>0- Ok, !0- error</returns>
        public int ParseList(string message, string data)
        {
            // Queries is set only when the header parses. Otherwise the header's error code is
            // returned unchanged and Queries is left as it was.
            int item = ParseMessage(message);
            if (item == 0)
            {
                Queries = GetNormString(data);
            }
            return item;
        }

        /// <returns>0- Ok, !0- error</returns>
        public int ParseEdit(string message, string data) => ParseList(message, data);
    }
}
