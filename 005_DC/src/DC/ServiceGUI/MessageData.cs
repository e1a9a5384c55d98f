/*
 * Holds one dialog request parsed from a caret-separated string: "level^control^caption^text". Its
 * level and control numbers are turned into WinForms icon and button choices. The one-argument
 * Parse handles Info and Message requests. The two-argument Parse handles List and Edit requests;
 * these parse the message the same way and store the second string as Queries. Every parse returns
 * 0 on success, or a nonzero code naming the step that failed. Fields parsed before a failure keep
 * their new values. Semicolons in the text and in the queries become newlines.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace DC.ServiceGUI
{
    // class for DataString 
    class MessageData
    {
        /// <summary>
        /// The Buttons property tests Control against unions of these bits: 0x0e is Yes, Cancel and
        /// No; 0x05 is Ok and Cancel; 0x0a is Yes and No.
        /// </summary>
        [Flags]
        public enum  Ebuttons : Int32
        {
            MbOk      = 0x01,
            MbYes     = 0x02,
            MbCancel  = 0x04,
            MbNo      = 0x08,
            MbTimeout = 0x10,
            MbEscape  = 0x20,
            MbError   = 0x40
        }
        /// <summary>
        /// Message data type enum
        /// </summary>
        public enum EType
        {
            /// <summary>
            /// simple information
            /// </summary>
            Info,
            /// <summary>
            /// message from DCCmd
            /// </summary>
            Message,
            /// <summary>
            /// User control with List
            /// </summary>
            List,
            /// <summary>
            /// User control with input string
            /// </summary>
            Edit,
            /// <summary>
            /// Help text on printer
            /// </summary>
            Print

        }

        /// <summary>
        /// The {0} placeholder receives the reason passed to Trace.TraceError.
        /// </summary>
        private const string std_err = "Error parse data string: {0}";

        /// <summary>
        /// Set type for Route
        /// </summary>
        public EType Type;

        /// <summary>
        /// Parsed data
        /// </summary>
        public Int32 Level;
        /// <summary>
        /// Bit mask made of Ebuttons values, taken from the second field.
        /// </summary>
        public Int32 Control;
        public string Caption;
        public string Message;
        /// <summary>
        /// Filled only by ParseList and ParseEdit, as newline-separated lines.
        /// </summary>
        public string Queries;
        /// <summary>
        /// Set to 30 by the constructor; no parse method changes it.
        /// </summary>
        public int TimeoutSec;

        public MessageBoxButtons Buttons 
        {
            get
            {
                // The widest union is tested first. Control 0x0f matches here and gives
                // YesNoCancel. Control 0x07 fails this test (7 & 0x0e is 6) but matches the next
                // one and gives OKCancel. Control 0 falls through every test and gives OK.
                if ((Control & 0x0e) == 0x0e) return MessageBoxButtons.YesNoCancel;
                if ((Control & 0x05) == 0x05) return MessageBoxButtons.OKCancel;
                if ((Control & 0x0a) == 0x0a) return MessageBoxButtons.YesNo;
                if ((Control & 0x02) == 0x02) return MessageBoxButtons.YesNo;
                return (Control & 0x01) == 0x01 ? MessageBoxButtons.OK : MessageBoxButtons.OK;
            }
        }
        public MessageBoxIcon Icon 
        {
            get
            {
                // Levels 1 to 4 map to icons. Any other value, including the default 0, gives no
                // icon.
                switch(Level) // waitmessage level
                {
                    case 1: return MessageBoxIcon.Asterisk;
                    case 2: return MessageBoxIcon.Question;
                    case 3: return MessageBoxIcon.Exclamation;
                    case 4: return MessageBoxIcon.Hand;

                }
                return MessageBoxIcon.None;
            }
        } 
        public MessageData(EType type)
        {
            Type    = type;
            Level   = 0;
            Control = 0;
            Caption = "";
            Message = "";
            TimeoutSec = 30;
        }

        public Int32 Parse(String data)
        {
            switch(Type)
            {
                case EType.Info:
                    return ParseInfo(data);

                case EType.Message:
                    return ParseMessage(data);

                default:
                    Trace.TraceError(std_err,"Unknow type message");
                    // The codes 100 and 101 tell which overload rejected the type.
                    return 100;
            }
        }
        public Int32 Parse(String message, String data)
        {
            switch(Type)
            {
                case EType.List:
                    return ParseList(message, data);

                case EType.Edit:
                    return ParseEdit(message,data);
                default:
                    Trace.TraceError(std_err,"Unknow type message");
                    return 101;
            }
        }
        private String GetNormString(String data)
        {
            // The capacity is only a size hint; the text is rebuilt below.
            StringBuilder sb = new StringBuilder(String.IsNullOrEmpty(data) ? 0 : data.Length + 50);
            if (!String.IsNullOrEmpty(data))
            {
                // Each piece after the first is preceded by a newline only if something has
                // already been appended. So "a;;b" becomes "a\n\nb", but the empty pieces of ";b"
                // are dropped and it becomes "b".
                String[] ss = data.Split(';');
                foreach (String s in ss)
                {
                    if (sb.Length != 0) sb.Append('\n');
                    sb.Append(s);
                }
            }
            return sb.ToString();
        }
        public Int32 ParseInfo(String data)
        {
            // parse message
            return ParseMessage(data);
        }
        public Int32 ParseMessage(String data)
        {
            // dialog format: "level^control^text caption^message info " 
            if (String.IsNullOrEmpty(data) || data.Length < 3)
            {
                Trace.TraceError(std_err,"Empty data string");
                return 1;
            }
            // Example: "2^5^Title^Line1;Line2" gives Level 2, Control 5, Caption "Title" and
            // Message "Line1\nLine2". Buttons is then OKCancel and Icon is Question.
            try
            {
                // level
                Int32 pos = data.IndexOf('^');
                if (pos < 0)
                {
                    Trace.TraceError(std_err,"Absent 1-st element `^`");
                    return 2;
                }
                // An empty field keeps the previous value, which is 0 from the constructor.
                if (pos > 0)
                {
                    if (!Int32.TryParse(data.Substring(0, pos), out Level))
                    {
                        Trace.TraceError(std_err, "unknown level");
                        return 3;
                    }
                }
                // control characters 
                pos++;
                Int32 p = data.IndexOf('^', pos);
                if (p < 0)
                {
                    Trace.TraceError(std_err, "Absent 2-nd element `^`");
                    return 4;
                }
                if (p - pos > 0)
                {
                    if (!Int32.TryParse(data.Substring(pos, p - pos), out Control))
                    {
                        Trace.TraceError(std_err, "unknown control");
                        return 5;
                    }
                }
                // caption
                p++;
                Int32 p2 = data.IndexOf('^',p);
                if (p2 < 0)
                {
                    Trace.TraceError(std_err,"Absent 3-rd element `^`");
                    return 6;
                }
                // An empty caption keeps the previous Caption.
                if (p2-p  > 0)
                    Caption = data.Substring(p,p2-p);
                
                // text info
                p2++;
                // Everything after the third caret is the text, including any further carets.
                if (data.Length > p2)
                    Message = GetNormString(data.Substring(p2, data.Length - p2));
            }
            catch (Exception e)
            {
                Trace.TraceError(std_err, e.Message);
                // Any exception during parsing is traced and reported as code 16.
                return 16;
            }
            return 0;
        }

        public Int32 ParseList(String message, String data)
        {
            Int32 ret = ParseMessage(message);
            // A message error is returned as is, and Queries is left unchanged.
            if (ret != 0) return ret;
            Queries = GetNormString(data);
            return 0;
        }
        public Int32 ParseEdit(String message, String data) 
        {
            return ParseList(message,data);
        }
    }
}
