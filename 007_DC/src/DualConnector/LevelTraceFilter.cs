/*
 * Trace filter that passes an event only when its TraceEventType bit is in the mask. For example,
 * mask 3 passes Critical (1) and Error (2) but not Warning (4).
 */
using System.Diagnostics;

namespace DualConnector
{
    internal class LevelTraceFilter : TraceFilter
    {
        readonly int flags;
        public LevelTraceFilter(int flags)
        {
            this.flags = flags;
        }
        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            return ((int)eventType & flags) != 0;
        }
    }
}
