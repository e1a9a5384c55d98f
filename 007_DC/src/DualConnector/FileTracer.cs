/*
 * A TraceListener that appends trace text to a file in code page 1251. The file is opened lazily
 * on the first write, and in daily mode writing moves to a new date-stamped file when the day of
 * the month changes. Every write goes through GetStreamWriter, which creates the folder and writer
 * on demand, and sets isData so the two-second timer flushes only when something was written.
 * Write, WriteLine, TraceEvent, Flush, Close and the timer handler are Synchronized, so the timer
 * thread and tracing threads share one instance lock. After Close, the next write reopens the file
 * in append mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace DualConnector
{
    /// <summary>
    /// TraceListener to write differents trace to file. File name is built from the prefix which was set in the constructor and the extension;
    /// if flag IsDaily is set, the current date is added after the prefix.
    /// Created file name can follow: 
    /// Basic trace: FileNamePrefix + FileExtension
    /// Daily trace: FileNamePrefix"yyyyMMdd" + FileExtension
    /// </summary>
    public class FileTracer : TraceListener, IEquatable<FileTracer>
    {
        public readonly string filePrefix;
        public readonly string fileExtension;
        private readonly bool _isDaily;
        /// <summary>
        /// GetStreamWriter refuses to write, returning null, while this moment lies in the future.
        /// </summary>
        private DateTime writeEnable;
        private StreamWriter fstream;
        /// <summary>
        /// Holds the expanded path of the open file, or an empty string after Close.
        /// LogHelper.ClearLogs compares file paths against it.
        /// </summary>
        public string CurrentFileName;
        private readonly Encoding targetEncoding;
        /// <summary>
        /// Set by every write and cleared by the timer, so a flush happens only when there is new
        /// output.
        /// </summary>
        private bool isData;
        /// <summary>
        /// Day of the month of the last write, where 0 means nothing has been written yet.
        /// </summary>
        private int LastWriteDay;
        private readonly System.Timers.Timer oTimer;

        public FileTracer(string _filePrefix, string _fileExtension)
        {
            filePrefix = _filePrefix;
            fileExtension = _fileExtension;
            targetEncoding = Encoding.GetEncoding(1251);

            oTimer = new System.Timers.Timer();
            oTimer.Elapsed += OnTimedEvent;
            // Every 2000 ms OnTimedEvent flushes pending output, so written lines reach the disk
            // within about two seconds, even though the writer buffers up to 262144 bytes (256
            // KB).
            oTimer.Interval = 2000;
            oTimer.Enabled = true;
        }

        public FileTracer(string filePrefix, string fileExtension, bool isDaily)
            : this(filePrefix, fileExtension)
        {
            _isDaily = isDaily;
        }

        public bool Equals(FileTracer other)
        {
            // Equality compares only the prefix and extension, so the daily flag and the open file
            // make no difference.
            return filePrefix == other.filePrefix && fileExtension == other.fileExtension;
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Close()
        {
            if (fstream != null)
            {
                // A closing marker carrying the calling thread id is written before the flush.
                // Clearing CurrentFileName means the next write computes the name again and
                // reopens the file.
                fstream.WriteLine(GetDataTime() + "Log closed...\tID{0}", Thread.CurrentThread.ManagedThreadId);
                fstream.Flush();
                fstream.Close();
                fstream = null;
                CurrentFileName = string.Empty;
            }
        }
        public void Dispose()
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
                fstream.Flush();
            base.Flush();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Write(string s)
        {
            var stream = GetStreamWriter();
            if (stream != null)
            {
                // Write adds no timestamp or thread id, unlike WriteLine.
                stream.Write(s);
                isData = true;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteLine(string s)
        {
            var stream = GetStreamWriter();
            if (stream != null)
            {
                // Each line is the time as dd.MM.yy HH:mm:ss.fff plus a space, then the text, a
                // tab, "ID" and the managed thread id.
                stream.WriteLine(GetDataTime() + s + "\tID" + Thread.CurrentThread.ManagedThreadId);
                isData = true;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType,
            int id, string message)
        {
            // This override replaces the base method, so it runs the Filter check itself. With
            // LevelTraceFilter, only event types whose bit is in the mask get past.
            if ((this.Filter != null) && !this.Filter.ShouldTrace(eventCache, source, eventType, id, message, (object[])null, (object)null, (object[])null))
                return;

            var stream = GetStreamWriter();
            if (stream == null) return;

            // The time and thread id come from the event cache, not from the current moment, and
            // the time is shown as local time.
            var dt = GetDataTime(eventCache.DateTime.ToLocalTime());
            stream.WriteLine(dt + message + "\tID" + eventCache.ThreadId);
            isData = true;
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string format, params object[] args)
        {
            // Formatting happens here so that both paths end in the message overload, which
            // applies the filter and takes the lock. With null args the format text is written as
            // is.
            if (args != null)
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            else
                TraceEvent(eventCache, source, eventType, id, format);
        }
        private static string GetDataTime(DateTime? dt = null)
        {
            return string.Format("{0:dd.MM.yy HH:mm:ss.fff} ", dt ?? DateTime.Now);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Nothing is open, so there is nothing to flush; isData is then left unchanged.
            if (fstream == null) return;

            if (isData)
                fstream.Flush();
            isData = false;
        }

        /// <summary>
        /// Получение потока на запись
        /// </summary>
        /// <returns>
        /// Поток на запись или ранее открытый
        /// null в случае невозможности доступа записи
        /// </returns>
        private StreamWriter GetStreamWriter()
        {
            var now = DateTime.Now;
            if (writeEnable > now) return null; // запись запрещена

            // The first write only records the day. In daily mode, a later write on a different
            // day closes the current file so a new name is built below.
            if (LastWriteDay == 0)
            {
                LastWriteDay = now.Day;
            }
            else if (_isDaily && LastWriteDay != now.Day)
            {
                Close();
                LastWriteDay = now.Day;
            }

            if (fstream == null)
            {
                // A daily name is the prefix, then the date as yyyyMMdd (eight digits), then the
                // extension, for example DCUpdater followed by eight digits and .log.
                var name = _isDaily
                    ? filePrefix + String.Format("{0:yyyyMMdd}", now) + fileExtension
                    : filePrefix + fileExtension;

                // Environment variables in the name, such as %TEMP%, are expanded before the path
                // is used.
                CurrentFileName = Environment.ExpandEnvironmentVariables(name);
                var folder = Path.GetDirectoryName(CurrentFileName);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    try
                    {
                        // A failure to create the folder is ignored here, and the open below then
                        // fails and is reported.
                        Directory.CreateDirectory(folder);
                    }
                    catch
                    {
                        // ignore
                    }
                }

                try
                {
                    // The file is opened for appending, so earlier content for the same name is
                    // kept.
                    fstream = new StreamWriter(CurrentFileName, true, targetEncoding, 262144);
                }
                catch (Exception ex)
                {
                    // The error goes to the global Trace listeners and null is returned, so this
                    // write is dropped and the next write tries again.
                    Trace.TraceError(ex.Message);
                    fstream = null;
                }
            }

            return fstream;
        }

        public void ClearFile()
        {
            // The name is saved first because Close clears CurrentFileName. After truncation to
            // zero length, the next write reopens the now empty file for appending.
            string wp = this.CurrentFileName;

            this.Close();

            FileStream fs = new FileStream(wp, FileMode.OpenOrCreate, FileAccess.Write);
            fs.SetLength(0);
            fs.Close();
        }
    }
}
