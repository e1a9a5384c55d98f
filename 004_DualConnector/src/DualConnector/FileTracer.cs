/*
 * Trace listener that appends timestamped lines to a log file in code page 1251, optionally
 * starting a new dated file each day. Every write goes through GetStreamWriter, which opens the
 * file on first use, switches files when the day of month changes and creates the directory if
 * needed. The write methods and the timer callback lock the same instance, so the two-second flush
 * never interleaves with a write. The timer flushes only when isData shows new text since the last
 * tick. Close writes a closing line and drops the writer, and the next write reopens the file in
 * append mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace DualConnector {
    public class FileTracer : TraceListener, IEquatable<FileTracer> {
        public readonly string filePrefix;  
        public readonly string fileExtension; 

        private readonly bool _isDaily;
        /// <summary>
        /// Writes are dropped while this time lies in the future. It starts at DateTime.MinValue,
        /// so writing is allowed from construction.
        /// </summary>
        private DateTime writeEnable;

        /// <summary>
        /// Each instance has its own writer, so two tracers with different prefixes write to
        /// their own files.
        /// </summary>
        private StreamWriter fstream;

        /// <summary>
        /// Expanded path of the open file, set when the writer is created and emptied by Close.
        /// </summary>
        public string CurrentFileName;
        private readonly Encoding targetEncoding;
        /// <summary>
        /// Set by each successful write and cleared on each timer tick, so the timer flushes only
        /// when new text is buffered.
        /// </summary>
        private bool isData;
        /// <summary>
        /// Zero means nothing has been written yet. Only the day of month is compared, so a roll
        /// happens whenever the day number differs.
        /// </summary>
        private int LastWriteDay;
        private readonly System.Timers.Timer oTimer;
        
        public FileTracer(string _filePrefix, string _fileExtension) {
            filePrefix = _filePrefix;
            fileExtension = _fileExtension;
            targetEncoding = Encoding.GetEncoding(1251);

            oTimer = new System.Timers.Timer();
            oTimer.Elapsed += OnTimedEvent;
            // Fires every 2000 ms on a thread-pool thread.
            oTimer.Interval = 2000;
            oTimer.Enabled = true;

            writeEnable = DateTime.MinValue;
        }

        public FileTracer(string filePrefix, string fileExtension, bool isDaily) : this(filePrefix, fileExtension) {
            _isDaily = isDaily;
        }

        /// <summary>
        /// Only prefix and extension are compared, so tracers with different daily settings can
        /// still be equal.
        /// </summary>
        public bool Equals(FileTracer other) {
            return filePrefix == other.filePrefix && fileExtension == other.fileExtension;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Close() {
            if (fstream != null) {
                fstream.WriteLine(GetDataTime(null) + "Log closed...\tID" + Thread.CurrentThread.ManagedThreadId);
                fstream.Flush();
                fstream.Close();
                fstream = null;
                CurrentFileName = string.Empty;
            }
        }

        /// <summary>
        /// Hides the base Dispose. A call through a TraceListener reference reaches the protected
        /// override instead, and both close the file first.
        /// </summary>
        public new void Dispose() {
            Close();
            base.Dispose();
        }

        protected override void Dispose(bool disposing) {
            Close();
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Flush() {
            if (fstream != null) {
                fstream.Flush();
            }
            base.Flush();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Write(string s) {
            StreamWriter writer = GetStreamWriter();
            if (writer != null) {
                writer.Write(s);
                // Raw text only: no timestamp or thread ID is added.
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteLine(string s) {
            StreamWriter writer = GetStreamWriter();
            if (writer != null) {
                writer.WriteLine(GetDataTime(null) + s + "\tID" + Thread.CurrentThread.ManagedThreadId);
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) {
            // A rejected event returns before GetStreamWriter, so filtered events never open or
            // create a file.
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null)) {
                return;
            }
            StreamWriter writer = GetStreamWriter();
            if (writer != null) {
                // Uses the event cache's time converted to local time and its thread ID, not those
                // of the current thread.
                string dt = GetDataTime(eventCache.DateTime.ToLocalTime());
                writer.WriteLine(dt + message + "\tID" + eventCache.ThreadId);
                isData = true;
            }
        }

        /// <summary>
        /// A null args array passes format through unchanged as the message; otherwise it is
        /// formatted before the synchronized overload is called.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) {
            if (args != null) {
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            } else {
                TraceEvent(eventCache, source, eventType, id, format);
            }
        }

        private static string GetDataTime(DateTime? dt) {
            // Produces dd.MM.yy HH:mm:ss.fff followed by a space, using the current local time
            // when none is given.
            return string.Format("{0:dd.MM.yy HH:mm:ss.fff} ", dt ?? DateTime.Now);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimedEvent(object source, ElapsedEventArgs e) {
            if (fstream != null) {
                if (isData) {
                    fstream.Flush();
                }
                isData = false;
            }
        }

        private StreamWriter GetStreamWriter() {
            var now = DateTime.Now;
            if (writeEnable > now) {
                return null;
            }

            // The first call only records the day. In daily mode a later day change closes the
            // file, and the null-writer branch below then opens the new day's file.
            if (LastWriteDay == 0) {
                LastWriteDay = now.Day;
            } else if ((_isDaily) && (LastWriteDay != now.Day)) {
                Close();
                LastWriteDay = now.Day;
            }

            if (fstream == null) {
                var name = _isDaily
                                ? filePrefix + string.Format("{0:yyyyMMdd}", now) + fileExtension
                                : filePrefix + fileExtension;
                // Variables such as %TEMP% in the prefix are expanded here.
                CurrentFileName = Environment.ExpandEnvironmentVariables(name);
                
                var dir = Path.GetDirectoryName(CurrentFileName);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    try
                    {
                        // A failed directory creation is ignored, and the writer open below then
                        // fails and is caught.
                        Directory.CreateDirectory(dir);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // Appends using a 262144-byte buffer, which is why the timer flush matters. If
                    // the open fails, the caller drops the text and the next write retries.
                    fstream = new StreamWriter(CurrentFileName, true, targetEncoding, 262144);
                }
                catch (Exception)
                {
                    fstream = null;
                }
            }
            return fstream;
        }

        /// <summary>
        /// CurrentFileName is saved before Close empties it, and the next write reopens the emptied
        /// file.
        /// </summary>
        public void ClearFile() {
            string fileName = CurrentFileName;
            Close();
            File.WriteAllText(fileName, string.Empty);
        }
    }

    /// <summary>
    /// Passes an event when its TraceEventType bit is in the mask. For example, flags 6 passes
    /// Error (2) and Warning (4) but drops Critical (1) and Information (8).
    /// </summary>
    internal class LevelTraceFilter : TraceFilter
    {
        private readonly int flags;

        public LevelTraceFilter(int flags) {
            this.flags = flags;
        }

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            return ((int)eventType & flags) != 0;
        }
    }
}
