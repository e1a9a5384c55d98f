/*
 * Runs one request to an external service on a background thread. The request packet is turned
 * into XML and posted over HTTP with a WebClient, and the reply text is turned back into a packet
 * that callers copy out. Run resets the per-request state and starts the worker; Process moves
 * Status to WORK, polls until the upload-completed handler or Dispose clears _waitAsync, parses
 * the reply, then sets Status to END. Callers poll Status and Error and then call GetResponse,
 * while Stop and Dispose end the wait early. Static helpers copy fields between a packet and a
 * DecoderSA in each direction and parse a host/port list.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Shared.Models;
using DC.Shared.Converters;

using DualConnector;

namespace DC.Shared.Process
{
    /// <summary>
    /// An instance can be reused: each Run call overwrites the request, the reply and the error
    /// state left by the previous call.
    /// </summary>
    internal class ProcessDevice : IDisposable
    {
        /// <summary>
        /// Process moves Status from INIT to WORK when the worker starts and to END when it
        /// finishes; Stop can also force END from outside.
        /// </summary>
        public enum STATUS
        {
            INIT = 0,
            WORK,
            ACTIVE,
            END
        };

        /// <summary>
        /// Within this class only the constructor assigns Flag; afterwards its value comes from
        /// callers through the public setter.
        /// </summary>
        public enum FLAG
        {
            NO_ACKED = 0,
            ACKED,
            DISPOSED
        }

        /// <summary>
        /// ERR_REQUEST marks a failed XML build and some WebException statuses. ERR_DEVICE_CONNECT
        /// marks connection-level failures. ERR_DEVICE_EXCHANGE marks cancelled or unknown
        /// exchanges and an ArgumentNullException during the upload.
        /// </summary>
        public enum ERROR
        {
            OK = 0,
            ERR_REQUEST,
            ERR_DEVICE_CONNECT,
            ERR_DEVICE_EXCHANGE
        }

        /// <summary>
        /// Worker thread that runs Process; a new thread replaces it on each Run, and the old one
        /// is never joined.
        /// </summary>
        private Thread proc;
        private SAPacket SArequest;
        private SAPacket SAresponse;
        public readonly ConfigurationModel config;

        private OnShowWindowHandler _showWindowCallBack;

        /// <summary>
        /// Busy-wait flag shared between threads. Run sets it true, and the upload-completed
        /// handler or Dispose sets it false to release the polling loop in Process.
        /// </summary>
        private bool _waitAsync;
        /// <summary>
        /// Raw reply text written by the completion handler on success; it stays null when the
        /// upload reports an error.
        /// </summary>
        private string _response;
        /// <summary>
        /// Timeout in whole seconds, passed into the XML request.
        /// </summary>
        private int _timeout;

        public STATUS Status { get; private set; }
        public FLAG Flag { get; set; }
        public ERROR Error { get; private set; }
        /// <summary>
        /// True when the first configured device entry is set; it reads index 0, so Devices must
        /// hold at least one element.
        /// </summary>
        public bool IsTerminal
        {
            get { return config.Devices[0] != null; }
        }

        /// <summary>
        /// Only stores configuration and initial state; no thread or connection starts until Run.
        /// </summary>
        public ProcessDevice(ConfigurationModel conf, OnShowWindowHandler showWindowCallBack, int maxTimeoutms)
        {
            _showWindowCallBack = showWindowCallBack;
            proc = null;
            config = conf;
            Status = STATUS.INIT;
            Error = ERROR.OK;
            Flag = FLAG.NO_ACKED;
            SAresponse = null;
            _waitAsync = true;
            _response = null;
            // Integer division truncates, so 65000 ms gives 65 seconds and anything under 1000 ms
            // gives 0.
            _timeout = maxTimeoutms / 1000;
        }
        
        /// <summary>
        /// Releases a worker that is still polling by clearing _waitAsync; the worker then cancels
        /// the pending upload and finishes on its own thread.
        /// </summary>
        public void Dispose()
        {
            LogHelper.GetTrace.TraceInformation("Dispose ProcessDevice. Status: {0}", Status.ToString());

            _waitAsync = false;

            if (Status == STATUS.WORK)
            {
                // This is a fixed pause rather than a join, so the worker can still be running
                // when Dispose returns.
                Thread.Sleep(50); // wait until processing thread stops
            }

            // CloseServiceConnection only writes a log line; the WebClient itself is released by
            // the using block in Process.
            CloseServiceConnection();
        }

        /// <summary>
        /// Returns at once. Status stays INIT until the new thread sets WORK, so a caller polling
        /// right after Run sees INIT, not END.
        /// </summary>
        public void Run(SAPacket packRequest)
        {
            // The worker reads SArequest, so the caller should not change this packet until Status
            // reaches END.
            SArequest = packRequest;
            Status = STATUS.INIT;
            Error = ERROR.OK;
            SAresponse = null;
            _waitAsync = true;
            _response = null;
            proc = new Thread(this.Process);
            proc.Start();
        }

        private void Process()
        {
            // Set on the worker thread; the check before parsing relies on it still being WORK, so
            // a Stop call makes the worker skip the reply.
            Status = STATUS.WORK;

            // When XML building yields null or empty text, no HTTP call is made and SAresponse
            // stays null. GetResponse then only logs that the response is null.
            String strRequest = SAConverter.SAToXml(SArequest, config, _timeout);
            if (strRequest == null || strRequest.Length == 0)
            {
                Error = ERROR.ERR_REQUEST;
                Status = STATUS.END;
                return;
            }

            LogHelper.GetTrace.TraceWarning("Opening Service connection...");
        
            using (MyWebClient wc = new MyWebClient())
            {
                try
                {
                    Uri uri = new Uri("http://" + config.ServiceIpAddres);

                    // Code page 1251 applies both to the XML sent and to the reply string decoded
                    // by the WebClient.
                    wc.Encoding = Encoding.GetEncoding(1251);
                    wc.Headers[HttpRequestHeader.UserAgent] = Assembly.GetExecutingAssembly().GetName().Name + ", " + Assembly.GetExecutingAssembly().GetName().Version;
                    wc.Headers[HttpRequestHeader.ContentType] = "text/xml";
                    // The handler is attached before the upload starts, so the completion event
                    // cannot be missed.
                    wc.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_UploadStringCompleted);

                    try
                    {
                        // UploadStringAsync returns immediately; the result or error comes back
                        // through Client_UploadStringCompleted on another thread.
                        wc.UploadStringAsync(uri, strRequest);
                        // Polls every 10 ms. Either the completion handler or Dispose ends the
                        // loop, so without one of them the worker never leaves it.
                        while (_waitAsync)
                        {
                            Thread.Sleep(10);
                        }
                        // Ends the upload if the loop was left by Dispose while the request was
                        // still pending.
                        wc.CancelAsync();
                        // The reply is parsed only if Stop was not called and the handler stored
                        // reply text. On a reported error _response is null and Error keeps
                        // whatever the handler assigned.
                        if (Status == STATUS.WORK && _response != null)
                        {
                            // Card numbers, track data, PIN blocks and CVV2 are masked in the log.
                            LogHelper.GetTrace.TraceInformation(System.Text.RegularExpressions.Regex.Replace(_response, "(<field id=\"(10|12|16|40|41|42|44|47|95|97)\"[^>]*>)[^<]*", "$1***"));

                            // XmlToSa's result is cast to SAPacket, so any other returned type
                            // throws an InvalidCastException here.
                            SAresponse = (SAPacket)SAConverter.XmlToSa(_response);

                            LogHelper.GetTrace.TraceInformation(SAresponse.ReceiptData);
                            
                            // The success path leaves Error at OK, the value it already had since
                            // Run.
                            Error = ERROR.OK;
                        }
                    }
                    catch (ArgumentNullException ex_a)
                    {
                        // An ArgumentNullException raised while starting the upload is treated as
                        // an exchange failure; Status is set to END before the fallback packet
                        // below is created.
                        Error = ERROR.ERR_DEVICE_EXCHANGE;
                        Status = STATUS.END;
                        LogHelper.GetTrace.TraceError(ex_a.Message + (ex_a.InnerException != null ? ": " + ex_a.InnerException.Message : ". "));
                    }
                } // try(http request)
                catch (WebException ex_web)
                {
                    // Handles a WebException thrown synchronously while setting up or starting the
                    // request, as opposed to errors reported later through the completion event.
                    Error = ERROR.ERR_DEVICE_CONNECT;
                    Status = STATUS.END;
                    LogHelper.GetTrace.TraceError(ex_web.Message + (ex_web.InnerException != null ? ": " + ex_web.InnerException.Message : ". "));
                }

                // On any failure path that reaches here, the caller still gets an empty packet to
                // copy, so GetResponse does not log a null response.
                if (SAresponse == null)
                {
                    SAresponse = new SAPacket();   // на форму
                }
                // Callers should treat END as the signal that SAresponse and Error are final and
                // GetResponse can be called.
                Status = STATUS.END;
            } // using (wc)
        }

        /// <summary>
        /// Runs on a WebClient callback thread. It records either the reply text or an error code,
        /// then always releases the polling loop in Process.
        /// </summary>
        void Client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                _response = e.Result;
            }
            else
            {
                // The exact type is compared, so an error of any other exception type, including a
                // WebException subclass, leaves Error at OK. In that case _response is null, so
                // Process skips parsing, ends with Error OK and hands out an empty packet.
                if (typeof(WebException) == e.Error.GetType())
                {
                    switch ((e.Error as WebException).Status)
                    {
                        // Timeout and send or connect failures mean the service could not be
                        // reached.
                        case WebExceptionStatus.Timeout:
                        case WebExceptionStatus.SendFailure:
                        case WebExceptionStatus.ConnectFailure:
                            Error = ERROR.ERR_DEVICE_CONNECT;
                            break;

                        // A cancelled request, which includes the CancelAsync issued after
                        // Dispose, and unknown errors count as exchange failures.
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.UnknownError:
                            Error = ERROR.ERR_DEVICE_EXCHANGE;
                            break;

                        case WebExceptionStatus.PipelineFailure:
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.ProtocolError:
                        // Receive, pipeline and protocol errors, and every status not listed, are
                        // reported as request errors.
                        default:
                            Error = ERROR.ERR_REQUEST;
                            break;
                    }
                }
                
                // The message is logged for every error, whether or not it was mapped to an error
                // code.
                LogHelper.GetTrace.TraceError(e.Error.Message);
            }

            // Cleared on both success and error, after _response and Error are written, so Process
            // reads their final values when it leaves the loop.
            _waitAsync = false;
        }
        
        /// <summary>
        /// Does not clear _waitAsync. The worker keeps waiting for the reply, then skips parsing
        /// because Status is no longer WORK and hands out an empty packet.
        /// </summary>
        public void Stop()
        {
            Status = STATUS.END;
        }

        /// <summary>
        /// Copies the reply into the caller's packet with CloneTo. There is no return value, so a
        /// missing reply or a null argument is only logged.
        /// </summary>
        public void GetResponse(SAPacket packet)
        {
            if (SAresponse != null && packet != null)
            {
                SAresponse.CloneTo(packet);
            }
            else
            {
                // Both reasons are appended when both values are null, giving "GetResponse.
                // Response is null. Illegal input argument."
                StringBuilder sb = new StringBuilder();
                if (SAresponse == null)
                {
                    sb.Append(" Response is null.");
                }
                if (packet == null)
                {
                    sb.Append(" Illegal input argument.");
                }
                LogHelper.GetTrace.TraceError("GetResponse." + sb.ToString());
            }            
        }
                
        /// <summary>
        /// Returns 0 on success, 1 for a null argument and 2 when the request is not an SAPacket.
        /// String fields are always copied, while integer fields holding -1 are treated as unset
        /// and skipped.
        /// </summary>
        public static int FillRequest(ISAPacket request, DecoderSA reqSA)
        {
            if (request == null || reqSA == null)
            {
                return 1;
            }
            SAPacket sa = request as SAPacket;
            if (sa == null)
            {
                return 2;
            }

            reqSA.SetField(ESAField.Amount, sa.Amount);
            reqSA.SetField(ESAField.AdditionalAmount, sa.AdditionalAmount);
            reqSA.SetField(ESAField.CurrencyCode, sa.CurrencyCode);
            reqSA.SetField(ESAField.DateTimeHost, sa.DateTimeHost);
            // -1 marks an unset integer field; for example, a CardEntryMode of -1 leaves that
            // decoder field untouched.
            if (sa.CardEntryMode != -1)
            {
                reqSA.SetField(ESAField.CardEntryMode, sa.CardEntryMode);
            }
            if (sa.PINCodingMode != -1)
            {
                reqSA.SetField(ESAField.PINCodingMode, sa.PINCodingMode);
            }
            reqSA.SetField(ESAField.PAN, sa.PAN);
            reqSA.SetField(ESAField.CardExpiryDate, sa.CardExpiryDate);
            reqSA.SetField(ESAField.TRACK2, sa.TRACK2);
            reqSA.SetField(ESAField.AuthorizationCode, sa.AuthorizationCode);
            reqSA.SetField(ESAField.ReferenceNumber, sa.ReferenceNumber);
            reqSA.SetField(ESAField.ResponseCodeHost, sa.ResponseCodeHost);
            reqSA.SetField(ESAField.PinBlock, sa.PinBlock);
            reqSA.SetField(ESAField.PinKey, sa.PinKey);
            reqSA.SetField(ESAField.WorkKey, sa.WorkKey);
            reqSA.SetField(ESAField.TextResponse, sa.TextResponse);
            reqSA.SetField(ESAField.TerminalDateTime, sa.TerminalDateTime);
            if (sa.TrxID != -1)
            {
                reqSA.SetField(ESAField.TrxID, sa.TrxID);
            }
            if (sa.OperationCode != -1)
            {
                reqSA.SetField(ESAField.OperationCode, sa.OperationCode);
            }
            if (sa.TerminalTrxID != -1)
            {
                reqSA.SetField(ESAField.TerminalTrxID, sa.TerminalTrxID);
            }
            reqSA.SetField(ESAField.TerminalID, sa.TerminalID);
            reqSA.SetField(ESAField.MerchantID, sa.MerchantID);
            reqSA.SetField(ESAField.DebitAmount, sa.DebitAmount);
            reqSA.SetField(ESAField.DebitCount, sa.DebitCount);
            reqSA.SetField(ESAField.CreditAmount, sa.CreditAmount);
            reqSA.SetField(ESAField.CreditCount, sa.CreditCount);
            if (sa.OrigOperation != -1)
            {
                reqSA.SetField(ESAField.OrigOperation, sa.OrigOperation);
            }
            reqSA.SetField(ESAField.MAC, sa.MAC);
            if (sa.Status != -1)
            {
                reqSA.SetField(ESAField.Status, sa.Status);
            }
            reqSA.SetField(ESAField.AdminTrack2, sa.AdminTrack2);
            reqSA.SetField(ESAField.AdminPinBlock, sa.AdminPinBlock);
            reqSA.SetField(ESAField.AdminPAN, sa.AdminPAN);
            reqSA.SetField(ESAField.AdminCardExpiryDate, sa.AdminCardExpiryDate);
            if (sa.AdminCardEntryMode != -1)
            {
                reqSA.SetField(ESAField.AdminCardEntryMode, sa.AdminCardEntryMode);
            }
            reqSA.SetField(ESAField.VoidDebitAmount, sa.VoidDebitAmount);
            reqSA.SetField(ESAField.VoidDebitCount, sa.VoidDebitCount);
            reqSA.SetField(ESAField.VoidCreditAmount, sa.VoidCreditAmount);
            reqSA.SetField(ESAField.VoidCreditCount, sa.VoidCreditCount);
            if (sa.ProcessingFlag != -1)
            {
                reqSA.SetField(ESAField.ProcessingFlag, sa.ProcessingFlag);
            }
            if (sa.HostTrxID != -1)
            {
                reqSA.SetField(ESAField.HostTrxID, sa.HostTrxID);
            }
            if (sa.RecipientAddress != -1)
            {
                reqSA.SetField(ESAField.RecipientAddress, sa.RecipientAddress);
            }
            if (sa.CardWaitTimeout != -1)
            {
                reqSA.SetField(ESAField.CardWaitTimeout, sa.CardWaitTimeout);
            }
            if (sa.CommandMode != -1)
            {
                reqSA.SetField(ESAField.CommandMode, sa.CommandMode);
            }
            if (sa.CommandMode2 != -1)
            {
                reqSA.SetField(ESAField.CommandMode2, sa.CommandMode2);
            }
            if (sa.CommandResult != -1)
            {
                reqSA.SetField(ESAField.CommandResult, sa.CommandResult);
            }
            reqSA.SetField(ESAField.DeviceSerNumber, sa.DeviceSerNumber);
            reqSA.SetField(ESAField.FileData, sa.FileData);
            reqSA.SetField(ESAField.CashierRequest, sa.CashierRequest);
            reqSA.SetField(ESAField.CashierResponse, sa.CashierResponse);
            reqSA.SetField(ESAField.AccountType, sa.AccountType);
            reqSA.SetField(ESAField.CommodityCode, sa.CommodityCode);
            reqSA.SetField(ESAField.PaymentDetails, sa.PaymentDetails);
            reqSA.SetField(ESAField.ProviderCode, sa.ProviderCode);
            reqSA.SetField(ESAField.Acquirer, sa.Acquirer);
            reqSA.SetField(ESAField.AdditionalData, sa.AdditionalData);
            reqSA.SetField(ESAField.ReceiptData, sa.ReceiptData);
            reqSA.SetField(ESAField.ResultFile, sa.ResultFile);
            reqSA.SetField(ESAField.ReportFile, sa.ReportFile);
            reqSA.SetField(ESAField.ModelNo, sa.ModelNo);
            reqSA.SetField(ESAField.FileName, sa.FileName);
            reqSA.SetField(ESAField.CVV2, sa.CVV2);
            reqSA.SetField(ESAField.AmountFee, sa.AmountFee);
            reqSA.SetField(ESAField.TerminalOutID, sa.TerminalOutID);
            reqSA.SetField(ESAField.MessageED, sa.MessageED);
            // Extra records are copied by numeric id after most named fields. A record with the
            // same id as a named field set above overwrites it, for example a record for
            // ESAField.PAN replaces sa.PAN.
            foreach (SARecord record in sa.GetFields())
            {
                reqSA.SetField((ESAField)record.id, record.value);
            }
            // These three fields are set after the extra records, so when ids overlap their named
            // values win over the records.
            if (sa.TermResponseStatus != -1)
            {
                reqSA.SetField(ESAField.TermResponseStatus, sa.TermResponseStatus);
            }
            if (sa.TransactionStatus != -1)
            {
                reqSA.SetField(ESAField.TransactionStatus, sa.TransactionStatus);
            }
            if (sa.SlipNumber != -1)
            {
                reqSA.SetField(ESAField.SlipNumber, sa.SlipNumber);
            }

            return 0;
        }

        /// <summary>
        /// Returns 0, 1 or 2 with the same meaning as FillRequest. Empty decoder fields are
        /// skipped, so the response keeps whatever values it already held for them.
        /// </summary>
        public static int FillResponse(ISAPacket response, DecoderSA decoder)
        {
            if (response == null || decoder == null)
            {
                return 1;
            }
            if (!(response is SAPacket))
            {
                return 2;
            }

            // Steps through every integer from Amount to SlipNumber inclusive. Values in that
            // range without a case, including ids with no enum name, go to the default branch.
            for (ESAField i = ESAField.Amount; i < ESAField.SlipNumber + 1; i++)
            {
                // Skipping here means an empty field never overwrites an existing value and never
                // reaches GetFieldInt.
                if (string.IsNullOrEmpty(decoder.GetField(i)))
                {
                    continue;
                }

                switch (i)
                {
                    case ESAField.Amount: response.Amount = decoder.GetField(i); break;
                    case ESAField.AdditionalAmount: response.AdditionalAmount = decoder.GetField(i); break;

                    case ESAField.CurrencyCode: response.CurrencyCode = decoder.GetField(i); break;

                    case ESAField.DateTimeHost: response.DateTimeHost = decoder.GetField(i); break;
                    
                    // Integer-typed fields are read through GetFieldInt; all other fields are
                    // assigned as strings.
                    case ESAField.CardEntryMode: response.CardEntryMode = decoder.GetFieldInt(ESAField.CardEntryMode); break;
                    
                    case ESAField.PINCodingMode: response.PINCodingMode = decoder.GetFieldInt(ESAField.PINCodingMode); break;

                    case ESAField.PAN: response.PAN = decoder.GetField(i); break;

                    case ESAField.CardExpiryDate: response.CardExpiryDate = decoder.GetField(i); break;

                    case ESAField.TRACK2: response.TRACK2 = decoder.GetField(i); break;

                    case ESAField.AuthorizationCode: response.AuthorizationCode = decoder.GetField(i); break;
                    
                    case ESAField.ReferenceNumber: response.ReferenceNumber = decoder.GetField(i); break;

                    case ESAField.ResponseCodeHost: response.ResponseCodeHost = decoder.GetField(i); break;

                    case ESAField.PinBlock: response.PinBlock = decoder.GetField(i); break;

                    case ESAField.PinKey: response.PinKey = decoder.GetField(i); break;

                    case ESAField.WorkKey: response.WorkKey = decoder.GetField(i); break;

                    case ESAField.TextResponse: response.TextResponse = decoder.GetField(i); break;

                    case ESAField.TerminalDateTime: response.TerminalDateTime = decoder.GetField(i); break;

                    case ESAField.TrxID: response.TrxID = decoder.GetFieldInt(ESAField.TrxID); break;

                    case ESAField.OperationCode: response.OperationCode = decoder.GetFieldInt(ESAField.OperationCode); break;

                    case ESAField.TerminalTrxID: response.TerminalTrxID = decoder.GetFieldInt(ESAField.TerminalTrxID); break;

                    case ESAField.TerminalID: response.TerminalID = decoder.GetField(i); break;

                    case ESAField.MerchantID: response.MerchantID = decoder.GetField(i); break;

                    case ESAField.DebitAmount: response.DebitAmount = decoder.GetField(i); break;
                    
                    case ESAField.DebitCount: response.DebitCount = decoder.GetField(i); break;

                    case ESAField.CreditAmount: response.CreditAmount = decoder.GetField(i); break;

                    case ESAField.CreditCount: response.CreditCount = decoder.GetField(i); break;

                    case ESAField.OrigOperation: response.OrigOperation = decoder.GetFieldInt(ESAField.OrigOperation); break;

                    case ESAField.MAC: response.MAC = decoder.GetField(i); break;

                    case ESAField.Status: response.Status = decoder.GetFieldInt(ESAField.Status); break;

                    case ESAField.AdminTrack2: response.AdminTrack2 = decoder.GetField(i); break;

                    case ESAField.AdminPinBlock: response.AdminPinBlock = decoder.GetField(i); break;

                    case ESAField.AdminPAN: response.AdminPAN = decoder.GetField(i); break;

                    case ESAField.AdminCardExpiryDate: response.AdminCardExpiryDate = decoder.GetField(i); break;

                    case ESAField.AdminCardEntryMode: response.AdminCardEntryMode = decoder.GetFieldInt(ESAField.AdminCardEntryMode); break;

                    case ESAField.CVV2: response.CVV2 = decoder.GetField(i); break;

                    case ESAField.VoidDebitAmount: response.VoidDebitAmount = decoder.GetField(i); break;

                    case ESAField.VoidDebitCount: response.VoidDebitCount = decoder.GetField(i); break;

                    case ESAField.VoidCreditAmount: response.VoidCreditAmount = decoder.GetField(i); break;

                    case ESAField.VoidCreditCount: response.VoidCreditCount = decoder.GetField(i); break;

                    case ESAField.ProcessingFlag: response.ProcessingFlag = decoder.GetFieldInt(ESAField.ProcessingFlag); break;

                    case ESAField.HostTrxID: response.HostTrxID = decoder.GetFieldInt(ESAField.HostTrxID); break;

                    case ESAField.RecipientAddress: response.RecipientAddress = decoder.GetFieldInt(ESAField.RecipientAddress); break;

                    case ESAField.CardWaitTimeout: response.CardWaitTimeout = decoder.GetFieldInt(ESAField.CardWaitTimeout); break;

                    case ESAField.FileName: response.FileName = decoder.GetField(i); break;

                    case ESAField.DeviceSerNumber: response.DeviceSerNumber = decoder.GetField(i); break;
                        
                    case ESAField.CommandMode: response.CommandMode = decoder.GetFieldInt(ESAField.CommandMode); break;

                    case ESAField.CommandMode2: response.CommandMode2 = decoder.GetFieldInt(ESAField.CommandMode2); break;

                    case ESAField.CommandResult: response.CommandResult = decoder.GetFieldInt(ESAField.CommandResult); break;

                    case ESAField.FileData: response.FileData = decoder.GetField(i); break;

                    case ESAField.CashierRequest: response.CashierRequest = decoder.GetField(i); break;

                    case ESAField.CashierResponse: response.CashierResponse = decoder.GetField(i); break;

                    case ESAField.AccountType: response.AccountType = decoder.GetField(i); break;
                        
                    case ESAField.CommodityCode: response.CommodityCode = decoder.GetField(i); break;

                    case ESAField.PaymentDetails: response.PaymentDetails = decoder.GetField(i); break;

                    case ESAField.ProviderCode: response.ProviderCode = decoder.GetField(i); break;

                    case ESAField.Acquirer: response.Acquirer = decoder.GetField(i); break;

                    case ESAField.AdditionalData: response.AdditionalData = decoder.GetField(i); break;

                    case ESAField.ReceiptData: response.ReceiptData = decoder.GetField(i); break;

                    case ESAField.ModelNo: response.ModelNo = decoder.GetField(i); break;

                    case ESAField.MessageED: response.MessageED = decoder.GetField(i); break;

                    case ESAField.ResultFile: response.ResultFile = decoder.GetField(i); break;

                    case ESAField.ReportFile: response.ReportFile = decoder.GetField(i); break;

                    case ESAField.AmountFee: response.AmountFee = decoder.GetField(i); break;
                        
                    case ESAField.TerminalOutID: response.TerminalOutID = decoder.GetField(i); break;

                    case ESAField.TermResponseStatus: response.TermResponseStatus = decoder.GetFieldInt(ESAField.TermResponseStatus); break;

                    case ESAField.TransactionStatus: response.TransactionStatus = decoder.GetFieldInt(ESAField.TransactionStatus); break;

                    case ESAField.SlipNumber: response.SlipNumber = decoder.GetFieldInt(ESAField.SlipNumber); break;

                    // Ids without a dedicated property are stored as generic records, the
                    // counterpart of the GetFields loop in FillRequest.
                    default: response.SetField((int)i, decoder.GetField(i)); break;

                } // switch
            } // for

            return 0;
        }

        static List<IPEndPoint> ParseIpAddresses(string data)
        {
            List<IPEndPoint> list = null;

            if (!string.IsNullOrEmpty(data))
            {
                string[] strArrayAddresses = data.Split(new char[] { ';' });
                if ((strArrayAddresses.Length != 0) && (strArrayAddresses.Length % 2 == 0))
                {
                    for (int index = 0; index < strArrayAddresses.Length; index += 2)
                    {
                        // An empty host stops parsing, and the pairs after it are ignored.
                        if (string.IsNullOrEmpty(strArrayAddresses[index]))
                        {
                            break;
                        }
                        IPAddress address = null;
                        // A host that is not an IP literal is resolved through DNS, and its first
                        // IPv4 address is used.
                        if (!IPAddress.TryParse(strArrayAddresses[index], out address))
                        {
                            foreach (IPAddress address2 in Dns.GetHostAddresses(strArrayAddresses[index]))
                            {
                                if (address2.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    address = address2;
                                    break;
                                }
                            }
                        }
                        int port = 0;
                        if ((address != null) && (int.TryParse(strArrayAddresses[index + 1], out port) && ((port > 0) && (port <= 0xffff))))
                        {
                            IPEndPoint item = new IPEndPoint(address, port);
                            if (list == null)
                            {
                                // The list is created lazily, sized for one endpoint per host/port
                                // pair.
                                list = new List<IPEndPoint>(strArrayAddresses.Length / 2);
                            }
                            list.Add(item);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Only logs and reports success; it does not touch the WebClient or the worker thread.
        /// </summary>
        private bool CloseServiceConnection()
        {
            LogHelper.GetTrace.TraceWarning("Close Service connection...");
            return true;            
        }

        /// <summary>
        /// WebClient with a configurable request timeout, applied to every WebRequest it creates.
        /// </summary>
        private class MyWebClient : WebClient
        {
            public int Timeout { get; set; }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest w = base.GetWebRequest(uri);
                // WebRequest.Timeout is in milliseconds.
                w.Timeout = this.Timeout;
                return w;
            }

            public MyWebClient() : base()
            {
                // Process never sets Timeout, so each request uses this default regardless of the
                // maxTimeoutms passed to the constructor.
                Timeout = 3604480; // ~1 hour
            }
        }
    } // class ProcessDevice
} // namespace
