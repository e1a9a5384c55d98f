/*
 * Writes trace output to a text file in code page 1251 (Windows Cyrillic). The file is opened on
 * the first write and appended to. Write, WriteLine, the message overload of TraceEvent, Close,
 * Flush and the timer handler are synchronized on the instance, so the writer and the isData flag
 * change under one lock. Each write sets isData, and the 2-second timer flushes only when
 * something was written since its last tick. In daily mode, the first write on a new day closes
 * the file and opens one named with the date.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace DC.PosGui2
{
    class FileTracer : TraceListener
    {
        private readonly string filePrefix;
        private readonly string fileExtension;
        private readonly Boolean _isDaily;

        /// <summary>
        /// Writes are refused until this time. The default is DateTime.MinValue, so writing is
        /// allowed from the start.
        /// </summary>
        DateTime writeEnable;
        private StreamWriter fstream = null;
        private readonly Encoding targetEncoding;


        private bool isData; // для таймера 
        /// <summary>
        /// Day of the month of the last write. 0 means nothing has been written yet.
        /// </summary>
        private int LastWriteDay;

        // таймер объявлен как поле класса
        private readonly System.Timers.Timer oTimer;

        public FileTracer(string _filePrefix, string _fileExtension)
        {
            filePrefix = _filePrefix;
            fileExtension = _fileExtension;
            targetEncoding = Encoding.GetEncoding(1251);
            // Create a timer 
            oTimer = new System.Timers.Timer();
            //  обработчик события Elapsed
            oTimer.Elapsed += OnTimedEvent;
            // Buffered text reaches the file about 2 seconds after it is written.
            oTimer.Interval = 2000;
            oTimer.Enabled = true;
        }

        public FileTracer(string filePrefix, string fileExtension, Boolean isDaily)
            : this(filePrefix, fileExtension)
        {
            _isDaily = isDaily;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Close()
        {
            if (fstream != null)
            {
                // Leaves a closing line stamped with the thread id before the file is released.
                fstream.WriteLine(GetDataTime() + "Log closed...\tID{0}", Thread.CurrentThread.ManagedThreadId);
                fstream.Flush();
                fstream.Close();
                fstream = null;
            }
        }

        public new void Dispose()
        {
            // Close runs first, so the closing line is written before base disposal.
            Close();
            base.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Flush()
        {
            if (fstream != null)
            {
                fstream.Flush();
            }
            base.Flush();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Write(string s)
        {
            StreamWriter streamWriter = GetStreamWriter();
            if (streamWriter != null)
            {
                // Unlike WriteLine, adds no time stamp or thread id.
                streamWriter.Write(s);
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteLine(string s)
        {
            StreamWriter streamWriter = GetStreamWriter();
            if (streamWriter != null)
            {
                // Gives lines of the form "dd.MM.yy HH:mm:ss.fff text\tID7".
                streamWriter.WriteLine(GetDataTime() + s + "\tID" + Thread.CurrentThread.ManagedThreadId);
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // With no Filter set, every event is written.
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                StreamWriter streamWriter = GetStreamWriter();
                if (streamWriter != null)
                {
                    // The event's own time is converted to local time, so it matches the
                    // DateTime.Now stamps that WriteLine uses.
                    string strTime = GetDataTime(eventCache.DateTime.ToLocalTime());
                    streamWriter.WriteLine(strTime + message + "\tID" + eventCache.ThreadId);
                    isData = true;
                }
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Formats the message, then takes the synchronized overload.
            TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
        }

        private static string GetDataTime(DateTime? dt = null)
        {
            return String.Format("{0:dd.MM.yy HH:mm:ss.fff} ", dt ?? DateTime.Now);
        }

        //обработчик события таймера 
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (fstream != null)
            {
                if (isData)
                {
                    fstream.Flush();
                }
                isData = false;
            }
        }

        private StreamWriter GetStreamWriter()
        {
            DateTime dateTime = DateTime.Now;
            // While the back-off lasts, the write is dropped.
            if (writeEnable > dateTime)
            {
                return null;
            }
            // изменилось число - закрываем старый лог и создаем новый
            if (LastWriteDay == 0)
            {
                LastWriteDay = dateTime.Day;
            }
            else if (_isDaily && LastWriteDay != dateTime.Day)
            {
                // The old file gets its closing line before the new day's file is opened below.
                Close();
                LastWriteDay = dateTime.Day;
            }
            // Подготовка ресурса для протоколирования
            if (fstream == null)
            {
                // Daily files are named prefix + yyyyMMdd + extension, for example
                // TestGUIyyyyMMdd.log.
                string outputFile = _isDaily ? filePrefix + String.Format("{0:yyyyMMdd}", dateTime) + fileExtension : filePrefix + fileExtension;
                outputFile = Environment.ExpandEnvironmentVariables(outputFile);
                String dirName = System.IO.Path.GetDirectoryName(outputFile);
                if (!String.IsNullOrEmpty(dirName) && !Directory.Exists(dirName))
                {
                    try
                    {
                        // A failure here is ignored. The open below then fails and starts the
                        // back-off.
                        Directory.CreateDirectory(dirName);
                    }
                    catch
                    { }
                }

                try
                {
                    // Appends, with a 256 KB buffer that the timer or Flush empties.
                    fstream = new StreamWriter(outputFile, true, targetEncoding, 256 * 1024);
                }
                catch (Exception e)
                {// Нельзя выдать сообщение - можно зациклиться

                    // writeEnable is set before TraceError. If the error comes back to this
                    // listener, GetStreamWriter then returns null instead of trying the open again
                    // in a loop.
                    writeEnable = DateTime.Now + TimeSpan.FromSeconds(5);
                    System.Diagnostics.Trace.TraceError(e.Message);
                    fstream = null;
                }
            }

            return fstream;
        }
    }
}
