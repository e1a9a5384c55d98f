/*
 * Lists four log categories, each with a Description matching its name.
 */
using System.ComponentModel;

namespace DC.Shared.Enums
{
    public enum LogType
    {
        [Description("SYSTEM")]
        SYSTEM,
        [Description("ADVANCED")]
        ADVANCED,
        [Description("DEBUG")]
        DEBUG,
        [Description("VERBOSE")]
        VERBOSE
    }
}
