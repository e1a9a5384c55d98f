/*
 * Parses caret-separated message strings into a level, a button mask, a caption, a body and an
 * optional query list, and maps them to WPF message-box buttons and icons. The type passed to the
 * constructor fixes which Parse overload works: Info and Message use the one-string form, List and
 * Edit the two-string form. Each parse step returns 0 on success or a distinct nonzero code, and
 * traces the reason. The Buttons and Icon properties then read the Control and Level values that
 * parsing filled in.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;

namespace DC.PosGui2
{
    class MessageData
    {
        /// <summary>
        /// The numeric values matter only for comparison; Parse checks Type against them to choose
        /// a parser.
        /// </summary>
        public enum EType
        {
            Info = 0,
            Message = 1,
            List = 2,
            Edit = 3,
            Print = 4,
        }

        /// <summary>
        /// Bit flags combined in Control; Buttons tests them with masks, so several can be set at
        /// once.
        /// </summary>
        [FlagsAttribute]
        public enum Ebuttons
        {
            MbOk = 0x00000001,
            MbYes = 0x00000002,
            MbCancel = 0x00000004,
            MbNo = 0x00000008,
            MbTimeout = 0x00000010,
            MbEscape = 0x00000020,
            MbError = 0x00000040,
        }


        public EType Type;
        public int Level;
        public int Control;
        public string Caption;
        public string Message;
        public string Queries;
        public int TimeoutSec;

        private const string std_err = "Error parse data string: {0}";

        /// <summary>
        /// Combinations are tested from widest to narrowest, so Yes+No+Cancel wins over Yes+No. For
        /// example, Control 3 (Ok|Yes) fails the first three masks and matches Yes alone, giving
        /// YesNo. Cancel or No alone falls through to OK.
        /// </summary>
        public MessageBoxButton Buttons
        {
            get
            {
                if ((Control & (int)(Ebuttons.MbYes | Ebuttons.MbCancel | Ebuttons.MbNo)) ==
                            (int)(Ebuttons.MbYes | Ebuttons.MbCancel | Ebuttons.MbNo))
                    return MessageBoxButton.YesNoCancel;

                if ((Control & (int)(Ebuttons.MbOk | Ebuttons.MbCancel)) == (int)(Ebuttons.MbOk | Ebuttons.MbCancel))
                    return MessageBoxButton.OKCancel;

                if ((Control & (int)(Ebuttons.MbYes | Ebuttons.MbNo)) == (int)(Ebuttons.MbYes | Ebuttons.MbNo))
                    return MessageBoxButton.YesNo;

                if ((Control & (int)Ebuttons.MbYes) == (int)Ebuttons.MbYes)
                    return MessageBoxButton.YesNo;

                return MessageBoxButton.OK;
            }
        }

        /// <summary>
        /// Levels 1 to 4 pick an icon; 0, the constructor default, or any other value gives no
        /// icon.
        /// </summary>
        public MessageBoxImage Icon
        {
            get
            {
                switch (Level)
                {
                    case 1:
                        return MessageBoxImage.Information;
                    case 2:
                        return MessageBoxImage.Question;
                    case 3:
                        return MessageBoxImage.Warning;
                    case 4:
                        return MessageBoxImage.Error;
                }
                return MessageBoxImage.None;
            }
        }

        /// <summary>
        /// Queries is left null here and is set only by a successful ParseList or ParseEdit.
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

        /// <summary>
        /// Returns 100 when the instance was built as List, Edit or Print, since those need the
        /// two-string overload.
        /// </summary>
        public int Parse(string data)
        {
            if (Type == EType.Info)
                return ParseInfo(data);
            if (Type == EType.Message)
                return ParseMessage(data);

            Trace.TraceError(std_err, "Unknow type message"); //"невизвестный тип сообщения"
            return 100;
        }

        /// <summary>
        /// Returns 101 for Info, Message or Print instances.
        /// </summary>
        public int Parse(string message, string data)
        {
            if (Type == EType.List)
                return ParseList(message, data);
            if (Type == EType.Edit)
                return ParseEdit(message, data);

            Trace.TraceError(std_err, "Unknow type message"); //"невизвестный тип сообщения"
            return 101;
        }

        /// <summary>
        /// Turns ';' separators into newlines; null or empty input gives an empty string.
        /// </summary>
        private string GetNormString(string data)
        {
            var result = new StringBuilder(string.IsNullOrEmpty(data) ? 0 : data.Length + 50);

            if (!string.IsNullOrEmpty(data))
                foreach (var str in data.Split(new[] { ';' }))
                {
                    // A newline is added only once text exists, so leading empty segments vanish:
                    // ";;a" gives "a", while "a;;b" gives "a", an empty line, then "b".
                    if (result.Length != 0) result.Append('\n');

                    result.Append(str);
                }
            return result.ToString();
        }

        public int ParseInfo(string data)
        {
            return ParseMessage(data);
        }

        /// <summary>
        /// Expects "level^control^caption^body". For "2^3^Title^a;b", Level becomes 2, Control 3,
        /// Caption "Title" and Message "a\nb". An empty level, control or caption field keeps its
        /// current value.
        /// </summary>
        public int ParseMessage(string data)
        {
            if (string.IsNullOrEmpty(data) || data.Length < 3)
            {
                Trace.TraceError(std_err, "Empty data string"); //"пустая строка данных"
                return 1;
            }

            try
            {
                // Codes 2, 4 and 6 mean a missing separator, and 3 and 5 a non-numeric level or
                // control.
                int prev, next = data.IndexOf('^');
                if (next < 0)
                {
                    Trace.TraceError(std_err, "Absent 1-st element `^`"); //"отсутствует 1-й элемент")
                    return 2;
                }
                if (next > 0 && !int.TryParse(data.Substring(0, next), out Level))
                {
                    Trace.TraceError(std_err, "unknown level"); //"неизвестный уровень"
                    return 3;
                }

                // Skipping past the separator starts the next search after it; without the
                // increment IndexOf would find the same '^' again.
                prev = ++next;
                next = data.IndexOf('^', prev);
                if (next < 0)
                {
                    Trace.TraceError(std_err, "Absent 2-nd element `^`"); //"отсутствует 2-й элемент")
                    return 4;
                }
                if (next - prev > 0 && !int.TryParse(data.Substring(prev, next - prev), out Control))
                {
                    Trace.TraceError(std_err, "unknown control"); //"неизвестный контроль"
                    return 5;
                }

                prev = ++next;
                next = data.IndexOf('^', prev);
                if (next < 0)
                {
                    Trace.TraceError(std_err, "Absent 3-rd element `^`"); //"отсутствует 3-й элемент")
                    return 6;
                }
                if (next - prev > 0)
                    Caption = data.Substring(prev, next - prev);

                // Text after the third '^' is optional; if nothing follows, Message keeps its
                // current value.
                next++;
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

        public int ParseList(string message, string data)
        {
            // Queries is set only when the header parses, so a failed message leaves the list
            // untouched.
            var result = ParseMessage(message);
            if (result == 0)
                Queries = GetNormString(data);
            return result;
        }

        public int ParseEdit(string message, string data)
        {
            return ParseList(message, data);
        }

    }
}
