/*
 * Runs one request against several devices at once on a background thread and keeps the first one
 * that finishes cleanly. DoProcess checks its inputs and starts Process. Process starts a
 * ProcessDevice for each device and polls them every 100 ms, flagging the others DISPOSED once one
 * becomes ACTIVE or ends without error. It then fills Response from the winner and may print its
 * receipt on a KKM device. Callers poll Status for END, then read Error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DualConnector.Helpers;

namespace DualConnector
{
	internal class ExchangeProccess : IDisposable
	{
		public enum STATUS {START, WORK, END};
		public DCLink.ErrCode Error { get; private set; }
		public STATUS Status { get; private set; }
		
		public ISAPacket Request;
		public ISAPacket Response;
		public List<DeviceParameters> devices;
		public readonly OutputParameters outParameters;
		public OnShowWindowHandler ShowWindowCallBack { get; set; }
		
		private Thread proc;
		private List<ProcessDevice> processDevices;
		
		public ExchangeProccess(OutputParameters outParams) 
		{
			Request = null;
			devices = null;
			processDevices = null;
			outParameters = outParams;
			Status = STATUS.START;
		}

		/// <summary>
		/// Each created device is flagged DISPOSED before being disposed. Nothing happens when
		/// Process never ran, because the list is still null.
		/// </summary>
		public void Dispose()
		{
			if (processDevices != null)
			{
				foreach(var proc in processDevices)
				{
					proc.Flag = ProcessDevice.FLAG.DISPOSED;
					proc.Dispose();
				}
				processDevices.Clear();
			}
		}
		
		public void DoProcess()
		{
			Status = STATUS.WORK;
			// Request and devices must be set before this call. Otherwise no thread starts, and
			// Status goes straight to END with REQUEST_ERROR.
			if (Request == null || devices == null)
			{
				Error = DCLink.ErrCode.REQUEST_ERROR;
				Status = STATUS.END;
			}
			else
			{
				proc = new Thread(Process);
				proc.Start();
			}
		}

		private void Process()
		{
			Error = DCLink.ErrCode.OK;
			var t = Request as SAPacket;

			processDevices = new List<ProcessDevice>(devices.Count);
			foreach(var x in devices)
			{
				processDevices.Add(new ProcessDevice(x, outParameters, ShowWindowCallBack));
			}
			foreach(var x in processDevices)
			{
				x.Run(t);
			}
			bool oneLinked = false;
			// A pass ends the loop only if no device it visits is still running. Because a clean
			// finish breaks the pass, a first-listed winner can end polling while later devices,
			// just flagged, are still running.
			while (!oneLinked)
			{
				oneLinked = true;
				foreach(var x in processDevices)
				{
					if (x.Status != ProcessDevice.STATUS.END)
					{
						oneLinked = false;
						// Once any device reports ACTIVE, every device still in WORK is flagged
						// DISPOSED, leaving the ACTIVE one to carry on.
						if (x.Status == ProcessDevice.STATUS.ACTIVE)
						{
							foreach(var t1 in processDevices)
							{
								if (t1.Status == ProcessDevice.STATUS.WORK && 
									t1.Flag != ProcessDevice.FLAG.DISPOSED)
								{
									t1.Flag = ProcessDevice.FLAG.DISPOSED;
									LogHelper.GetTrace.TraceInformation("Set DISPOSE flag after main activity to process {0}", t1.param.ComPort);
								}
							}
						}
						continue;
					}
					if (x.Error != ProcessDevice.ERROR.NO)
					{
						// Flag NO marks an error not yet handled. Setting DISPOSED stops it being
						// logged again and excludes the device from the response stage.
						if (x.Flag == ProcessDevice.FLAG.NO)
						{
							LogHelper.GetTrace.TraceError("Process ended with error: {0}", x.Error.ToString());
							x.Flag = ProcessDevice.FLAG.DISPOSED;
							// ERROR_CONNECT is set only when there is a single device. With
							// several devices, one failure does not fail the exchange.
							if (processDevices.Count == 1)
							{
								if (x.Error == ProcessDevice.ERROR.ERR_DEVICE_CONNECT ||
								    x.Error == ProcessDevice.ERROR.ERR_DEVICE_EXCHANGE)
								{
									Error = DCLink.ErrCode.ERROR_CONNECT;
									if (outParameters.ConfirmOperation)
									{
										ConfirmOperationParameters.SetTransactionData(x.param, "0", "0", true);
									}
								}
							}
						}
					}
					else if (x.Flag != ProcessDevice.FLAG.DISPOSED)
					{
						foreach(var t1 in processDevices)
						{
							if (t1 == x)
								continue;
							if (t1.Status == ProcessDevice.STATUS.END)
								continue;
							if (t1.Flag == ProcessDevice.FLAG.DISPOSED)
								continue;
							t1.Flag = ProcessDevice.FLAG.DISPOSED;
							LogHelper.GetTrace.TraceInformation("Set DISPOSE flag after main finished to process {0}", t1.param.ComPort);
						}
						break;
					}
				}
				Thread.Sleep(100);
			}

			foreach(var x in processDevices)
			{
				// Only a device with no error that was never flagged DISPOSED supplies the
				// response, and only if the caller set Response.
				if (x.Error == ProcessDevice.ERROR.NO && x.Flag != ProcessDevice.FLAG.DISPOSED && Response != null)
				{
					x.GetResponse(Response as SAPacket);
					if (!x.IsTerminal && !String.IsNullOrEmpty(Response.ReceiptData))
					{
						// печать слип чека на ККМ
						foreach(var d in devices)
						{
							if (d.TypeDevice != DeviceParameters.TypeDev.KKM)
								continue;

							// Printing runs as its own ProcessDevice with operation code 41, and
							// this thread waits for it in 100 ms steps.
							ProcessDevice printing = new ProcessDevice(d, outParameters, ShowWindowCallBack);
							SAPacket printingRequest = new SAPacket { OperationCode = 41, 
								ReceiptData = Response.ReceiptData };
							printing.Run(printingRequest);
							while (true)
							{
								if (printing.Status != ProcessDevice.STATUS.END)
								{
									Thread.Sleep(100);
									continue;
								}
								if (printing.Error != ProcessDevice.ERROR.NO)
								{
									LogHelper.GetTrace.TraceError("Process printing ended with error: {0}", printing.Error.ToString());
									printing.Flag = ProcessDevice.FLAG.DISPOSED;
									Error = DCLink.ErrCode.PRINT_ERROR;
								}
								break;
							}
							printing.Dispose();
							// Only the first KKM device in the list prints.
							break;
						}
					}
				}
				x.Dispose();
			}
			processDevices.Clear();
			// END is set only after all devices are disposed.
			Status = STATUS.END;
		}
	}
}
