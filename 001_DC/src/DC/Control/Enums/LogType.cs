namespace DC.Control.Enums
{
    using System.ComponentModel;

    /// <summary>
    /// Типы записи системного лога. 
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Системный. 
        /// </summary>
        [Description("SYSTEM")]
        SYSTEM,

        /// <summary>
        /// Расширенный (отладочный). 
        /// </summary>
        [Description("ADVANCED")]
        ADVANCED,

        /// <summary>
        /// Отладочный. 
        /// </summary>
        [Description("DEBUG")]
        DEBUG,

        /// <summary>
        /// Подробный (отладочный). 
        /// </summary>
        [Description("VERBOSE")]
        VERBOSE
    }
}
