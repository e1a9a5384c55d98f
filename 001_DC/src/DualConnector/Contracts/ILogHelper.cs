namespace DualConnector.Contracts
{
    /// <summary>
    /// Предоставляет функционал для работы с файлом лога
    /// </summary>
    public interface ILogHelper
    {
        /// <summary>
        /// Настраивает вывод лога в файл формата DualConnector YYYYMMDD.log
        /// </summary>
        /// <param name="path"></param>
        void Initialise(string path);

        /// <summary>
        /// Очищает все файлы содержит в названии DualConnector_YYYYMMDD.log
        /// </summary>
        void ClearLogs();

        /// <summary>
        /// Сбрасывает содержимое буффера в файл немедленно
        /// </summary>
        void Flush();
    }
}
