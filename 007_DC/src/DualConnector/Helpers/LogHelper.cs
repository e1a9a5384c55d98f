/*
 * Manages the updater's file logging on a shared TraceSourceHelper. It attaches one daily
 * FileTracer that writes DCUpdater files into a chosen folder, sets how much is logged, and
 * deletes old or all log files. The tracer and trace source are static, so every LogHelper
 * instance shares them, while the folder list belongs to each instance and collects every folder
 * passed to Initialise or ChangePath. A trace source must reach some constructor before
 * Initialise. Initialise or ChangePath must run before SetSettings and ClearLogs, because both use
 * the tracer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DC.Shared.Enums;

namespace DualConnector.Helpers
{
    public class LogHelper : ILogHelper
    {
        #region Const
        private const string _fileName = "DCUpdater";
        #endregion Const

        #region Fields
        /// <summary>
        /// Лист папок с файлами лога
        /// </summary>
        private readonly List<string> _logFolders = new List<string>();
        /// <summary>
        /// Таймер времени удаления файлов
        /// </summary>
        private int _logClearTime = int.MaxValue;
        /// <summary>
        /// Поле трейсера
        /// </summary>
        private static FileTracer fileTracer;
        private static TraceSourceHelper _trace;
        #endregion Fields

        #region Ctor & Dtors
        /// <summary>
        /// Экземпляр трейсера
        /// </summary>
        /// <param name="trace"></param>
        public LogHelper(TraceSourceHelper trace)
        {
            // A null argument keeps any source set by an earlier instance.
            if (trace != null)
            {
                _trace = trace;
            }
        }

       //Возможность взять доступ к трейсеру
        public static TraceSourceHelper GetTrace { get { return _trace; } }
        #endregion Ctor & Dtors

        #region Methods
        private void DisposeFileTracer()
        {
            if (fileTracer != null)
            {
                // The tracer is removed from the source before disposal, so the source stops
                // sending events to it.
                _trace.Listeners.Remove(fileTracer);
                fileTracer.Dispose();
                fileTracer = null;
            }
        }

        /// <summary>
        /// Создание новового трейсера
        /// </summary>
        /// <param name="path">Путь до фойла логов</param>
        private void AddNewFileTracer(string path)
        {
            // An existing tracer is kept as it is, which is why Initialise and ChangePath dispose
            // it first.
            if (fileTracer != null) return;

            fileTracer = new FileTracer(Path.Combine(path, _fileName), ".log", true);
            // The SourceLevels values OR together to 31. LevelTraceFilter tests TraceEventType
            // bits, so Critical (1), Error (2), Warning (4), Information (8) and Verbose (16) all
            // pass until SetSettings sets a narrower mask.
            fileTracer.Filter = new LevelTraceFilter((int) SourceLevels.Critical | (int) SourceLevels.Error | (int) SourceLevels.Warning | (int) SourceLevels.Information | (int) SourceLevels.Verbose);
            if (!_trace.Listeners.Contains(fileTracer))
            {
                _trace.Listeners.Add(fileTracer);
            }
        }

        private void AddLogFolder(string path)
        {
            if (!_logFolders.Contains(path))
            {
                _logFolders.Add(path);
            }
        }
        #endregion Methods

        #region ILogHelper

        /// <summary>
        /// Инициализация трейсера
        /// </summary>
        /// <param name="path">Путь до папки с логами</param>
        public void Initialise(string path)
        {
            AddLogFolder(path);

            DisposeFileTracer();
            AddNewFileTracer(path);
        }

        /// <summary>
        /// Смена пути логов
        /// </summary>
        public void ChangePath(string path)
        {
            DisposeFileTracer();

            AddNewFileTracer(path);
            AddLogFolder(path);
        }

        /// <summary>
        /// Установить настройки трейсера
        /// </summary>
        public void SetSettings(int clearTime, LogType logType)
        {
            _logClearTime = clearTime;

            // Old files are removed on every call, using the new age, before the levels change.
            ClearOutdatedLogFiles(_logFolders, _logClearTime);

            int flags = 0;
            SourceLevels levels = SourceLevels.Off;
            // The masks are sums of TraceEventType bits: 31 lets all five types through, 15 drops
            // Verbose, 7 keeps Critical, Error and Warning, and 3 keeps Critical and Error. Any
            // other LogType gives mask 0 with the switch Off.
            switch (logType)
            {
                case LogType.VERBOSE:
                    flags = 31;
                    levels = SourceLevels.Verbose;
                    break;
                case LogType.DEBUG:
                    flags = 15;
                    levels = SourceLevels.Information;
                    break;
                case LogType.ADVANCED:
                    flags = 7;
                    levels = SourceLevels.Warning;
                    break;
                case LogType.SYSTEM:
                    flags = 3;
                    levels = SourceLevels.Error;
                    break;
                default:
                    break;
            }
            // This is logged before the new switch and filter apply, at Error level, which the
            // constructor's default Error switch lets through.
            _trace.TraceError("Log TYPE is '" + logType + "'");
            // An event must pass both the source switch and the tracer's filter. With DEBUG, for
            // example, a Verbose event is stopped by the Information switch.
            _trace.Switch = new SourceSwitch("SourceSwitch") { Level = levels };
            fileTracer.Filter = new LevelTraceFilter(flags);

            
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void FreeResources()
        {
            if (fileTracer != null) { fileTracer.Flush(); }
            DisposeFileTracer();
        }

        /// <summary>
        /// Сброс буфера трейсера
        /// </summary>
        public static void Flush()
        {
            if (fileTracer != null) { fileTracer.Flush(); }
        }

        /// <summary>
        /// Очистка файлов старше указанной даты в указанных папках
        /// </summary>
        /// <param name="directories">Список папок для очистки</param>
        /// <param name="logClearTime">Количество дней</param>
        private static void ClearOutdatedLogFiles(IEnumerable<string> directories, int logClearTime)
        {
            foreach (string directory in directories)
            {
                try
                {
                    // Only files named DCUpdater*.log in the folder itself are matched, with no
                    // subfolders.
                    string[] existingFiles = Directory.GetFiles(directory, _fileName + "*.log", SearchOption.TopDirectoryOnly);
                    
                    foreach (var filePath in existingFiles)
                    {
                        try
                        {
                            var dateString = Path.GetFileNameWithoutExtension(filePath);
                            if (dateString == null) continue;

                            // What follows the prefix must begin with the date: four characters
                            // for the year, then two for the month and two for the day.
                            dateString = dateString.Substring(_fileName.Length);

                            var itemDate = new DateTime(Int32.Parse(dateString.Substring(0, 4))
                                   , Int32.Parse(dateString.Substring(4, 2))
                                   , Int32.Parse(dateString.Substring(6, 2)));

                            var diff = DateTime.Now.Subtract(itemDate);
                            // The file date is taken at midnight. With logClearTime 7, a file is
                            // kept until 7 full days have passed since the start of its date.
                            if (diff.TotalDays < logClearTime) continue; // Если дата файла попадает в интервал дат, удалять не нужно

                            File.Delete(filePath); // Если дата файла НЕ попадает в интервал дат, значит нужно удалить

                        }
                        catch (IOException)
                        {
                            // A file that cannot be deleted, such as one still open, is logged and
                            // skipped.
                            _trace.TraceInformation("Can't delete outdated file {0}", filePath);
                            // ignored
                        }
                        catch (Exception)
                        {
                            // a name without a date is skipped
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Удалить файлы логов по новой
        /// </summary>
        public void ClearLogs()
        {
            foreach (string directory in _logFolders)
            {
                try
                {
                    string[] existingFiles = Directory.GetFiles(directory, _fileName + "*.log", SearchOption.TopDirectoryOnly);
                    
                    foreach (var filePath in existingFiles)
                    {
                        try
                        {
                            // The file the tracer writes to is truncated rather than deleted. The
                            // comparison is an exact string match against the tracer's expanded
                            // path.
                            if (String.Equals(filePath, fileTracer.CurrentFileName))
                            {
                                fileTracer.ClearFile();
                            }
                            else
                            {
                                File.Delete(filePath);
                            }
                        }
                        catch (IOException e)
                        {
                            _trace.TraceInformation("Can't delete outdated file {0}. {1}", filePath, e);
                            //ignored
                        }
                    }
                }
                catch { }
            }
        }
        #endregion ILogHelper

    }
}
