/*
 * Shows a dialog for a device request and turns the user's answer into a response packet. Process
 * either hands the request to a show-window callback or, without one, sends an XML request over
 * TCP to a GUI endpoint and polls for an XML reply, mapping answer codes onto result codes. Start
 * runs this on a worker thread. ProcessGuiThread rebuilds the packet from a decoder, calls
 * Process, encodes the answer and writes it through the transport set by setTransport, then
 * reports the write status to the result callback. The volatile flag conditionProcessGuiThread
 * lets a later Start stop the polling and the send of an earlier run.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace DualConnector
{
    class ProcessGui
    {
        private const string NameNodeRequest = "request";
        private const string NameNodeResponse = "response";
        private const string NameNodeType = "type";
        private const string NameNodeData = "data";
        private const string NameNodeAData = "adata";
        private const string NameNodeTimeout = "timeout";
        private OnShowWindowHandler _showWindowCallBack;
        private OnResultHandler _resultHandler;

        private Thread processGuiThread;
        /// <summary>
        /// Set true by the worker before it calls Process and cleared by Start to stop a running
        /// worker. Both the TCP poll loop and the final send check it.
        /// </summary>
        private volatile bool conditionProcessGuiThread;
        private IPEndPoint ipAddressGUI;
        public TransportSA.Error error { get; set; }
        private TransportSA tranSA;

        public delegate void OnResultHandler(TransportSA.Error error);

        public ProcessGui(IPEndPoint endPoint, OnShowWindowHandler windowCallBack, OnResultHandler resultCallBack)
        {
            ipAddressGUI = endPoint;
            _showWindowCallBack = windowCallBack;
            tranSA = null;
            _resultHandler = resultCallBack;
        }

        public void Process(SAPacket request, out SAPacket response)
        {
            // The response echoes the request's identifiers and starts as UsrEscape, which is what
            // the caller gets on any return before a reply is parsed.
            response = new SAPacket
                           {
                               OperationCode = request.OperationCode,
                               TerminalTrxID = request.TerminalTrxID,
                               TerminalID = request.TerminalID,
                               CommandMode = request.CommandMode,
                               CommandResult = (int) SAConsts.ResultCode.UsrEscape
            };

            if (ipAddressGUI == null && _showWindowCallBack == null)
            {
                Helpers.LogHelper.GetTrace.TraceError("The dialog box cannot be displayed. IPADDR is empty, ShowCallback is Null");
                return;
            }
            
            int CommandMode = request.CommandMode;
            // Modes below 1, zero included, are sent as 1.
            if (CommandMode < 1)
                CommandMode = 1;

            try
            {
                // The callback takes precedence over the TCP endpoint. It may replace the
                // response, but a replacement that is not an SAPacket is ignored.
                if (_showWindowCallBack != null)
                {
                    ISAPacket isa = response;
                    _showWindowCallBack.Invoke(request, ref isa);
                    SAPacket rPacket = isa as SAPacket;
                    if (rPacket != null)
                        response = rPacket;
                    return;
                }

                // Builds request with type, data, optional adata and timeout children. The adata
                // element is added only when CashierResponse is not empty.
                XmlDocument doc = new XmlDocument();
                XmlNode request_node = doc.CreateElement(NameNodeRequest);
                doc.AppendChild(request_node);

                XmlNode type = doc.CreateElement(NameNodeType);
                type.InnerText = CommandMode.ToString();
                request_node.AppendChild(type);
                XmlNode data = doc.CreateElement(NameNodeData);
                data.InnerText = request.CashierRequest;
                request_node.AppendChild(data);

                if (!String.IsNullOrEmpty(request.CashierResponse))
                {
                    XmlNode adata = doc.CreateElement(NameNodeAData);
                    adata.InnerText = request.CashierResponse;
                    request_node.AppendChild(adata);
                }
                
                XmlNode timeout = doc.CreateElement(NameNodeTimeout);
                // A negative wait timeout is sent as 30. Zero and positive values are sent
                // unchanged.
                timeout.InnerText = request.CardWaitTimeout >= 0 ? request.CardWaitTimeout.ToString() : "30";
                request_node.AppendChild(timeout);

                // The XML is sent as code page 1251 bytes with no length prefix or terminator.
                byte[] inb = Encoding.GetEncoding(1251).GetBytes(doc.InnerXml);

                TcpClient tcpc = new TcpClient();
                tcpc.Connect(ipAddressGUI);

                NetworkStream stream = tcpc.GetStream();
                stream.Write(inb, 0, inb.Length);

                // Polls every 100 ms until a reply arrives, the socket dies or the flag is
                // cleared. The flag starts false and only ProcessGuiThread sets it, so a direct
                // call made while it is false skips the loop and returns UsrEscape.
                while (IP.IsSocketLive(tcpc) && conditionProcessGuiThread)
                {
                    if (tcpc.Available > 0)
                    {
                        XmlDocument respDoc = new XmlDocument();
                        respDoc.XmlResolver = null;

                        // Each path through this block ends in break, so only the first reply is
                        // handled.
                        respDoc.Load(stream);
                        XmlNode root = respDoc.SelectSingleNode(NameNodeResponse);
                        if (root != null && !String.IsNullOrEmpty(root.InnerText))
                        {
                            data = root.SelectSingleNode(NameNodeData);
                            if (data != null && !String.IsNullOrEmpty(data.InnerText))
                            {
                                response.CashierRequest = data.InnerText;
                            }

                            XmlNode resp = root.SelectSingleNode(NameNodeAData);
                            if (resp != null && !String.IsNullOrEmpty(resp.InnerText))
                            {
                                response.CashierResponse = resp.InnerText;
                            }
                        }

                        // Any reply counts as Success unless its data turns out to be one of the
                        // codes below.
                        response.CommandResult = (int) SAConsts.ResultCode.Success;

                        int selectWindowsResult;
                        // Missing or non-numeric data ends the exchange with Success and the text
                        // kept as is.
                        if (!int.TryParse(response.CashierRequest, out selectWindowsResult))
                            break;

                        // 16 gives Error, 32 Confirmed and 64 UsrEscape, each resetting
                        // CashierRequest to "0". Any other number stays Success with the value
                        // kept, so 3 returns Success with "3".
                        switch (selectWindowsResult)
                        {
                            case 16:
                                response.CommandResult = (int) SAConsts.ResultCode.Error;
                                response.CashierRequest = "0";
                                break;
                            case 32:
                                response.CommandResult = (int) SAConsts.ResultCode.Confirmed;
                                response.CashierRequest = "0";
                                break;
                            case 64:
                                response.CommandResult = (int) SAConsts.ResultCode.UsrEscape;
                                response.CashierRequest = "0";
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                    Thread.Sleep(100);
                }
                tcpc.Close();
            }
            catch (Exception e)
            {
                // Connection and parse failures are only logged, and the response keeps whatever
                // was set before the exception.
                Helpers.LogHelper.GetTrace.TraceError("Exchange GUI error:{0}", e.Message);
            }
        }

        public void setTransport(TransportSA transport)
        {
            tranSA = transport;
        }

        private void ProcessGuiThread(object OinSA)
        {
            // Without a transport from setTransport the worker does nothing, and no result
            // callback fires.
            if (tranSA != null)
            {
                conditionProcessGuiThread = true;
                DecoderSA inSA = OinSA as DecoderSA;
                DecoderSA outSA = new DecoderSA();
                SAPacket incomingPacket = new SAPacket();

                ProcessDevice.FillResponse(incomingPacket, inSA);

                SAPacket response;
                Process(incomingPacket, out response);

                // Skipped when Start cleared the flag while Process ran, so a stopped run writes
                // and reports nothing.
                if (conditionProcessGuiThread)
                {
                    ProcessDevice.FillRequest(response, outSA);

                    outSA.TraceFields();

                    byte[] m;
                    outSA.MakeBody(out m);

                    byte[] tb;
                    // The encoded body is wrapped in a transport packet. The write status is
                    // stored in error and then passed to the result callback.
                    TransportSA.GetTransportPacket(m, out tb);

                    error = tranSA.WritePacket(tb);
                    if (_resultHandler != null)
                    {
                        _resultHandler(error);
                    }
                }
            }
        }

        public void Start(DecoderSA resSA)
        {
            // Stops any earlier worker first. Clearing the flag ends its poll loop within about
            // 100 ms, and Join waits until that worker has finished before a new one starts.
            if (processGuiThread != null)
            {
                conditionProcessGuiThread = false;
                processGuiThread.Join();
            }
            processGuiThread = new Thread(ProcessGuiThread);
            // The worker gets a new DecoderSA built from resSA rather than resSA itself.
            processGuiThread.Start(new DecoderSA(resSA));
        }
    }
}
