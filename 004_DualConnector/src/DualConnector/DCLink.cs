/*
 * Gives a COM client terminal operations. InitResources loads DualConnector.xml, the log and the
 * plug-ins. Exchange runs one request through ExchangeProcess and blocks until it ends. The Set
 * methods store native callbacks or change the first device's port. InitResources, Exchange and
 * SetChannelTerminalParam record their outcome in ErrorCode and ErrorDescription through SetError
 * and return that code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Shared.Models;
using DualConnector.Models;

namespace DualConnector
{
    /// <summary>
    /// COM-класс, который создаёт кассовая программа: операции с терминалом через службу DC.
    /// </summary>
    [ComVisible(true)]
    [Guid("02EDF518-9EE3-495B-98D6-88EBFF5C9B41")]
    [ProgId("DualConnector.DCLink")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(DualConnectorEvents))]
    public class DCLink : DualConnectorInterface
    {
        /// <summary>
        /// Коды ошибок; код из ответа службы (&lt;errorcode&gt;) приводится к этому перечислению.
        /// </summary>
        public enum ErrCode
        {
            /// <summary>
            /// Values count up from 0, so CONFIG_ERROR_DEVICES is 6; these numbers are what callers
            /// receive.
            /// </summary>
            OK = 0,
            REQUEST_ERROR,
            ERROR_CONNECT,
            TIMEOUT,
            PRINT_ERROR,
            SYSTEM_ERROR,
            CONFIG_ERROR_DEVICES
        }

        private const string ConfigFileName = "DualConnector.xml";

        public event OnExchangeHandler OnExchange;

        private LogHelper _logHelper;
        private ConfigurationModel _config;
        private readonly List<IPlugin> _plugins = new List<IPlugin>();
        private OnExchangeHandler _callback;
        private OnShowWindowHandler _showWindowCallback;

        public int ErrorCode { get; private set; }

        public string ErrorDescription { get; private set; }

        /// <summary>
        /// Starts the log, reads DualConnector.xml from the install folder and loads the plug-ins.
        /// </summary>
        public int InitResources()
        {
            var folder = PathsHelper.GetInstallFolderDC();
            _logHelper = new LogHelper(new TraceSourceHelper("DualConnector"));
            // The log starts in the install folder before the config is read, so a config failure
            // can still be traced.
            _logHelper.Initialise(folder);

            var manager = new ConfigManager();
            if (!manager.Load(ConfigFileName))
            {
                _config = null;
                // Without a config, Exchange runs with null settings and SetChannelTerminalParam
                // refuses.
                return SetError(ErrCode.CONFIG_ERROR_DEVICES);
            }
            _config = manager.Configuration;

            // An empty LOG path keeps the install folder, and the chosen path is also given to
            // every plug-in.
            var logPath = string.IsNullOrEmpty(_config.LogConfig.Path) ? folder : _config.LogConfig.Path;
            if (logPath != folder)
            {
                _logHelper.ChangePath(logPath);
            }
            _logHelper.SetSettings(_config.LogConfig.ClearTime, _config.LogConfig.LogType);

            // Plug-ins from an earlier call are dropped before the folder is scanned again.
            _plugins.Clear();
            foreach (var file in Directory.GetFiles(folder, "*PlugIn.dll"))
            {
                try
                {
                    // A file named XPlugIn.dll must contain the type XPlugIn.DCPlugIn, matched
                    // without regard to case. A file without that type is skipped without a log
                    // line.
                    var type = Assembly.LoadFrom(file).GetType(Path.GetFileNameWithoutExtension(file) + ".DCPlugIn", false, true);
                    if (type == null)
                        continue;
                    // A type that does not implement IPlugin, or a constructor that throws, ends
                    // in the catch and is only logged.
                    var plugin = (IPlugin)Activator.CreateInstance(type);
                    if (plugin.Initialization(new PluginContext { LogHelper = _logHelper, Parameters = new ConfigParameters { logPath = logPath } }))
                        _plugins.Add(plugin);
                    else
                        LogHelper.GetTrace.TraceError("Plugin {0} not initialized: {1}", plugin.PluginName, plugin.ErrorMsg);
                }
                catch (Exception e)
                {
                    LogHelper.GetTrace.TraceError("Plugin {0} not loaded: {1}", file, e.Message);
                }
            }
            // Plug-in failures never fail the initialisation.
            return SetError(ErrCode.OK);
        }

        /// <summary>
        /// Runs one operation through the DC service and waits for its end, then hands the request
        /// to the plug-ins and reports the result to the event and the callback.
        /// </summary>
        public int Exchange(ref ISAPacket request, ref ISAPacket response, int msTimeout)
        {
            using (var process = new ExchangeProcess(_config?.Output))
            {
                process.Request = request;
                process.Response = response;
                process.config = _config;
                process.timeoutms = msTimeout;
                process.ShowWindowCallBack = _showWindowCallback;
                process.DoProcess();
                // The calling thread waits here, checking Status every 50 ms, until the process
                // reports END.
                while (process.Status != ExchangeProcess.STATUS.END)
                {
                    Thread.Sleep(50);
                }
                // The process's error becomes this call's ErrorCode before the process is
                // disposed.
                SetError(process.Error);
            }

            // Plug-ins see the request after the exchange. An exception in one is logged and
            // changes neither the result nor the other plug-ins.
            foreach (var plugin in _plugins)
            {
                try
                {
                    plugin.Execute(request);
                }
                catch (Exception e)
                {
                    LogHelper.GetTrace.TraceError("Plugin {0}: {1}", plugin.PluginName, e.Message);
                }
            }

            var result = ErrorCode;
            // The event, the native callback and the return value all carry the same code.
            OnExchange?.Invoke(result);
            _callback?.Invoke(result);
            // With FreeResourceAuto on, every exchange frees the config and plug-ins, so
            // InitResources must run again before the next configured exchange.
            if (_config != null && _config.FreeResourceAuto == SwitchState.ON)
            {
                FreeResources();
            }
            return result;
        }

        public void FreeResources()
        {
            _plugins.Clear();
            _config = null;
            _logHelper?.FreeResources();
        }

        public void Dispose()
        {
            FreeResources();
        }

        public void SetCallback(IntPtr callback)
        {
            // IntPtr.Zero removes the callback. Otherwise the native function pointer is wrapped
            // in a delegate, which is kept for later exchanges.
            _callback = callback == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer<OnExchangeHandler>(callback);
        }

        public void SetShowWindowCallback(IntPtr callback)
        {
            // Stored and handed to each ExchangeProcess.
            _showWindowCallback = callback == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer<OnShowWindowHandler>(callback);
        }

        /// <summary>
        /// Sets the COM port and baud rate of the first device; the other serial values are the
        /// service's own.
        /// </summary>
        public int SetChannelTerminalParam(long nCOM, long BaudRate, long ByteSize, long Parity, long StopBits, long FlowCtrl)
        {
            if (_config == null)
                return SetError(ErrCode.CONFIG_ERROR_DEVICES);
            // Only Devices[0] changes. For nCOM 3 the port becomes COM3, and BaudRate is cast to
            // PortBaudrate without a check.
            var connection = _config.Devices[0].Connection;
            connection.Type = ConnectionType.COM;
            connection.Port = "COM" + nCOM;
            connection.Baudrate = (PortBaudrate)BaudRate;
            return SetError(ErrCode.OK);
        }

        private int SetError(ErrCode code)
        {
            ErrorCode = (int)code;
            // The description is the enum name, such as TIMEOUT; OK leaves it empty and writes no
            // trace. The null-conditional skips the trace when no trace source exists yet.
            ErrorDescription = code == ErrCode.OK ? string.Empty : code.ToString();
            if (code != ErrCode.OK)
            {
                LogHelper.GetTrace?.TraceError("DCLink error: {0}", ErrorDescription);
            }
            return ErrorCode;
        }
    }
}
