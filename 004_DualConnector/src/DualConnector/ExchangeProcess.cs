/*
 * Runs one request against the device on a background thread. The caller sets Request, config and,
 * to receive data, Response, then calls DoProcess. It polls Status until END before reading Error
 * and Response. Process drives a ProcessDevice, polling its Status every 100 ms, and copies the
 * result into Response. It may then run a second ProcessDevice to print the receipt. Status and
 * Error are written by the worker thread and read by the caller.
 */
using System;
using System.Threading;
using DualConnector;
using DC.Shared.Enums;
using DC.Shared.Models;
using DC.Shared.Process;
using DC.Shared.Helpers;

namespace DualConnector
{
    internal class ExchangeProcess : IDisposable
    {
        public enum STATUS
        {
            START,
            WORK,
            END
        }

        /// <summary>
        /// Response must be assigned before DoProcess for a result to be copied; the worker fills
        /// this object in place.
        /// </summary>
        public ISAPacket Request;
        public ISAPacket Response;
        public ConfigurationModel config;
        public readonly OutputConfigModel outParameters;
        /// <summary>
        /// Passed unchanged to each ProcessDevice that is created.
        /// </summary>
        public int timeoutms;

        public DCLink.ErrCode Error { get; private set; }
        public STATUS Status { get; private set; }
        public OnShowWindowHandler ShowWindowCallBack { get; set; }

        private Thread proc;
        private ProcessDevice processDevice;

        public ExchangeProcess( OutputConfigModel outParams)
        {
            Request = null;
            config = null;
            processDevice = null;
            this.outParameters = outParams;
            Status = STATUS.START;
            timeoutms = 0;
        }

        /// <summary>
        /// Releases the device only if Process has already created it.
        /// </summary>
        public void Dispose()
        {
            if (processDevice != null) processDevice.Dispose();
        }

        /// <summary>
        /// A missing Request or config ends the exchange at once with REQUEST_ERROR, and no thread
        /// is started.
        /// </summary>
        public void DoProcess()
        {
            Status = STATUS.WORK;

            if ((Request == null) || (config == null))
            {
                Error = DCLink.ErrCode.REQUEST_ERROR;
                Status = STATUS.END;
            }
            else // Запрос
            {
                // Запустить процесс выполнения операции
                proc = new Thread(Process);
                proc.Start();
            }
        }

        // Процесс выполнения операции
        private void Process()
        {
            Error = DCLink.ErrCode.OK;

            // processDevice is created on the worker thread, so it stays null until that thread
            // runs.
            processDevice = new ProcessDevice( config, ShowWindowCallBack, timeoutms);

            processDevice.Run(Request as SAPacket);

            bool isEnd = false;
            // Polls every 100 ms with no upper limit, and the sleep also runs once after END is
            // seen; Error stays OK unless the device reports a failure.
            while (isEnd == false)
            {
                isEnd = true;
                if (processDevice.Status != ProcessDevice.STATUS.END)
                {
                    isEnd = false;
                }
                else
                {
                    if (processDevice.Error != DCLink.ErrCode.OK)
                    {
                        LogHelper.GetTrace.TraceError("Process ended with error: {0}", processDevice.Error.ToString());
                        Error = processDevice.Error;
                    }
                }
                Thread.Sleep(100);
            }

            // Response is filled only after success and only when the caller supplied one.
            if (processDevice.Error == DCLink.ErrCode.OK && Response != null)
            {
                processDevice.GetResponse(Response as SAPacket);

                // print action
                if (!processDevice.IsTerminal && !string.IsNullOrEmpty(Response.ReceiptData) && config.Devices[0].Type == DeviceType.TERMINAL)
                {
                    // A separate print run happens when the device reports it is not a terminal,
                    // the response carries receipt text and the first configured device has type
                    // TERMINAL. This needs config.Devices to have at least one entry.
                    ProcessDevice processPrint = new ProcessDevice( config, ShowWindowCallBack, timeoutms);

                    SAPacket packet = new SAPacket
                    {
                        OperationCode = (int)ESAOperations.EPRINTING,
                        ReceiptData = Response.ReceiptData
                    };

                    processPrint.Run(packet);

                    // Waits with no time limit; a print failure turns an otherwise successful
                    // exchange into PRINT_ERROR.
                    while (true)
                    {
                        if (processPrint.Status == ProcessDevice.STATUS.END)
                        {
                            if (processPrint.Error != DCLink.ErrCode.OK)
                            {
                                LogHelper.GetTrace.TraceError("Process printing ended with error: {0}", processPrint.Error.ToString());
                                Error = DCLink.ErrCode.PRINT_ERROR;
                            }
                            break;

                        }
                        Thread.Sleep(100);
                    }
                    processPrint.Dispose();
                }
            }

            processDevice.Dispose();
            // Status becomes END only after the devices are released, so a caller that sees END
            // can read Error and Response.
            Status = ExchangeProcess.STATUS.END;
        }
    }
}
