/*
 * Writes trace output to a text file in code page 1251: either one fixed file or, in daily mode,
 * one file per day with the date in its name. Every write goes through GetStreamWriter, which
 * opens the file lazily in append mode and switches files when the day changes, so callers never
 * open or rotate files themselves. Output lands in a large buffer, and a two-second timer flushes
 * it only if something was written since the last tick. The public writers, Close, Flush and the
 * timer handler are synchronized on the instance, so they share the writer and its flags without
 * interleaving.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace DC.Shared
{
    public class FileTracer : TraceListener
    {
        public readonly string filePrefix;
        public readonly string fileExtension;
        private readonly bool _isDaily;
        private DateTime writeEnable = DateTime.MinValue;
        /// <summary>
        /// Each instance has its own open file, and Close closes only that one.
        /// </summary>
        private StreamWriter fstream;
        /// <summary>
        /// Expanded path of the open file. Close sets it to empty, so ClearFile must read it before
        /// closing.
        /// </summary>
        public string CurrentFileName;
        private readonly Encoding targetEncoding;
        /// <summary>
        /// Set by each successful write and cleared by the timer, so the timer flushes only when
        /// new data is buffered.
        /// </summary>
        private bool isData;
        /// <summary>
        /// Day of month at the last open or rollover. Zero means nothing has been written yet,
        /// since real days run from 1 to 31.
        /// </summary>
        private int LastWriteDay;
        readonly System.Timers.Timer oTimer;

        public FileTracer(string _filePrefix, string _fileExtension)
        {
            filePrefix = _filePrefix;
            fileExtension = _fileExtension;
            targetEncoding = Encoding.GetEncoding(1251);

            oTimer = new System.Timers.Timer();
            oTimer.Elapsed += OnTimedEvent;
            oTimer.Interval = 2000;
            oTimer.Enabled = true;
        }

        public FileTracer(string filePrefix, string fileExtension, bool isDaily)
            : this(filePrefix, fileExtension)
        {
            _isDaily = isDaily;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Close()
        {
            if (fstream != null)
            {
                fstream.WriteLine(GetDataTime(null) + "Log closed...\tID{0}", Thread.CurrentThread.ManagedThreadId);
                fstream.Flush();
                fstream.Close();
                // Clearing the reference makes the next write reopen the file in append mode and
                // makes a second Close do nothing.
                fstream = null;
                CurrentFileName = string.Empty;
            }
        }

        /// <summary>
        /// Hides TraceListener.Dispose rather than overriding it. The base call reaches
        /// Dispose(bool) below, so Close runs twice, and the second call finds no open file.
        /// </summary>
        public new void Dispose()
        {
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
            StreamWriter writer = GetStreamWriter();
            if (writer != null)
            {
                writer.Write(s);
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteLine(string s)
        {
            StreamWriter writer = GetStreamWriter();
            if (writer != null)
            {
                // The line is the local time as dd.MM.yy HH:mm:ss.fff and a space, then the text,
                // a tab, ID and the managed thread id. Write above adds none of this and just
                // continues the current line.
                writer.WriteLine(GetDataTime(null) + s + "\tID" + Thread.CurrentThread.ManagedThreadId);
                isData = true;
            }
        }

        /// <summary>
        /// Traces an event.
        /// </summary>
        /// <param name="eventCache">object that generated this event</param>
        /// <param name="source">where from did the trace come</param>
        /// <param name="eventType">what was the type of trace</param>
        /// <param name="id">what was the event id</param>
        /// <param name="message">what is the message associated with this trace</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                StreamWriter writer = GetStreamWriter();
                if (writer != null)
                {
                    // called with TraceSource
                    string time = GetDataTime(eventCache.DateTime.ToLocalTime());
                    // The cache holds the event time in UTC, hence ToLocalTime, and the thread id
                    // also comes from the cache. Source, event type and id are passed to the
                    // filter but are not written.
                    writer.WriteLine(time + message + "\tID" + eventCache.ThreadId);
                    isData = true;
                }
            }
        }

        /// <summary>
        /// Traces an event.
        /// </summary>
        /// <param name="eventCache">object that generated this event</param>
        /// <param name="source">where from did the trace come</param>
        /// <param name="eventType">what was the type of trace</param>
        /// <param name="id">what was the event id</param>
        /// <param name="format">what is the format associated with this trace</param>
        /// <param name="args">what are the arguments associated with this trace</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With args, the message is formatted first, then filtered and written by the overload
            // above; a format that does not fit the args throws FormatException before anything is
            // written. Without args, the format is written as literal text, so braces in it cause
            // no error.
            if (args != null)
            {
                TraceEvent(eventCache, source, eventType, id, string.Format(format,args));
                return;
            }
            TraceEvent(eventCache, source, eventType, id, format);
        }

        private static string GetDataTime(DateTime? dt)
        {
            return string.Format("{0:dd.MM.yy HH:mm:ss.fff} ", dt ?? DateTime.Now);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (fstream != null)
            {
                if (isData) fstream.Flush();
                isData = false;
            }
        }

        private StreamWriter GetStreamWriter()
        {
            var time = DateTime.Now;
            if (writeEnable > time) return null;

            // The first call only records the day. Later calls in daily mode compare the day of
            // month alone, so a new day closes the file and the code below opens one named for
            // today.
            if (LastWriteDay == 0)
                LastWriteDay = time.Day;
            else if (_isDaily && (LastWriteDay != time.Day))
            {
                Close();
                LastWriteDay = time.Day;
            }
            if (fstream == null)
            {
                // Daily mode puts the date as yyyyMMdd between prefix and extension, so prefix
                // logs\dc_ and extension .log give logs\dc_ plus eight digits plus .log.
                // Environment variables such as %TEMP% in the result are expanded.
                var fullPath = _isDaily ? filePrefix + string.Format("{0:yyyyMMdd}", time) + fileExtension : filePrefix + fileExtension;
                CurrentFileName = Environment.ExpandEnvironmentVariables(fullPath);
                var dir = System.IO.Path.GetDirectoryName(CurrentFileName);

                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // Opens in append mode with a 0x40000-character buffer. On failure, including
                    // a directory that could not be created, fstream stays null, the caller drops
                    // its text and the next write tries to open again.
                    fstream = new StreamWriter(CurrentFileName, true, targetEncoding, 0x40000);
                }
                catch (Exception)
                {
                    //ignore create file exception
                    fstream = null;
                }
            }
            return fstream;
        }

        /// <summary>
        /// Truncates the current log. The name is saved first because Close clears it; if no file
        /// is open, the saved name is null or empty and File.WriteAllText throws. The next write
        /// reopens the emptied file.
        /// </summary>
        public void ClearFile()
        {
            var n = CurrentFileName;
            Close();
            File.WriteAllText(n, string.Empty);
        }
    }

    internal class LevelTraceFilter : TraceFilter
    {
        private readonly int flags;

        public LevelTraceFilter(int flags)
        {
            this.flags = flags;
        }

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            // TraceEventType values are bit flags: Error is 2, Warning 4 and Information 8, so
            // flags 6 passes errors and warnings but not information.
            return ((int)eventType & flags) != 0;
        }
    }
}
