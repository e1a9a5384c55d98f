/*
 * A trace listener that appends text to a file encoded with Windows code page 1251, optionally one
 * file per day. Every write goes through GetStreamWriter, which opens the file lazily, reopens it
 * when the day changes in daily mode, and drops output for five seconds after a failed open.
 * Writes set isData, and a two-second timer flushes the large buffer only when data arrived since
 * its last tick. The public writers, Close and the timer handler are synchronized on the instance,
 * so they share fstream and isData under one lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace RALNEZO.PosGui
{
    class FileTracer : TraceListener
    {
        /// <summary>Переменная (префикс пути) для хранения файла вывода трассировки</summary>
        private readonly string filePrefix;
        /// <summary>Переменная (расширение) для хранения файла вывода трассировки</summary>
        private readonly string fileExtension;
        /// <summary> Переменная контролирующая необходимость создания ежедневных файлов</summary>
        private readonly bool _isDaily;
        /// <summary> Переменная хранит время, до которого не надо пытаться писать в файл</summary>
        private DateTime writeEnable;
        /// <summary>Поток записи трассы</summary>
        private StreamWriter fstream;
        /// <summary>Кодировка в которую будет выводиться текст</summary>
        private readonly Encoding targetEncoding;
        /// <summary> флаг что что-то писали</summary>
        private bool isData;
        /// <summary> день последней записи </summary>
        private int LastWriteDay;
        /// <summary> таймер выталкивающий буфер </summary>
        private readonly System.Timers.Timer oTimer;

        public FileTracer(string _filePrefix, string _fileExtension)
        {
            filePrefix = _filePrefix;
            fileExtension = _fileExtension;
            targetEncoding = Encoding.GetEncoding(1251);
            oTimer = new System.Timers.Timer();
            oTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // The timer raises OnTimedEvent on a thread-pool thread every 2000 ms, so buffered
            // text reaches disk within about two seconds.
            oTimer.Interval = 2000;
            oTimer.Enabled = true;
        }

        /// <summary>
        /// With isDaily true, the file name carries the current date and a new file is opened when
        /// the day changes.
        /// </summary>
        public FileTracer(string filePrefix, string fileExtension, bool isDaily) : this(filePrefix, fileExtension)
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
                // Setting the writer to null lets the next write reopen a file through
                // GetStreamWriter, which is how daily rollover starts a new file.
                fstream = null;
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
            {
                fstream.Flush();
            }
            base.Flush();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Write(string s)
        {
            StreamWriter fs = GetStreamWriter();
            if (fs != null)
            {
                fs.Write(s);
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteLine(string s)
        {
            StreamWriter fs = GetStreamWriter();
            if (fs != null)
            {
                fs.WriteLine(GetDataTime(null) + s + "\tID" + Thread.CurrentThread.ManagedThreadId);
                isData = true;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // When no filter is set, every event is written.
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                StreamWriter fs = GetStreamWriter();
                if (fs != null)
                {
                    // The time comes from the event cache converted to local time, and the thread
                    // ID comes from the cache rather than the current thread.
                    string s = GetDataTime(eventCache.DateTime.ToLocalTime());
                    fs.WriteLine(s + message + "\tID" + eventCache.ThreadId);
                    isData = true;
                }
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // This goes through the synchronized overload, so the lock is taken there.
            TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
        }

        private static string GetDataTime(DateTime? dt)
        {
            // The format is dd.MM.yy HH:mm:ss.fff plus a trailing space that separates it from the
            // message; null means the current local time.
            return string.Format("{0:dd.MM.yy HH:mm:ss.fff} ", dt ?? DateTime.Now);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (fstream != null)
            {
                if (isData)
                {
                    fstream.Flush();
                }
                // Resetting the flag on each tick means the next flush waits for new data.
                isData = false;
            }
        }

        /// <summary>
        /// This method is not synchronized itself, but it is only called from synchronized methods
        /// that already hold the instance lock.
        /// </summary>
        private StreamWriter GetStreamWriter()
        {
            DateTime now = DateTime.Now;
            // After a failed open, writeEnable lies five seconds ahead, and until then callers get
            // null.
            if (writeEnable > now)
            {
                return null;
            }
            // Zero means nothing has been written yet, since Day ranges from 1 to 31.
            if (LastWriteDay == 0)
            {
                LastWriteDay = now.Day;
            }
            else if (_isDaily && (LastWriteDay != now.Day))
            {
                // Only the day of month is compared, so a write on the 1st after one on the 31st
                // closes the old file.
                Close();
                LastWriteDay = now.Day;
            }
            if (fstream == null)
            {
                string path;
                if (_isDaily)
                {
                    // For example, prefix "%TEMP%\pos_" and extension ".log" give pos_ followed by
                    // eight date digits and .log inside the expanded temp folder.
                    path = filePrefix + string.Format("{0:yyyyMMdd}", now) + fileExtension;
                }
                else
                {
                    path = filePrefix + fileExtension;
                }
                path = Environment.ExpandEnvironmentVariables(path);
                string dirs = System.IO.Path.GetDirectoryName(path);
                // Failures here are ignored, and the open below then fails and starts the
                // back-off.
                if (!string.IsNullOrEmpty(dirs) && !Directory.Exists(dirs))
                {
                    try
                    {
                        Directory.CreateDirectory(dirs);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // Append mode continues an existing file after a restart, and the 262144-byte
                    // buffer is emptied by the timer, Flush or Close.
                    fstream = new StreamWriter(path, true, targetEncoding, 262144);
                }
                catch (Exception ex)
                {
                    writeEnable = DateTime.Now + TimeSpan.FromSeconds(5);
                    // writeEnable is set first, so if this error reaches the listener again on the
                    // same thread, GetStreamWriter returns null and nothing recurses.
                    Trace.TraceError(ex.Message);
                    fstream = null;
                }
            }
            return fstream;
        }
    }
}
