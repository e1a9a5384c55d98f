/*
 * Routes the shared trace source to a daily log file and manages those files. The constructor
 * stores the TraceSourceHelper in a static field that every instance and TraceBuffer share.
 * Initialise or ChangePath must run next to create the file listener, and only then SetSettings,
 * which sets the cleanup period, the switch level and the listener filter. Every folder passed in
 * is remembered, so both the age-based cleanup in SetSettings and the forced ClearLogs scan all of
 * them, not just the current one. FreeResources flushes and detaches the listener; after it,
 * SetSettings fails until a folder is set again.
 */
using System;

namespace DC.Shared.Helpers
{
    using DualConnector.Contracts;
    using Shared.Enums;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Хелпер для логов
    /// </summary>
    public class LogHelper : ILogHelper
    {
        /// <summary>
        /// Наименование файла лога
        /// </summary>
        private const string _fileName = "DualConnector";

       
        /// <summary>
        /// Listener owned by this instance. It is replaced rather than shared, and it is removed
        /// from _trace before being disposed, so the shared trace does not keep a closed listener.
        /// </summary>
        private FileTracer fileTracer;

        /// <summary>
        /// Общий трейс
        /// </summary>
        private static TraceSourceHelper _trace;

        /// <summary>
        /// Every folder this instance has logged to, with no duplicates under an exact string
        /// compare. They are kept so that cleanup still reaches folders left behind after
        /// ChangePath.
        /// </summary>
        private List<string> _logFolders = new List<string>();

        /// <summary>
        /// Retention in days. SetSettings overwrites it from text.
        /// </summary>
        private int _logClearTime = 30;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="trace"></param>
		public LogHelper(TraceSourceHelper trace)
		{
            // A null argument keeps whatever trace an earlier instance stored, because the field
            // is static.
            if (trace != null)
            {
                _trace = trace;
            }
        }

        public static TraceSourceHelper GetTrace
        {
            get { return _trace; }
        }

        #region logger


        public void Initialise(string path)
        {
            if (!_logFolders.Contains(path))
            {
                _logFolders.Add(path);
            }
            // Re-initialising first detaches and disposes the old listener, so two file listeners
            // do not write the same trace.
            if(fileTracer != null)
			{
				_trace.Listeners.Remove(fileTracer);
				fileTracer.Dispose();
				fileTracer = null;
			}
            fileTracer = new FileTracer(Path.Combine(path, _fileName), ".log", true);
            _trace.Listeners.Add(fileTracer);
        }

		/// <summary>
		/// Does the same as Initialise, but swaps the listener before recording the folder.
		/// </summary>
		public void ChangePath(string path)
		{
			if(fileTracer != null)
			{
				_trace.Listeners.Remove(fileTracer);
				fileTracer.Dispose();
				fileTracer = null;
			}
			fileTracer = new FileTracer(Path.Combine(path, _fileName), ".log", true);
			_trace.Listeners.Add(fileTracer);
			if(!_logFolders.Contains(path))
			{
				_logFolders.Add(path);
			}
		}
		
		/// <summary>
		/// Method for changing log settings
		/// </summary>
		/// <param name="clearTime">Days of log must be stored</param>
		/// <param name="logType">Type of log</param>
		public void SetSettings(string clearTime, LogType logType)
		{
			// TryParse writes 0 when the text is not a number. For example, "abc" makes every
			// dated file from today or earlier count as outdated.
			int.TryParse(clearTime, out _logClearTime);

			// Cleanup runs over all remembered folders before the levels change.
			ClearOutdatedLogFiles(_logFolders, _logClearTime);

			// These defaults apply when logType matches none of the four cases: mask 0 and
			// SourceLevels.Off. Each more detailed level raises both the mask handed to
			// LevelTraceFilter (3, 7, 15, 31) and the switch level.
			int maskLogLevel = 0;
			SourceLevels alSwitchLevel = SourceLevels.Off;
			
			//switch between variants of logging
			switch (logType)
			{
					// Включено все логгирование проекта
				case LogType.VERBOSE:
					maskLogLevel = 31;
					alSwitchLevel = SourceLevels.Verbose;
					break;

					// Включено расширенное логирование
				case LogType.DEBUG:
					maskLogLevel = 15;
					alSwitchLevel = SourceLevels.Information;
					break;

					// Включено обычное логгирование 
				case LogType.ADVANCED:
					maskLogLevel = 7;
					alSwitchLevel = SourceLevels.Warning;
					break;
					
					// Включено системное логгирование
				case LogType.SYSTEM:
					maskLogLevel = 3;
					alSwitchLevel = SourceLevels.Error;
					break;
			}
			
            // This is written at Error level before the new switch is assigned, so the previous
            // switch and filter decide whether it appears.
            _trace.TraceError("Log TYPE is '" + logType + "'");
            _trace.Switch = new SourceSwitch("SourceSwitch") { Level = alSwitchLevel };
            // Needs a listener from Initialise or ChangePath; fileTracer is null before either has
            // run and after FreeResources.
            fileTracer.Filter = new LevelTraceFilter(maskLogLevel);
		}
		#endregion

        public void FreeResources()
        {
            if (fileTracer != null)
            {
                // Buffered output is flushed before the listener is detached and disposed.
                fileTracer.Flush();
                _trace.Listeners.Remove(fileTracer);
                fileTracer.Dispose();
                fileTracer = null;
            }            
        }

        public void Flush()
        {
            if (fileTracer != null)
            {
                fileTracer.Flush();
            }
        }

        /// <summary>
        /// Deletes dated log files that are at least logClearTime days old. Age is measured from
        /// the local current time back to midnight of the date in the name. With logClearTime 30, a
        /// file dated 30 days back is deleted, while one dated 29 days back (29.x days) is kept. A
        /// folder that cannot be listed is skipped by the outer catch.
        /// </summary>
        private static void ClearOutdatedLogFiles(IEnumerable<string> directories, int logClearTime)
        {
            foreach (string logFolder in directories)
            {
                try
                {
                    foreach (string logFileName in Directory.GetFiles(logFolder, "DualConnector*.log", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            string datePartsStr = Path.GetFileNameWithoutExtension(logFileName);
                            if (datePartsStr == null) continue;
                            // Assumes names of the form "DualConnector" followed by YYYYMMDD, as
                            // FileTracer writes them. For example, "DualConnector20240105" yields
                            // 2024, 01 and 05.
                            string buf = datePartsStr.Substring(13);
                            int year = int.Parse(buf.Substring(0, 4));
                            int month = int.Parse(buf.Substring(4, 2));
                            int day = int.Parse(buf.Substring(6, 2));
                            TimeSpan dateDif = DateTime.Now.Subtract(new DateTime(year, month, day));
                            if (dateDif.TotalDays < logClearTime) continue;
                            File.Delete(logFileName);
                        }
                        catch (IOException)
                        {
                            // A file that fails to delete is only logged, at Information level,
                            // and the scan goes on to the next file.
                            _trace.TraceInformation("Can't delete outdated file {0}", logFileName);
                        }
                        catch (Exception)
                        {
                            // a name without a date is skipped
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Метод принудительной очистки логов
        /// </summary>
        public void ClearLogs()
        {
			// Unlike the age-based cleanup, this removes every matching file in every remembered
			// folder, whatever its date.
			foreach (string logFolder in _logFolders)
			{
				try
				{
					foreach (string logFileName in Directory.GetFiles(logFolder, "DualConnector*.log", SearchOption.TopDirectoryOnly))
					{
						try
						{
							// The file currently being written is held open, so it is truncated
							// through the listener instead of deleted. This needs fileTracer: if
							// it is null, the exception reaches the outer catch and the rest of
							// that folder is skipped.
							if (string.Equals(logFileName, fileTracer.CurrentFileName))
                            {
								fileTracer.ClearFile();
                            }
							else
                            {
								File.Delete(logFileName);
                            }
						}
						catch (IOException)
						{
							_trace.TraceInformation("Can't delete outdated file {0}", logFileName);
						}
					}
				}
				catch
				{

				}
			}
        }
    }
}
