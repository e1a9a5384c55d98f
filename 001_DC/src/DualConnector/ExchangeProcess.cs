/*
 * Runs one request against a configured device on a background thread and reports the outcome
 * through Status and Error, which the caller polls. The caller sets Request and config, and
 * Response to receive a result, then calls DoProcess. That starts a thread running Process, which
 * drives a ProcessDevice, polls it every 100 ms until it ends and then copies its result into
 * Response. When a terminal returns receipt data and the first configured device is a fiscal
 * printer, a second ProcessDevice prints that data.
 */
using System;
using System.Threading;
using DC.Shared.Models;
using DC.Shared.Process;

namespace DualConnector;

internal class ExchangeProcess : IDisposable
{
    public enum STATUS
    {
        START,
        WORK,
        END
    }

    public ISAPacket Request;
    public ISAPacket Response;
    public ConfigurationModel config;
    public readonly OutputConfigModel outParameters;
    /// <summary>
    /// Passed unchanged to each ProcessDevice created here, including the print run.
    /// </summary>
    public int timeoutms;
    private Thread proc;
    private ProcessDevice processDevice;

    public ExchangeProcess(OutputConfigModel outParams)
    {
        Request = null;
        config = null;
        processDevice = null;
        outParameters = outParams;
        Status = STATUS.START;
        timeoutms = 0;
    }

    public DCLink.ErrCode Error { get; private set; }

    /// <summary>
    /// START until DoProcess runs; END once the worker thread finishes or validation fails.
    /// </summary>
    public STATUS Status { get; private set; }

    public OnShowWindowHandler ShowWindowCallBack { get; set; }

    public void Dispose()
    {
        if (processDevice != null)
        {
            // Setting DISPOSED first makes Process skip reading the response for this device.
            processDevice.Flag = ProcessDevice.FLAG.DISPOSED;
            processDevice.Dispose();
        }
    }

    public void DoProcess()
    {
        Status = STATUS.WORK;
        // Fails at once without starting a thread, so the caller still sees END.
        if (Request == null || config == null)
        {
            Error = DCLink.ErrCode.ERR_DATA_FORMAT;
            Status = STATUS.END;
            return;
        }

        proc = new Thread(Process);
        proc.Start();
    }

    private void Process()
    {
        // Reset here because the same Error also holds any validation failure from DoProcess.
        Error = DCLink.ErrCode.ERR_OK;
        processDevice = new ProcessDevice(config, ShowWindowCallBack, timeoutms);
        processDevice.Run(Request as SAPacket);
        var boolean = false;
        // The loop exits only once the device reports END. A clean success breaks at once. A
        // failure, or a device already marked DISPOSED, exits after one more 100 ms sleep.
        while (!boolean)
        {
            boolean = true;
            if (processDevice.Status != ProcessDevice.STATUS.END)
            {
                boolean = false;
            }
            else
            {
                if (processDevice.Error != ProcessDevice.ERROR.ERR_OK)
                {
                    if (processDevice.Flag == ProcessDevice.FLAG.ONWORK)
                    {
                        DC.Shared.Helpers.LogHelper.GetTrace.TraceError("Process ended with error: {0}", processDevice.Error.ToString());
                        processDevice.Flag = ProcessDevice.FLAG.DISPOSED;
                        // Only connect and exchange failures map to ERR_PAYMENT_TERMINAL.
                        if (processDevice.Error == ProcessDevice.ERROR.ERR_DEVICE_CONNECT ||
                            processDevice.Error == ProcessDevice.ERROR.ERR_DEVICE_EXCHANGE)
                        {
                            Error = DCLink.ErrCode.ERR_PAYMENT_TERMINAL;
                        }
                    }
                }
                else if (processDevice.Flag != ProcessDevice.FLAG.DISPOSED)
                {
                    break;
                }
            }

            Thread.Sleep(100);
        }

        // The response is read only after a clean run that was not disposed, and only when the
        // caller supplied a Response object.
        if (processDevice.Error == ProcessDevice.ERROR.ERR_OK &&
            processDevice.Flag != ProcessDevice.FLAG.DISPOSED &&
            Response != null)
        {
            processDevice.GetResponse(Response as SAPacket);

            if (processDevice.IsTerminal &&
                !string.IsNullOrEmpty(Response.ReceiptData) &&
                config.Devices[0].Type == DC.Product.Devices.Models.HardwareDeviceModel.DEVICE.FISCAL_PRINTER)
            {
                // A separate device run prints the receipt, and it is polled the same way. A print
                // failure sets ERR_PRINTER even though the payment itself succeeded.
                var process =
                    new ProcessDevice(config, ShowWindowCallBack, timeoutms);
                var packet = new SAPacket
                {
                    OperationCode = ISAPacket.OPCODE.PAYDOC_PRINT,
                    ReceiptData = Response.ReceiptData
                };
                process.Run(packet);
                while (true)
                {
                    if (process.Status == ProcessDevice.STATUS.END)
                    {
                        if (process.Error != ProcessDevice.ERROR.ERR_OK)
                        {
                            DC.Shared.Helpers.LogHelper.GetTrace.TraceError("Process printing ended with error: {0}", process.Error.ToString());
                            process.Flag = ProcessDevice.FLAG.DISPOSED;
                            Error = DCLink.ErrCode.ERR_PRINTER;
                        }

                        break;
                    }

                    Thread.Sleep(100);
                }
                process.Dispose();
            }
        }

        processDevice.Dispose();

        // Set last, so a caller that sees END can read Error and Response.
        Status = STATUS.END;
    }
}
