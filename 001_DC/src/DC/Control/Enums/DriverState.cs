namespace DC.Control.Enums
{
    using System.ComponentModel;

    /// <summary>
    /// Состояние драйвера устройства. 
    /// </summary>
    public enum DriverState
    {
        /// <summary>
        /// Неизвестно. 
        /// </summary>
        [Description("Неизвестно")]
        Unknown,
        
        /// <summary>
        /// Установлен. 
        /// </summary>
        [Description("Установлен")]
        Installed,
        
        /// <summary>
        /// Отсутствует. 
        /// </summary>
        [Description("Не установлен")]
        NotInstalled
    }
}
