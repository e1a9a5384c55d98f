/*
 * A TraceSource with shortcuts that raise Error, Warning or Verbose events with id 0. The params
 * overloads pass the format and arguments on to the listeners, and FileTracer formats them with
 * string.Format. Information events use the inherited TraceInformation.
 */
using System.Diagnostics;

namespace DualConnector.Helpers
{
    public class TraceSourceHelper : TraceSource
    {
        #region Fields
        private string _name;
        #endregion Fields

        #region Ctor & Dtors
        public TraceSourceHelper(string name) : base(name)
        {
            // Until LogHelper.SetSettings replaces the Switch, only Critical and Error events get
            // past this source.
            Switch.Level = SourceLevels.Error;//Выставляем на некоторое значение по умолчанию, так как из fileTracer.Filter будет это менять
            _name = name;
        }
        #endregion Ctor & Dtors

        #region Methods

        //Новые методы для записи в лог
        public void TraceError(string message)
        {
            TraceEvent(TraceEventType.Error, 0, message);
        }

        public void TraceError(string message, params object[] args)
        {
            TraceEvent(TraceEventType.Error, 0, message, args);
        }

        public void TraceWarning(string message)
        {
            TraceEvent(TraceEventType.Warning, 0, message);
        }

        public void TraceWarning(string message, params object[] args)
        {
            TraceEvent(TraceEventType.Warning, 0, message, args);
        }

        public void TraceVerbose(string message)
        {
            TraceEvent(TraceEventType.Verbose, 0, message);
        }

        public void TraceVerbose(string message, params object[] args)
        {
            TraceEvent(TraceEventType.Verbose, 0, message, args);
        }
        #endregion Methods

    }
}
