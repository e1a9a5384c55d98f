/*
 * Runs one payment request at a time against a remote service over HTTP and maps the data between
 * request packets and field decoders. Run stores the request, resets the shared state and starts a
 * worker thread on Process. Process turns the packet into XML, posts it asynchronously and polls a
 * flag every 10 ms until the completion callback or Dispose clears it. It then parses the reply
 * into an error code or a response packet and sets Status to END. Callers watch Status and Error
 * from another thread and then call GetResponse to copy the result out. The static FillRequest and
 * FillResponse copy fields between SAPacket and DecoderSA independently of that flow.
 */
using DC.Shared.Converters;
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Shared.Models;
using DualConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace DC.Shared.Process
{
    /// <summary>
    /// Holds the state of one request at a time. Status, Error, _response and _waitAsync are
    /// written by the worker thread, the web client's completion callback and the caller's thread,
    /// with no locking in this class.
    /// </summary>
    internal class ProcessDevice : IDisposable
    {
        /// <summary>
        /// Integer codes returned by the static FillRequest and FillResponse methods, not by the
        /// thread-based Run path, which reports through Error instead.
        /// </summary>
        public enum ERROR
        {
            OK = 0,
            ERR_REQUEST = 1, // The request is undefined, the request is not recognized
            ERR_DEVICE_CONNECT = 2, // Error when connecting to the device
            ERR_DEVICE_EXCHANGE = 3, // Error of data exchange with the device
        }

        /// <summary>
        /// Nothing in this class sets ACTIVE. Process moves Status from INIT to WORK and then to
        /// END, and Stop can force END at any time.
        /// </summary>
        public enum STATUS
        {
            INIT = 0,       // Execution not started
            WORK = 1,       // Executing
            ACTIVE = 2,     // Done, the response received but not issued to the application
            END = 3,        // Finished execution, response issued
        };

        /// <summary>
        /// Holds the most recent worker thread started by Run. It is never joined, so an older
        /// thread keeps running if Run is called again before it ends.
        /// </summary>
        private Thread proc;
        private SAPacket SArequest;
        private SAPacket SAresponse;
        /// <summary>
        /// Callers poll this value. END is the signal that Error is final and that GetResponse can
        /// be called.
        /// </summary>
        public STATUS Status { get; private set; }
        /// <summary>
        /// Reset to OK by Run. It is then set by Process, by GetErrorResponse through Process, or
        /// by the upload completion callback, whichever runs last.
        /// </summary>
        public DCLink.ErrCode Error { get; private set; }
        public readonly ConfigurationModel config;

        private OnShowWindowHandler _showWindowCallBack;

        /// <summary>
        /// The wait loop in Process spins while this is true. The completion callback clears it on
        /// normal completion, and Dispose clears it to force the loop out.
        /// </summary>
        private bool _waitAsync;

        /// <summary>
        /// Raw XML text of the service reply. It stays null when the upload failed or was
        /// cancelled, and Process then skips parsing.
        /// </summary>
        private string _response;
        /// <summary>
        /// Whole seconds, passed to SAConverter.SAToXml so the timeout travels inside the request
        /// XML.
        /// </summary>
        private int _timeout;

        /// <summary>
        /// Looks only at the first entry of config.Devices. An empty Devices collection would make
        /// the indexer throw rather than return false.
        /// </summary>
        public bool IsTerminal => config.Devices[0] != null;

        /// <summary>
        /// WebClient has no timeout setting of its own, so this subclass copies Timeout onto every
        /// WebRequest it creates.
        /// </summary>
        private class MyWebClient : WebClient
        {
            /// <summary>
            /// Milliseconds, since it is assigned straight to WebRequest.Timeout. Process never
            /// changes it, so every request uses this default.
            /// </summary>
            public int Timeout { get; set; } = 3604480;

            /// <summary>
            /// Runs for every request the client builds, including the one created by
            /// UploadStringAsync in Process.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri)
            {
                var w = base.GetWebRequest(uri);
                w.Timeout = Timeout;
                return w;
            }
        }

        /// <summary>
        /// Only stores settings and puts the object into the INIT state. No thread or connection is
        /// created until Run is called.
        /// </summary>
        public ProcessDevice(ConfigurationModel conf, OnShowWindowHandler showWindowCallBack, int maxTimeoutms)
        {
            _showWindowCallBack = showWindowCallBack;
            proc = null;
            config = conf;
            Status = STATUS.INIT;
            Error = DCLink.ErrCode.OK;
            SAresponse = null;
            _waitAsync = true;
            _response = null;
            // Integer division truncates toward zero, so 65000 ms becomes 65 s and any value below
            // 1000 ms becomes 0.
            _timeout = maxTimeoutms / 1000; // Convert to second
        }

        /// <summary>
        /// Releases this object without waiting for the worker thread to end. It only nudges that
        /// thread out of its wait loop.
        /// </summary>
        public void Dispose()
        {
            LogHelper.GetTrace.TraceInformation("Dispose ProcessDevice. Status: {0}", Status.ToString());
            // Makes the wait loop in Process exit on its next 10 ms check even if no reply has
            // arrived. Process then cancels the upload and finishes with an empty response.
            _waitAsync = false;   // Force stop Wait Async
            if (Status == STATUS.WORK)
            {
                // A short fixed pause that gives the worker a chance to leave the loop. It does
                // not confirm that the thread has ended.
                Thread.Sleep(50);  //  //  Wait to stop thread
            }
            //  Close connection to service 
            CloseServiceConnection();
        }

        /// <summary>
        /// This starts a new worker thread for each call. The status, error, wait flag and the
        /// previous answer are reset here, so a second call waits for its own answer.
        /// </summary>
        public void Run(SAPacket packRequest)
        {
            // Each call overwrites the request and the shared state used by any thread still
            // running from an earlier call.
            SArequest = packRequest;
            Status = STATUS.INIT;
            Error = DCLink.ErrCode.OK;
            SAresponse = null;
            _waitAsync = true;
            _response = null;
            proc = new Thread(Process);
            proc.Start();
        }

        /// <summary>
        /// Worker-thread body. The order is: build the XML, post it, wait for the callback, parse
        /// the reply, then always leave Status at END. The one exception is the early return, which
        /// sets END itself and leaves SAresponse null.
        /// </summary>
        private void Process()
        {
            Status = STATUS.WORK; // Execution progress
            // SAToXml receives the configuration and the timeout in seconds along with the packet.
            // A null or empty result is treated as a request that could not be built.
            var stringData = SAConverter.SAToXml(SArequest, config, _timeout);

            // Nothing is sent in this case. Error becomes REQUEST_ERROR, SAresponse stays null,
            // and a later GetResponse only logs that the response is null.
            if (stringData == null || stringData.Length == 0)
            {
                Error = DCLink.ErrCode.REQUEST_ERROR;
                Status = STATUS.END;
                return;
            }
            LogHelper.GetTrace.TraceWarning("Opening Service connection...");

            using (var webClient = new MyWebClient())
            {
                try
                {
                    string serviceSocket = config.ServiceIpAddres;
                    // ServiceIpAddres is used as host or host:port. A value that does not form a
                    // valid URI throws UriFormatException here, which lands in the final catch and
                    // sets CONFIG_ERROR_DEVICES.
                    Uri addr = new Uri("http://" + serviceSocket);
                    // Code page 1251 is used both to encode the uploaded XML and to decode the
                    // reply string.
                    webClient.Encoding = Encoding.GetEncoding(1251);

                    webClient.Headers[HttpRequestHeader.UserAgent] = $"{Assembly.GetExecutingAssembly().GetName().Name}, {Assembly.GetExecutingAssembly().GetName().Version}";

                    // WebName of code page 1251 is "windows-1251", so the header reads
                    // text/xml;charset=windows-1251 and matches the encoding set above.
                    webClient.Headers[HttpRequestHeader.ContentType] = "text/xml;charset=" + webClient.Encoding.WebName;
                    webClient.Headers[HttpRequestHeader.Accept] = "text/xml";

                    // The handler must be attached before the upload starts, because it is the
                    // only thing that clears _waitAsync on normal completion.
                    webClient.UploadStringCompleted += Client_UploadStringCompleted;
                    try
                    {
                        // Returns at once, and the reply arrives on another thread through
                        // Client_UploadStringCompleted. Without the loop below, Process would read
                        // _response before it was set.
                        webClient.UploadStringAsync(addr, stringData);
                        // Busy-waits in 10 ms steps. No timeout is enforced by the loop itself, so
                        // it ends only when the callback or Dispose clears the flag.
                        while (_waitAsync)
                        {
                            Thread.Sleep(10);
                        }
                        // Cancels an upload that is still pending, as when Dispose forced the loop
                        // to end. After a normal completion there is nothing left to cancel.
                        webClient.CancelAsync();
                        // The reply is parsed only if Stop has not already set END and the
                        // callback stored a result. Otherwise Error keeps whatever the callback
                        // set, or OK if nothing set it.
                        if ((Status == STATUS.WORK) && (_response != null))
                        {
                            // Card numbers, track data, PIN blocks and CVV2 are masked in the log.
                            LogHelper.GetTrace.TraceInformation(System.Text.RegularExpressions.Regex.Replace(_response, "(<field id=\"(10|12|16|40|41|42|44|47|95|97)\"[^>]*>)[^<]*", "$1***"));
                            // Error replies are recognised only by the literal substring
                            // <errorcode> somewhere in the text. Any other reply is treated as a
                            // packet.
                            if (_response.Contains("<errorcode>"))
                            {
                                Error = GetErrorResponse(_response);
                            }
                            else
                            {
                                // A parse failure here that is not an ArgumentNullException falls
                                // through to the outer catch for Exception, which sets
                                // CONFIG_ERROR_DEVICES.
                                SAresponse = (SAPacket)SAConverter.XmlToSa(_response);
                                LogHelper.GetTrace.TraceInformation(SAresponse.ReceiptData);
                                Error = DCLink.ErrCode.OK;
                            }
                        }
                    }
                    catch (ArgumentNullException ex)
                    {
                        // An ArgumentNullException raised by the upload call or by the parsing
                        // steps is reported as a connection error.
                        Error = DCLink.ErrCode.ERROR_CONNECT;
                        Status = STATUS.END;
                        LogHelper.GetTrace.TraceError(ex.Message + (ex.InnerException != null ? ": " + ex.InnerException.Message : ". "));
                    }
                }
                catch (WebException ex)
                {
                    // A WebException thrown synchronously by the setup or upload calls lands here.
                    // Errors from the asynchronous part are mapped in the completion callback
                    // instead.
                    Error = DCLink.ErrCode.ERROR_CONNECT;
                    Status = STATUS.END;
                    LogHelper.GetTrace.TraceError(ex.Message + (ex.InnerException != null ? ": " + ex.InnerException.Message : ". "));
                }
                catch (Exception ex)
                {
                    // Any other exception, including URI and XML parse failures, is reported under
                    // this configuration error code.
                    Error = DCLink.ErrCode.CONFIG_ERROR_DEVICES;
                    Status = STATUS.END;
                    LogHelper.GetTrace.TraceError(ex.Message + (ex.InnerException != null ? ": " + ex.InnerException.Message : ". "));
                }

                // Every path that reaches this point leaves a non-null SAresponse, even after an
                // error. GetResponse can then copy an empty packet rather than log a null
                // response.
                if (SAresponse == null)
                {
                    SAresponse = new SAPacket();
                }
                // Set last, after Error and SAresponse are final, because callers treat END as the
                // signal that the results can be read.
                Status = STATUS.END;
            }
        }

        /// <summary>
        /// Reads the error XML and returns the matching ErrCode. It returns SYSTEM_ERROR when the
        /// XML cannot be read or when the code is not a defined ErrCode value.
        /// </summary>
        private DCLink.ErrCode GetErrorResponse(string stringData)
        {
            DCLink.ErrCode err = DCLink.ErrCode.SYSTEM_ERROR;
            try
            {
                var serializer = new XmlSerializer(typeof(ErrorXmlFormat));
                ErrorXmlFormat response;

                // CheckCharacters is turned off so that characters invalid in XML do not stop the
                // reader before the error code is read.
                using (XmlReader reader = XmlReader.Create(new StringReader(stringData), new XmlReaderSettings() { CheckCharacters = false }))
                {
                    response = (ErrorXmlFormat)serializer.Deserialize(reader);
                }

                // Only codes that name a member of ErrCode are mapped. For example, a code with no
                // matching member leaves err at SYSTEM_ERROR, and its description is not logged.
                if (Enum.IsDefined(typeof(DCLink.ErrCode), response.ErrorCode))
                {
                    err = (DCLink.ErrCode)Enum.ToObject(typeof(DCLink.ErrCode), response.ErrorCode);
                    LogHelper.GetTrace.TraceInformation("Error: " + err.ToString() + " " + response.ErrorDescription);
                }
            }
            catch (Exception ex)
            {
                LogHelper.GetTrace.TraceError(ex.Message + (ex.InnerException != null ? ": " + ex.InnerException.Message : ". "));
            }
            return err;
        }

        /// <summary>
        /// Runs on the thread that completes the async upload, not on the worker thread. It stores
        /// either the reply text or a mapped error code for Process to act on.
        /// </summary>
        private void Client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // The reply text is stored only on success. On failure _response stays null, so
            // Process skips parsing and keeps the Error set below.
            if (e.Error == null)
            {
                _response = e.Result;
            }
            else
            {
                // The check is for the exact type. An exception of a class derived from
                // WebException, or of any other class, is only logged, and Error keeps its earlier
                // value.
                if (typeof(WebException) == e.Error.GetType())
                {
                    // Mapping by WebException status: Timeout gives TIMEOUT; ConnectFailure,
                    // ProtocolError and SendFailure give ERROR_CONNECT; RequestCanceled and
                    // UnknownError give REQUEST_ERROR. Every other status gives SYSTEM_ERROR.
                    switch ((e.Error as WebException).Status)
                    {
                        case WebExceptionStatus.Timeout:
                            Error = DCLink.ErrCode.TIMEOUT;
                            break;
                        case WebExceptionStatus.ConnectFailure:
                        case WebExceptionStatus.ProtocolError:
                        case WebExceptionStatus.SendFailure:
                            Error = DCLink.ErrCode.ERROR_CONNECT;
                            break;
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.UnknownError:
                            Error = DCLink.ErrCode.REQUEST_ERROR;
                            break;
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.PipelineFailure:
                        default:
                            Error = DCLink.ErrCode.SYSTEM_ERROR;
                            break;
                    }
                }
                LogHelper.GetTrace.TraceError(e.Error.Message);
            }

            // Cleared last, after the result or error is stored, because clearing it is what lets
            // Process leave its wait loop and read those values.
            _waitAsync = false;
        }

        /// <summary>
        /// Only changes Status. It does not end the wait loop or cancel the upload, but a reply
        /// that arrives afterwards is not parsed because Process requires Status to be WORK.
        /// </summary>
        public void Stop() => Status = STATUS.END;

        /// <summary>
        /// Copies the stored response into a packet supplied by the caller. The caller should wait
        /// for Status END, since SAresponse is null until Process finishes.
        /// </summary>
        public void GetResponse(SAPacket packet)
        {
            if (SAresponse != null && packet != null)
            {
                // CloneTo fills the caller's object, so the caller keeps its own instance and
                // SAresponse stays owned by this class.
                SAresponse.CloneTo(packet as SAPacket);
            }
            else
            {
                // Both problems can be reported at once. For example, a null packet with no
                // response logs "GetResponse. Response is null. Illegal input argument." and
                // leaves the packet untouched.
                var sb = new StringBuilder();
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
        /// Copies every property of an SAPacket into a DecoderSA. It returns 0 on success, 1 when
        /// either argument is null, and 2 when the request is not an SAPacket.
        /// </summary>
        public static int FillRequest(ISAPacket request, DecoderSA reqSA)
        {
            if (request == null || reqSA == null)
            {
                return (int)ERROR.ERR_REQUEST;
            }

            // Only the concrete SAPacket type carries the properties and extra fields read below.
            // Other ISAPacket implementations are rejected with 2.
            var req = request as SAPacket;
            if (req == null)
            {
                return 2;
            }
            reqSA.SetField(ESAField.SAF_TRX_AMOUNT, req.Amount);
            reqSA.SetField(ESAField.SAF_TRX_ADD_AMOUNT, req.AdditionalAmount);
            reqSA.SetField(ESAField.SAF_TRX_CURRENCY_CODE, req.CurrencyCode);
            reqSA.SetField(ESAField.SAF_TRX_DATE_TIME_HOST, req.DateTimeHost);
            // Integer properties use -1 to mean "not set", and such fields are skipped. String
            // properties are passed on every time, whatever their value.
            if (req.CardEntryMode != -1)
            {
                reqSA.SetField(ESAField.SAF_CARD_ENTRY_MODE, req.CardEntryMode);
            }
            if (req.PINCodingMode != -1)
            {
                reqSA.SetField(ESAField.SAF_PIN_ENTRY_MODE, req.PINCodingMode);
            }

            reqSA.SetField(ESAField.SAF_PAN, req.PAN);
            reqSA.SetField(ESAField.SAF_EXP_DATE, req.CardExpiryDate);
            reqSA.SetField(ESAField.SAF_TRACK2_DATA, req.TRACK2);
            reqSA.SetField(ESAField.SAF_AUTH_CODE, req.AuthorizationCode);
            reqSA.SetField(ESAField.SAF_RRN, req.ReferenceNumber);
            reqSA.SetField(ESAField.SAF_RESPONSE_CODE, req.ResponseCodeHost);
            reqSA.SetField(ESAField.SAF_PIN_DATA, req.PinBlock);
            reqSA.SetField(ESAField.SAF_WORK_KEY_PIN, req.PinKey);
            reqSA.SetField(ESAField.SAF_WORK_KEY_MAC, req.WorkKey);
            reqSA.SetField(ESAField.SAF_ADD_RESPONSE_DATA, req.TextResponse);
            reqSA.SetField(ESAField.SAF_TRX_ORG_DATE_TIME, req.TerminalDateTime);
            if (req.TrxID != -1)
            {
                reqSA.SetField(ESAField.SAF_TRX_ID, req.TrxID);
            }
            if (req.OperationCode != -1)
            {
                reqSA.SetField(ESAField.SAF_OPER_ID, req.OperationCode);
            }
            if (req.TerminalTrxID != -1)
            {
                reqSA.SetField(ESAField.SAF_STAN, req.TerminalTrxID);
            }
            reqSA.SetField(ESAField.SAF_TERMINAL_ID, req.TerminalID);
            reqSA.SetField(ESAField.SAF_MERCHANT_ID, req.MerchantID);
            reqSA.SetField(ESAField.SAF_SETTL_DEB_AMN, req.DebitAmount);
            reqSA.SetField(ESAField.SAF_SETTL_DEB_CNT, req.DebitCount);
            reqSA.SetField(ESAField.SAF_SETTL_CRED_AMN, req.CreditAmount);
            reqSA.SetField(ESAField.SAF_SETTL_CRED_CNT, req.CreditCount);
            if (req.OrigOperation != -1)
            {
                reqSA.SetField(ESAField.SAF_ORG_OPER_ID, req.OrigOperation);
            }
            reqSA.SetField(ESAField.SAF_MAC, req.MAC);
            if (req.Status != -1)
            {
                reqSA.SetField(ESAField.SAF_TRX_STATUS, req.Status);
            }
            reqSA.SetField(ESAField.SAF_TRACK2_DATA_MERCH, req.AdminTrack2);
            reqSA.SetField(ESAField.SAF_PIN_DATA_MERCH, req.AdminPinBlock);
            reqSA.SetField(ESAField.SAF_PAN_MERCH, req.AdminPAN);
            reqSA.SetField(ESAField.SAF_EXP_DATE_MERCH, req.AdminCardExpiryDate);
            if (req.AdminCardEntryMode != -1)
            {
                reqSA.SetField(ESAField.SAF_TRACK2_MODE, req.AdminCardEntryMode);
            }

            reqSA.SetField(ESAField.SAF_SETT_DEB_VOID_AMN, req.VoidDebitAmount);
            reqSA.SetField(ESAField.SAF_SETT_DEB_VOID_CNT, req.VoidDebitCount);
            reqSA.SetField(ESAField.SAF_SETT_CRED_VOID_AMN, req.VoidCreditAmount);
            reqSA.SetField(ESAField.SAF_SETT_CRED_VOID_CNT, req.VoidCreditCount);

            if (req.ProcessingFlag != -1)
            {
                reqSA.SetField(ESAField.SAF_PROCESSING_FLAG, req.ProcessingFlag);
            }
            if (req.HostTrxID != -1)
            {
                reqSA.SetField(ESAField.SAF_STAN_HOST, req.HostTrxID);
            }
            if (req.RecipientAddress != -1)
            {
                reqSA.SetField(ESAField.SAF_RECIPIENT_ADDRESS, req.RecipientAddress);
            }
            if (req.CardWaitTimeout != -1)
            {
                reqSA.SetField(ESAField.SAF_CARD_TIMEOUT, req.CardWaitTimeout);
            }
            if (req.CommandMode != -1)
            {
                reqSA.SetField(ESAField.SAF_CMD_MODE1, req.CommandMode);
            }
            if (req.CommandMode2 != -1)
            {
                reqSA.SetField(ESAField.SAF_CMD_MODE2, req.CommandMode2);
            }
            if (req.CommandResult != -1)
            {
                reqSA.SetField(ESAField.SAF_RESULT, req.CommandResult);
            }
            reqSA.SetField(ESAField.SAF_DEVICE_SER_NUMBER, req.DeviceSerNumber);
            reqSA.SetField(ESAField.SAF_FILE_DATA, req.FileData);
            reqSA.SetField(ESAField.SAF_FORCED_REQUEST, req.CashierRequest);
            reqSA.SetField(ESAField.SAF_FORCED_RESPONSE, req.CashierResponse);

            reqSA.SetField(ESAField.SAF_ACCOUNT_TYPE, req.AccountType);
            reqSA.SetField(ESAField.SAF_COMMODITY_CODE, req.CommodityCode);
            reqSA.SetField(ESAField.SAF_PAYMENT_DETAILS, req.PaymentDetails);
            reqSA.SetField(ESAField.SAF_PROVIDER_CODE, req.ProviderCode);
            reqSA.SetField(ESAField.SAF_ID_ACQUIRER, req.Acquirer);
            reqSA.SetField(ESAField.SAF_ADDITIONAL_TRX_DATA, req.AdditionalData);
            reqSA.SetField(ESAField.SAF_RECEIPT_DATA, req.ReceiptData);
            reqSA.SetField(ESAField.SAF_RESULT_FILE, req.ResultFile);
            reqSA.SetField(ESAField.SAF_REPORT_FILE, req.ReportFile);
            reqSA.SetField(ESAField.SAF_MODELNO, req.ModelNo);
            reqSA.SetField(ESAField.SAF_FILE_NAME, req.FileName);
            reqSA.SetField(ESAField.SAF_CVV2_DATA, req.CVV2);
            reqSA.SetField(ESAField.SAF_AMOUNT_FEE, req.AmountFee);
            reqSA.SetField(ESAField.SAF_TERMINAL_OUT_ID, req.TerminalOutID);
            reqSA.SetField(ESAField.SAF_MESSAGE, req.MessageED);

            // Extra fields stored by id are written after the named ones. A record whose id
            // matches a field already set here therefore replaces that value.
            foreach (SARecord item in req.GetFields())
            {
                reqSA.SetField((ESAField)item.id, item.value);
            }
            // These three fields are written after the extra records, so a set value here wins
            // over a record with the same id.
            if (req.TermResponseStatus != -1)
            {
                reqSA.SetField(ESAField.SAF_TERM_RESPONSE_STATUS, req.TermResponseStatus);
            }
            if (req.TransactionStatus != -1)
            {
                reqSA.SetField(ESAField.SAF_TRANSACTION_STATUS, req.TransactionStatus);
            }
            if (req.SlipNumber != -1)
            {
                reqSA.SetField(ESAField.SAF_SLIP_NUMBER, req.SlipNumber);
            }

            return (int)ERROR.OK;
        }

        /// <summary>
        /// Copies the non-empty fields of a DecoderSA into a response packet and returns 0. It
        /// returns 1 for null arguments and 2 when the response is not an SAPacket.
        /// </summary>
        public static int FillResponse(ISAPacket response, DecoderSA decoder)
        {
            if (response == null || decoder == null)
            {
                return (int)ERROR.ERR_REQUEST;
            }

            // The pattern variable only serves as the type check. The assignments below go through
            // the ISAPacket interface.
            if (!(response is SAPacket resp))
            {
                return 2;
            }
            // Walks the enum values as integers from SAF_TRX_AMOUNT up to 108 inclusive. Any value
            // in that range without a case below is read and then dropped.
            for (ESAField field = ESAField.SAF_TRX_AMOUNT; (int)field < 109; field++)
            {
                string value = decoder.GetField(field);
                // Null or empty values are skipped, so properties already set on the response are
                // kept rather than cleared.
                if (!string.IsNullOrEmpty(value))
                {
                    switch (field)
                    {
                        case ESAField.SAF_TRX_AMOUNT:
                            response.Amount = value;
                            break;
                        case ESAField.SAF_TRX_ADD_AMOUNT:
                            response.AdditionalAmount = value;
                            break;
                        case ESAField.SAF_TRX_CURRENCY_CODE:
                            response.CurrencyCode = value;
                            break;
                        case ESAField.SAF_TRX_DATE_TIME_HOST:
                            response.DateTimeHost = value;
                            break;
                        case ESAField.SAF_CARD_ENTRY_MODE:
                            // Integer properties are read again through GetFieldInt rather than
                            // parsed from value. How text that is not a number is converted
                            // depends on the decoder.
                            response.CardEntryMode = decoder.GetFieldInt(ESAField.SAF_CARD_ENTRY_MODE);
                            break;
                        case ESAField.SAF_PIN_ENTRY_MODE:
                            response.PINCodingMode = decoder.GetFieldInt(ESAField.SAF_PIN_ENTRY_MODE);
                            break;
                        case ESAField.SAF_PAN:
                            response.PAN = value;
                            break;
                        case ESAField.SAF_EXP_DATE:
                            response.CardExpiryDate = value;
                            break;
                        case ESAField.SAF_TRACK2_DATA:
                            response.TRACK2 = value;
                            break;
                        case ESAField.SAF_AUTH_CODE:
                            response.AuthorizationCode = value;
                            break;
                        case ESAField.SAF_RRN:
                            response.ReferenceNumber = value;
                            break;
                        case ESAField.SAF_RESPONSE_CODE:
                            response.ResponseCodeHost = value;
                            break;
                        case ESAField.SAF_PIN_DATA:
                            response.PinBlock = value;
                            break;
                        case ESAField.SAF_WORK_KEY_PIN:
                            response.PinKey = value;
                            break;
                        case ESAField.SAF_WORK_KEY_MAC:
                            response.WorkKey = value;
                            break;
                        case ESAField.SAF_ADD_RESPONSE_DATA:
                            response.TextResponse = value;
                            break;
                        case ESAField.SAF_TRX_ORG_DATE_TIME:
                            response.TerminalDateTime = value;
                            break;
                        case ESAField.SAF_TRX_ID:
                            response.TrxID = decoder.GetFieldInt(ESAField.SAF_TRX_ID);
                            break;
                        case ESAField.SAF_OPER_ID:
                            response.OperationCode = decoder.GetFieldInt(ESAField.SAF_OPER_ID);
                            break;
                        case ESAField.SAF_STAN:
                            response.TerminalTrxID = decoder.GetFieldInt(ESAField.SAF_STAN);
                            break;
                        case ESAField.SAF_TERMINAL_ID:
                            response.TerminalID = value;
                            break;
                        case ESAField.SAF_MERCHANT_ID:
                            response.MerchantID = value;
                            break;
                        case ESAField.SAF_SETTL_DEB_AMN:
                            response.DebitAmount = value;
                            break;
                        case ESAField.SAF_SETTL_DEB_CNT:
                            response.DebitCount = value;
                            break;
                        case ESAField.SAF_SETTL_CRED_AMN:
                            response.CreditAmount = value;
                            break;
                        case ESAField.SAF_SETTL_CRED_CNT:
                            response.CreditCount = value;
                            break;
                        case ESAField.SAF_ORG_OPER_ID:
                            response.OrigOperation = decoder.GetFieldInt(ESAField.SAF_ORG_OPER_ID);
                            break;
                        case ESAField.SAF_MAC:
                            response.MAC = value;
                            break;
                        case ESAField.SAF_TRX_STATUS:
                            response.Status = decoder.GetFieldInt(ESAField.SAF_TRX_STATUS);
                            break;
                        case ESAField.SAF_TRACK2_DATA_MERCH:
                            response.AdminTrack2 = value;
                            break;
                        case ESAField.SAF_PIN_DATA_MERCH:
                            response.AdminPinBlock = value;
                            break;
                        case ESAField.SAF_PAN_MERCH:
                            response.AdminPAN = value;
                            break;
                        case ESAField.SAF_EXP_DATE_MERCH:
                            response.AdminCardExpiryDate = value;
                            break;
                        case ESAField.SAF_TRACK2_MODE:
                            response.AdminCardEntryMode = decoder.GetFieldInt(ESAField.SAF_TRACK2_MODE);
                            break;
                        case ESAField.SAF_SETT_DEB_VOID_AMN:
                            response.VoidDebitAmount = value;
                            break;
                        case ESAField.SAF_SETT_DEB_VOID_CNT:
                            response.VoidDebitCount = value;
                            break;
                        case ESAField.SAF_SETT_CRED_VOID_AMN:
                            response.VoidCreditAmount = value;
                            break;
                        case ESAField.SAF_SETT_CRED_VOID_CNT:
                            response.VoidCreditCount = value;
                            break;
                        case ESAField.SAF_PROCESSING_FLAG:
                            response.ProcessingFlag = decoder.GetFieldInt(ESAField.SAF_PROCESSING_FLAG);
                            break;
                        case ESAField.SAF_STAN_HOST:
                            response.HostTrxID = decoder.GetFieldInt(ESAField.SAF_STAN_HOST);
                            break;
                        case ESAField.SAF_RECIPIENT_ADDRESS:
                            response.RecipientAddress = decoder.GetFieldInt(ESAField.SAF_RECIPIENT_ADDRESS);
                            break;
                        case ESAField.SAF_CARD_TIMEOUT:
                            response.CardWaitTimeout = decoder.GetFieldInt(ESAField.SAF_CARD_TIMEOUT);
                            break;
                        case ESAField.SAF_DEVICE_SER_NUMBER:
                            response.DeviceSerNumber = value;
                            break;
                        case ESAField.SAF_CMD_MODE1:
                            response.CommandMode = decoder.GetFieldInt(ESAField.SAF_CMD_MODE1);
                            break;
                        case ESAField.SAF_CMD_MODE2:
                            response.CommandMode2 = decoder.GetFieldInt(ESAField.SAF_CMD_MODE2);
                            break;
                        case ESAField.SAF_RESULT:
                            response.CommandResult = decoder.GetFieldInt(ESAField.SAF_RESULT);
                            break;
                        case ESAField.SAF_FILE_DATA:
                            // This case reads the field a second time instead of using value, with
                            // the same result for a non-empty field.
                            response.FileData = decoder.GetField(ESAField.SAF_FILE_DATA);
                            break;
                        case ESAField.SAF_FORCED_REQUEST:
                            response.CashierRequest = value;
                            break;
                        case ESAField.SAF_FORCED_RESPONSE:
                            response.CashierResponse = value;
                            break;

                        case ESAField.SAF_ACCOUNT_TYPE:
                            response.AccountType = value;
                            break;
                        case ESAField.SAF_COMMODITY_CODE:
                            response.CommodityCode = value;
                            break;
                        case ESAField.SAF_PAYMENT_DETAILS:
                            response.PaymentDetails = value;
                            break;
                        case ESAField.SAF_PROVIDER_CODE:
                            response.ProviderCode = value;
                            break;
                        case ESAField.SAF_ID_ACQUIRER:
                            response.Acquirer = value;
                            break;
                        case ESAField.SAF_ADDITIONAL_TRX_DATA:
                            response.AdditionalData = value;
                            break;
                        case ESAField.SAF_RECEIPT_DATA:
                            response.ReceiptData = value;
                            break;
                        case ESAField.SAF_MODELNO:
                            response.ModelNo = value;
                            break;
                        case ESAField.SAF_MESSAGE:
                            response.MessageED = value;
                            break;
                        // Fill normal values
                        case ESAField.SAF_02_NOT_USED:
                            // Fields without a named property on the packet go into its store of
                            // extra fields by numeric id. These are the same records that
                            // FillRequest reads back through GetFields.
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_03_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_SETTL_CURRENCY_CODE:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_SETTL_DATE_TIME:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_20_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_22_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_HOST_TERMINAL_ID:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_BATCH:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_35_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_HOST_ID:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_38_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_TRACK1_DATA:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_45_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        // CVV2, FileName, ResultFile, ReportFile, AmountFee and TerminalOutID have
                        // named properties, so they are set directly even though they sit among
                        // the id-stored fields.
                        case ESAField.SAF_CVV2_DATA:
                            response.CVV2 = value;
                            break;
                        case ESAField.SAF_CRYPT_ALG:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_CARD_SEQ_NUMBER:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_58_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_CRYPT_DATA:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_FILE_NAME:
                            response.FileName = value;
                            break;
                        case ESAField.SAF_FILE_ID:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_DEVICE_TYPE:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_CMD_MODE3:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_DATA_LENGTH:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_DATA_MD5:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_RANDOM:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_DATA_TYPE:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_FILE_DATE_TIME:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_MKEY_ID:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_EMV_FLAG:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_DEVICE_PHIS_NUMBER:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_LOG_FILE_CMD:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_RESULT_FILE:
                            response.ResultFile = value;
                            break;
                        case ESAField.SAF_REPORT_FILE:
                            response.ReportFile = value;
                            break;
                        case ESAField.SAF_PULSAR_TAGS:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_AMOUNT_FEE:
                            response.AmountFee = value;
                            break;
                        case ESAField.SAF_TERMINAL_OUT_ID:
                            response.TerminalOutID = value;
                            break;
                        case ESAField.SAF_CURRENT_TIME:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_NEW_PIN_DATA:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_PROCESSING_STEP:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_TRACK3_DATA:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_98_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_99_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_100_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_101_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_102_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_103_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_104_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_105_NOT_USED:
                            response.SetField((int)field, value);
                            break;
                        case ESAField.SAF_TERM_RESPONSE_STATUS:
                            response.TermResponseStatus = decoder.GetFieldInt(ESAField.SAF_TERM_RESPONSE_STATUS);
                            break;
                        case ESAField.SAF_TRANSACTION_STATUS:
                            response.TransactionStatus = decoder.GetFieldInt(ESAField.SAF_TRANSACTION_STATUS);
                            break;
                        case ESAField.SAF_SLIP_NUMBER:
                            response.SlipNumber = decoder.GetFieldInt(ESAField.SAF_SLIP_NUMBER);
                            break;
                    }
                }
            }
            // Always reports success once the argument checks pass, even when no field had a
            // value.
            return (int)ERROR.OK;
        }

        /// <summary>
        /// Parses "host;port;host;port..." into endpoints and returns null when the input is empty
        /// or yields no valid endpoint.
        /// </summary>
        private static List<IPEndPoint> ParseIpAddresses(string data)
        {
            List<IPEndPoint> result = null;

            if (!string.IsNullOrEmpty(data))
            {
                string[] splittedData = data.Split(new char[] { ';' });
                // An odd number of parts rejects the whole string. For example, "a;1;" splits into
                // three parts because of the trailing separator and returns null.
                if (splittedData.Length > 0 && splittedData.Length % 2 == 0)
                {
                    // Walks the parts in host and port pairs and stops at the first empty host. In
                    // "h1;80;;90;h2;81" only h1 is considered.
                    for (int i = 0; i < splittedData.Length && !string.IsNullOrEmpty(splittedData[i]); i += 2)
                    {
                        IPAddress ipAddr = null;
                        // A host that is not an IP literal is resolved through DNS, and the first
                        // IPv4 address is taken. If it has no IPv4 address, ipAddr stays null and
                        // the pair is skipped.
                        if (!IPAddress.TryParse(splittedData[i], out ipAddr))
                        {
                            foreach (IPAddress addr in Dns.GetHostAddresses(splittedData[i]))
                            {
                                if (addr.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddr = addr;
                                    break;
                                }
                            }
                        }

                        if (ipAddr != null)
                        {
                            int port;
                            // The port must parse as an integer from 1 to 65535. A pair such as
                            // "h;0" or "h;70000" is skipped without failing the rest of the list.
                            if (int.TryParse(splittedData[i + 1], out port) && port > 0 && port <= UInt16.MaxValue)
                            {
                                IPEndPoint endPoint = new IPEndPoint(ipAddr, port);
                                // The list is created on the first valid endpoint, so a string
                                // with no valid pair returns null rather than an empty list. Its
                                // capacity is the number of pairs.
                                if (result == null)
                                {
                                    result = new List<IPEndPoint>(splittedData.Length / 2);
                                }
                                result.Add(endPoint);
                            }

                        }
                    }
                }
            }
            // Returns null or a list with at least one endpoint, in the order the pairs appear in
            // the input.
            return result;
        }

        /// <summary>
        /// Only writes a log entry and returns true. No connection object is held between calls,
        /// since each Process call disposes its own web client.
        /// </summary>
        private bool CloseServiceConnection()
        {
            LogHelper.GetTrace.TraceWarning("Close Service connection...");
            return true;
        }
    }
}
