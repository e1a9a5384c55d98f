namespace DC.Shared.Enums
{
    using System.ComponentModel;

    /// <summary>
    /// типы логов
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// SYSTEM debug log
        /// </summary>
        [Description("SYSTEM")]
        SYSTEM,

        /// <summary>
        /// ADVANCED debug log
        /// </summary>
        [Description("ADVANCED")]
        ADVANCED,

        /// <summary>
        /// DEBUG debug log
        /// </summary>
        [Description("DEBUG")]
        DEBUG,

        /// <summary>
        /// VERBOSE debug log
        /// </summary>
        [Description("VERBOSE")]
        VERBOSE
    }
}
