/*
 * A trace listener that appends trace text to a log file. The file is opened on the first write.
 * In daily mode a new file, named with the date, is opened when the day of the month changes. Each
 * write asks GetStreamWriter for the writer. After a failed open, GetStreamWriter returns null for
 * five seconds, and the text is dropped. Writes buffer in memory and set isData; a two-second
 * timer flushes the buffer when isData is set. The public members and the timer handler are marked
 * Synchronized, so they lock on the instance and do not interleave.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace DC.ServiceGUI
{

    internal class FileTracer : TraceListener
    {
        #region Fields
        /// <summary>
        /// Prefix of the log path. It may contain %VAR% tokens, which are expanded each time the
        /// file is opened.
        /// </summary>
        private readonly string filePrefix;
        private readonly string fileExtension;
        private readonly bool _isDaily;
        /// <summary>
        /// GetStreamWriter returns null until this time. It starts at DateTime.MinValue, so writing
        /// is allowed at first.
        /// </summary>
        private DateTime writeEnable;

        /// <summary>
        /// Each instance has its own writer; Close closes only this instance's file.
        /// </summary>
        private StreamWriter fstream;
        private readonly Encoding targetEncoding;
        /// <summary>
        /// Set by each successful write and cleared by every timer tick, so the timer flushes only
        /// when something was written since its last run.
        /// </summary>
        private bool isData = false;
        /// <summary>
        /// Day of the month of the last write. Zero means nothing has been written yet.
        /// </summary>
        private int LastWriteDay;
        readonly System.Timers.Timer oTimer;
        #endregion

        #region Constructor

        public FileTracer(string _filePrefix, string _fileExtension)
        {
            filePrefix = _filePrefix;
            fileExtension = _fileExtension;
            // Every file this listener writes uses code page 1251, whatever the encoding of the
            // text passed in.
            targetEncoding = Encoding.GetEncoding(1251);
            #region Timer init
            oTimer = new System.Timers.Timer();
            oTimer.Elapsed  +=  new ElapsedEventHandler(OnTimedEvent);
            // The timer is enabled here and keeps running for the life of the instance. Its
            // Elapsed handler runs on a thread-pool thread, which is why OnTimedEvent takes the
            // instance lock.
            oTimer.Interval = 2000;
            oTimer.Enabled = true;
            #endregion
        }

        public FileTracer(string filePrefix, string fileExtension, bool isDaily)
            : this(filePrefix, fileExtension)
        {
            // The chained constructor has already started the timer. This is harmless because the
            // timer only flushes an open writer.
            _isDaily = isDaily;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Close()
        {
            if (fstream != null)
            {
                // Before closing, a time-stamped "Log closed" line with the calling thread id is
                // written. Setting the field to null lets the next write reopen the file.
                fstream.WriteLine(GetDataTime() + "Log closed...\tID{0}", Thread.CurrentThread.ManagedThreadId);
                fstream.Flush();
                fstream.Close();
                fstream = null;
            }
        }




        /// <summary>
        /// Calls Close, then base.Dispose, which reaches Dispose(bool) and calls Close again. The
        /// second call does nothing because fstream is already null.
        /// </summary>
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
            {
                fstream.Flush();
            }
            base.Flush();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Write(string s)
        {
            {
                StreamWriter writer = GetStreamWriter();
                if (writer != null)
                {
                    // Unlike WriteLine, Write adds no time stamp and no thread id.
                    writer.Write(s);
                    isData = true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteLine(string s)
        {
            {
                StreamWriter writer = GetStreamWriter();
                if (writer != null)
                {
                    // The line format is the stamp "dd.MM.yy HH:mm:ss.fff" and a space, then the
                    // text, a tab, "ID" and the managed thread id.
                    writer.WriteLine(GetDataTime() + s + "\tID" + Thread.CurrentThread.ManagedThreadId);
                    isData = true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // With no Filter every event is written. Only the message is passed to ShouldTrace;
            // the data arguments are null.
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                {
                    StreamWriter writer = GetStreamWriter();
                    if (writer != null)
                    {
                        // The time comes from the event cache, converted to local time, so it is
                        // the time the event was raised, not the time it is written. The thread id
                        // also comes from the cache.
                        string _datetime = GetDataTime(eventCache.DateTime.ToLocalTime());
                        writer.WriteLine(_datetime + message + "\tID" + eventCache.ThreadId);
                        isData = true;
                    }
                }
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Formats first, then goes through the synchronized overload, which applies the Filter
            // and does the writing.
            TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
        }
        #endregion

        static string GetDataTime(DateTime? dt = null)
        {
            // Defaults to the current local time. The trailing space separates the stamp from the
            // text.
            return String.Format("{0:dd.MM.yy HH:mm:ss.fff} ", dt ?? DateTime.Now);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // The timer can fire before the first write or after Close; with no writer there is
            // nothing to flush.
            if (fstream == null) return;
            if (isData)
            {
                fstream.Flush();
            }
            isData = false;
        }
        private StreamWriter GetStreamWriter()
        {
            DateTime now = DateTime.Now;

            // During the five-second pause after a failed open, every write is dropped.
            if (writeEnable > now) return null;

            if (LastWriteDay == 0)
            {
                //first call
                LastWriteDay = now.Day;
            }
            else if (_isDaily && LastWriteDay != now.Day)
            {
                // new day
                Close();
                // Close writes the closing line to the previous day's file. With fstream now null,
                // the block below opens the file named for today.
                LastWriteDay = now.Day;
            }

            if (fstream == null)
            {
                String fileName;
                if (_isDaily)
                    fileName = String.Format("{0}{1:yyyyMMdd}{2}", filePrefix, now, fileExtension);
                else
                    fileName = filePrefix + fileExtension;
                // A %NAME% token is replaced with the value of that environment variable before
                // the folder is checked.
                fileName = Environment.ExpandEnvironmentVariables(fileName);
                String folder = Path.GetDirectoryName(fileName);

                // If the folder cannot be created the error is ignored. The open below then fails
                // and takes the catch path.
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    try
                    {
                        // Create directory
                        Directory.CreateDirectory(folder);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // Opens in append mode with a 256 KB buffer, so text stays in memory until the
                    // timer flushes it or the writer is closed.
                    fstream = new StreamWriter(fileName, true, targetEncoding, 256 * 1024);
                }
                catch (Exception e)
                {
                    // writeEnable is set before TraceError runs. If this listener is registered
                    // with Trace, the nested call on the same thread re-enters the lock, gets null
                    // and does not retry the open.
                    writeEnable = DateTime.Now + TimeSpan.FromSeconds(5);
                    Trace.TraceError(e.Message);
                    fstream = null;
                }
            }
            return fstream;

        }
    }
}
