/*
 * Runs a TCP listener that receives XML requests, shows a dialog for each one and writes the
 * user's answer back as XML on the same connection. Init loads the configuration from an XML file
 * beside the assembly and must succeed before Run, which starts the listener and a Process thread.
 * Process polls for pending connections and hands each one to its own Worker thread, which accepts
 * it, runs MakeTransaction and restores the tray icon. MakeTransaction reads bytes for a fixed
 * window, parses the request, dispatches on its type to the Show methods that drive the shared
 * dialog, and builds the response. Stop only raises a flag that the polling loops check.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using static RALNEZO.PosGui.Errors;

namespace RALNEZO.PosGui
{
    internal class Core
    {
        /// <summary>
        /// Lifecycle of the core. Init moves it from NoInit to Off when the configuration parses,
        /// and Run refuses to start unless it is Off.
        /// </summary>
        public enum State
        {
            NoInit = 0,
            Off,
            Wait,
            Active,
            Error
        }

        private State _currentState;
        /// <summary>
        /// Written by Stop on the caller's thread and read by the Process loop, ReadSocket and
        /// MakeTransaction on worker threads. Because it is volatile, each loop sees the change on
        /// its next check instead of a cached value.
        /// </summary>
        private volatile bool _needStops;
        /// <summary>Set by a worker once its accept has returned.</summary>
        private readonly AutoResetEvent _accepted = new AutoResetEvent(false);
        /// <summary>
        /// Loaded by Init. Run and MakeTransaction read the listen address, read timeout and code
        /// page from it, so neither may run before a successful Init.
        /// </summary>
        private Parameters _cnf;
        /// <summary>
        /// Tray form used for the listen address, the dialog location and icon changes. It stays
        /// null when the parameterless constructor is used.
        /// </summary>
        private TrayForm _parentForm;
        /// <summary>
        /// One dialog shared by every connection. The Route wrappers and CloseBox all act on this
        /// instance.
        /// </summary>
        private DialogMessageBox _dlg;

        /// <summary>
        /// Chains to the parameterless constructor first, so the state, flag and dialog exist
        /// before the form is stored.
        /// </summary>
        public Core(TrayForm parentform) : this()
        {
            _parentForm = parentform;
        }

        public Core()
        {
            _currentState = State.NoInit;
            _needStops = false;
            _dlg = new DialogMessageBox();
        }

        /// <summary>
        /// Loads the configuration, prepares the dialog and returns the parse result. Example: an
        /// assembly at ...\bin\Tool.exe reads ...\bin\Tool.xml. On any error the state stays
        /// NoInit, so a later Run returns InvalidRunningState.
        /// </summary>
        public Err Init()
        {
            var name = Assembly.GetExecutingAssembly().Location;
            var fName = Path.Combine(Path.GetDirectoryName(name),
                Path.GetFileNameWithoutExtension(name) + ".xml");
            _cnf = new Parameters();
            var err = _cnf.Parse(fName);

            if (err != Err.Ok)
            {
                Trace.TraceError("Error {0} parse config file {1}", err.ToString(), fName);
            }
            if (err == Err.Ok)
            {
                _currentState = State.Off;
                _parentForm.strListenAddress = _cnf.ListenAddress.ToString();
                _dlg.SetSettings(_cnf);
            }
            // The saved dialog position is applied even when the configuration failed to parse. A
            // -1 in either coordinate means no position was saved, which matches what
            // getDlgLocation returns.
            if (_parentForm != null && _dlg != null)
            {
                var loc = _parentForm.dlgLoc;
                if (loc.X != -1 && loc.Y != -1)
                {
                    _dlg.Top = loc.Y;
                    _dlg.Left = loc.X;
                }
            }
            return err;
        }

        /// <summary>
        /// Starts listening and returns at once; connections are served on the Process thread and
        /// its workers. A failure to create or start the listener, such as the port already being
        /// taken, is logged and reported as OpenPort.
        /// </summary>
        public Err Run()
        {
            if (_currentState != State.Off)
                return Err.InvalidRunningState;
            try
            {
                var listener = new TcpListener(_cnf.ListenAddress);
                listener.Start();
                var workerThread = new Thread(Process);
                // The listener is handed to the thread as its argument. From here Process owns it
                // and stops it when its loop ends.
                workerThread.Start(listener);
                _parentForm.ModifyIcon(TrayForm.Icons.Listen);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                return Err.OpenPort;
            }
            return Err.Ok;
        }

        /// <summary>
        /// Handles one connection from accept to close, then puts the tray icon back to the
        /// listening state. A worker still waiting in accept when the listener stops just ends.
        /// </summary>
        private void Worker(object oListener)
        {
            TcpClient client;
            try
            {
                client = (oListener as TcpListener).AcceptTcpClient();
            }
            catch (SocketException)
            {
                return;
            }
            finally
            {
                // Set in finally so the Process loop is released whether accept succeeded or
                // threw. Without it, Process would block on WaitOne after a failed accept.
                _accepted.Set();
            }
            // Runs on this worker thread, so a slow dialog holds up only this connection while
            // Process keeps taking others.
            MakeTransaction(client);
            _parentForm.ModifyIcon(TrayForm.Icons.Listen);
        }

        /// <summary>
        /// Polling accept loop that runs on its own thread until Stop sets the flag. Pending is
        /// checked every 10 ms instead of blocking in accept, so the flag is seen within about that
        /// interval. Exceptions inside the loop are logged and the loop continues.
        /// </summary>
        private void Process(object oListener)
        {
            TcpListener listener = oListener as TcpListener;
            if (listener != null)
            {
                while (!_needStops)
                {
                    try
                    {
                        if (listener.Pending())
                        {
                            // Each pending connection gets a new Worker thread. That thread calls
                            // AcceptTcpClient, and the loop waits until it has, so one connection
                            // gets one worker.
                            threadWorker = new Thread(Worker);
                            threadWorker.Start(oListener);
                            // The release comes as soon as accept returns, not when the
                            // transaction ends. Several workers can therefore be inside
                            // MakeTransaction at the same time, all using the one shared dialog.
                            _accepted.WaitOne();
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(e.ToString());
                    }
                }
                // Reached once Stop has set the flag. The listener is closed on this thread, which
                // owns it.
                listener.Stop();
            }
        }

        /// <summary>
        /// Only raises the flag and returns Ok at once, without changing the state. The listener
        /// stops when Process next checks the flag, and a read in progress ends on its next loop
        /// pass.
        /// </summary>
        public Err Stop()
        {
            _needStops = true;
            return Err.Ok;
        }
        /// <summary>
        /// Holds the most recently started worker; each new connection overwrites it.
        /// </summary>
        System.Threading.Thread threadWorker;

        /// <summary>
        /// Returns the dialog's position for saving, or (-1, -1) when the dialog was not moved,
        /// which Init treats as no saved position.
        /// </summary>
        public Point getDlgLocation()
        {
            var loc = new Point(-1, -1);
            if (_dlg != null && _dlg.isMoved)
            {
                loc.X = _dlg.Left;
                loc.Y = _dlg.Top;
            }
            return loc;
        }

        /// <summary>
        /// Serves one accepted connection: it reads the request, shows the dialog, sends the answer
        /// and closes the socket. The request is a request element with children uid, type, data,
        /// timeout and adata. The answer is a response element that copies back type and uid,
        /// carries the dialog result in data, and adds adata when there is extra text.
        /// </summary>
        private void MakeTransaction(TcpClient client)
        {
            if (_dlg != null)
            {
                // Called before reading, so each new connection starts by stopping whatever the
                // shared dialog is doing.
                _dlg.Stop();
            }

            if (IsSocketLive(client))
            {
                // Collects whatever bytes arrive within ReadTimeoutms. A result of zero means
                // nothing arrived, and the connection is then closed without an answer.
                var result = ReadSocket(client, _cnf.ReadTimeoutms, out byte[] buffer);
                if (result > 0 && !_needStops)
                {
                    try
                    {
                        // Default result when the request lacks request, type or data. It is still
                        // sent back in the answer's data element.
                        var retDlgResult = 1;
                        string resultData = null;
                        XmlNode uidNode = null;
                        XmlNode typeNode = null;
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // named in the received text.
                        doc.XmlResolver = null;
                        // The same configured code page is used here for decoding and later for
                        // encoding the answer.
                        var strMessage = Encoding.GetEncoding(_cnf.CodePage).GetString(buffer);
                        doc.LoadXml(strMessage);

                        var node = doc.SelectSingleNode("request");
                        if (node != null && !string.IsNullOrEmpty(node.InnerText))
                        {
                            uidNode = node.SelectSingleNode("uid");
                            typeNode = node.SelectSingleNode("type");
                            if (typeNode != null && !string.IsNullOrEmpty(typeNode.InnerText))
                            {
                                // Default dialog timeout in seconds. int.TryParse writes 0 on
                                // failure, so a non-numeric timeout element yields 0, not 10.
                                int timeout = 10; //сек
                                var dataNode = node.SelectSingleNode("data");
                                var tNode = node.SelectSingleNode("timeout");
                                if (tNode != null && !string.IsNullOrEmpty(tNode.InnerText))
                                {
                                    int.TryParse(tNode.InnerText, out timeout);
                                }

                                // A non-empty data element is required. The request's adata, if
                                // present, is passed in and may be replaced with the dialog's
                                // extra output.
                                if (dataNode != null && !string.IsNullOrEmpty(dataNode.InnerText))
                                {
                                    var adataNode = node.SelectSingleNode("adata");
                                    if (adataNode != null)
                                    {
                                        resultData = adataNode.InnerText;
                                    }
                                    retDlgResult = ShowMessage(typeNode.InnerText, dataNode.InnerText, ref resultData,
                                        timeout);
                                }
                                else if (typeNode.InnerText.Equals("7"))
                                {
                                    // Type "7" is the only text accepted without data, and the
                                    // data text, possibly empty, is still passed on. The
                                    // comparison is textual, so "07" does not match here even
                                    // though ShowMessage would parse it as 7.
                                    retDlgResult = ShowMessage(typeNode.InnerText, dataNode != null ? dataNode.InnerText : null, ref resultData,
                                        timeout);
                                }
                                else
                                {
                                    Trace.TraceError("No found node <data>");
                                }
                            }
                            else
                            {
                                Trace.TraceError("No found node <{0}>", "type");
                            }
                        }
                        else
                        {
                            Trace.TraceError("No found node <request>");
                        }

                        // An answer is written for every outcome except Close; for Close the
                        // connection is closed without one.
                        if (retDlgResult != (int)DialogMessageBox.DlgRetVal.Close)
                        {
                            // Example: uid 12, type 3 and a dialog result of 0 with no extra text
                            // produce
                            // <response><type>3</type><uid>12</uid><data>0</data></response>. The
                            // element order follows the append order below.
                            XmlDocument xmlAnswer = new XmlDocument();
                            var nodeResponse = xmlAnswer.CreateElement("response");
                            xmlAnswer.AppendChild(nodeResponse);

                            if (typeNode != null)
                            {
                                var typeEl = xmlAnswer.CreateElement("type");
                                typeEl.InnerText = typeNode.InnerText;
                                nodeResponse.AppendChild(typeEl);
                            }

                            if (uidNode != null)
                            {
                                var uidAnswer = xmlAnswer.CreateElement("uid");
                                uidAnswer.InnerText = uidNode.InnerText;
                                nodeResponse.AppendChild(uidAnswer);
                            }
                            var dataNodeAnswer = xmlAnswer.CreateElement("data");
                            dataNodeAnswer.InnerText = retDlgResult.ToString();
                            nodeResponse.AppendChild(dataNodeAnswer);

                            // Empty extra text is left out instead of being sent as an empty adata
                            // element.
                            if (!string.IsNullOrEmpty(resultData))
                            {
                                var adataNodeAnswer = xmlAnswer.CreateElement("adata");
                                adataNodeAnswer.InnerText = resultData;
                                nodeResponse.AppendChild(adataNodeAnswer);
                            }

                            // InnerXml gives only the element markup, with no XML declaration,
                            // before it is encoded.
                            var strAnswer = Encoding.GetEncoding(_cnf.CodePage).GetBytes(xmlAnswer.InnerXml);
                            client.GetStream().Write(strAnswer, 0, strAnswer.Length);
                        }
                        else
                        {
                            Trace.TraceError("Close conection");
                        }
                    }
                    catch (Exception e)
                    {
                        // A malformed XML body ends here: nothing is sent and the connection is
                        // closed below.
                        Trace.TraceError("Error parse message:{0}", e.Message);
                    }
                }

                if (client.Connected)
                {
                    client.GetStream().Flush();
                }
                // Inside the live-socket branch, the client is closed whether or not an answer was
                // written, so a connection carries a single request.
                client.Close();
            }
        }

        /// <summary>
        /// Reads into a growing buffer for a fixed window of ms milliseconds and returns the byte
        /// count, or 0 if nothing arrived. There is no end-of-message check: the loop keeps polling
        /// until the timer fires, Stop is requested or an exception occurs, so each request waits
        /// the full window. It polls without sleeping between checks.
        /// </summary>
        private int ReadSocket(TcpClient client, long ms, out byte[] buffer)
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = ms;
            // The handler stops the timer on its first tick, which turns Enabled false and ends
            // the loop below.
            timer.Elapsed += OnTimedEvent;
            timer.Start();
            buffer = null;
            while (timer.Enabled && !_needStops)
            {
                try
                {
                    if (IsSocketLive(client))
                    {
                        if (client.Available > 0)
                        {
                            // Sized from Available, the count of bytes already received and not
                            // yet read.
                            var qBuff = new byte[client.Available];
                            var r = client.GetStream().Read(qBuff, 0, qBuff.Length);
                            if (r == qBuff.Length)
                            {
                                var startIndex = 0;
                                if (buffer == null)
                                {
                                    buffer = new byte[r];
                                }
                                else
                                {
                                    // Example: with 10 bytes held and 5 new, a 15-byte array is
                                    // made, the old bytes go to indexes 0 to 9 and the new ones
                                    // start at index 10.
                                    var newBuff = new byte[buffer.Length + r];
                                    startIndex = buffer.Length;
                                    buffer.CopyTo(newBuff, 0);
                                    buffer = newBuff;
                                }
                                qBuff.CopyTo(buffer, startIndex);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("Read socket error: {0}", e.Message);
                    // Disabling the timer ends the loop and keeps any bytes already collected.
                    timer.Enabled = false;
                }
            }
            timer.Close();

            if (buffer != null)
            {
                return buffer.Length;
            }
            return 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the interval elapses. Stopping the sender timer is
        /// what tells ReadSocket's loop to end.
        /// </summary>
        private static void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (source is System.Timers.Timer timer)
            {
                timer.Stop();
            }
        }

        protected static bool IsSocketLive(TcpClient connection)
        {
            var socketIsLive = true;
            if (connection != null)
            {
                if (connection.Available == 0)
                {
                    if (connection.Client.RemoteEndPoint is IPEndPoint address)
                    {
                        if (address.Address != null && !address.Address.Equals(new IPAddress(0)) &&
                            connection.Client.Poll(500, SelectMode.SelectRead) && connection.Available == 0)
                            socketIsLive = false;
                    }
                }
            }
            else
            {
                socketIsLive = false;
            }
            return socketIsLive;
        }

        /// <summary>
        /// Parses the type text and dispatches to the matching dialog, returning the DlgRetVal code
        /// for the answer. A non-numeric type returns 1, and a number with no case returns 0. Types
        /// whose dialog has no extra output clear strAddData so no adata is sent; List and Edit use
        /// it as input and replace it with the user's entry. Print leaves the tray icon unchanged.
        /// </summary>
        private int ShowMessage(string type, string strData, ref string strAddData, int timeoutSec)
        {
            int msgType = 0;
            if (!int.TryParse(type, out msgType))
            {
                Trace.TraceError("Unsupported message type: {0}", type);
                return 1;
            }

            switch (msgType)
            {
                case (int)MessageData.EType.Message:
                    {
                        _parentForm.ModifyIcon(TrayForm.Icons.ShowMessage);
                        strAddData = null;
                        return ShowMessageBox(strData, timeoutSec);
                    }
                case (int)MessageData.EType.Info:
                    {
                        _parentForm.ModifyIcon(TrayForm.Icons.ShowMessage);
                        strAddData = null;
                        return ShowInfoBox(strData, timeoutSec);
                    }
                case (int)MessageData.EType.List:
                    {
                        _parentForm.ModifyIcon(TrayForm.Icons.ShowList);
                        return ShowListBox(strData, ref strAddData, timeoutSec);
                    }
                case (int)MessageData.EType.Edit:
                    {
                        _parentForm.ModifyIcon(TrayForm.Icons.ShowEdit);
                        return ShowEditBox(strData, ref strAddData, timeoutSec);
                    }
                case (int)MessageData.EType.Print:
                    {
                        strAddData = null;
                        return ShowPrintBox(strData);
                    }
                case (int)MessageData.EType.Close:
                    {
                        _parentForm.ModifyIcon(TrayForm.Icons.ShowMessage);
                        strAddData = null;
                        return CloseBox();
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Shows a message through the shared dialog and maps its Results to the DlgRetVal codes
        /// sent back. If MessageData.Parse returns nonzero, the dialog is not shown and 0 is
        /// returned. A Results value not listed, Error among them, also leaves 0.
        /// </summary>
        private int ShowMessageBox(string strData, int timeout)
        {
            var result = 0;
            MessageData mData = new MessageData(MessageData.EType.Message);
            var parsed = mData.Parse(strData);
            if (parsed == 0)
            {
                RouteMessageBox dlg = new RouteMessageBox(_dlg);
                mData.TimeoutSec = timeout;
                dlg.Process(mData);

                switch (dlg.DlgResult)
                {
                    case DialogMessageBox.Results.Ok:
                        result = (int)DialogMessageBox.DlgRetVal.Ok;
                        break;
                    case DialogMessageBox.Results.Yes:
                        result = (int)DialogMessageBox.DlgRetVal.Yes;
                        break;
                    case DialogMessageBox.Results.Cancel:
                        result = (int)DialogMessageBox.DlgRetVal.Cancel;
                        break;
                    case DialogMessageBox.Results.No:
                        result = (int)DialogMessageBox.DlgRetVal.No;
                        break;
                    case DialogMessageBox.Results.Timeout:
                        result = (int)DialogMessageBox.DlgRetVal.Timeout;
                        break;
                    case DialogMessageBox.Results.None:
                        result = (int)DialogMessageBox.DlgRetVal.None;
                        break;
                    case DialogMessageBox.Results.Close:
                        result = (int)DialogMessageBox.DlgRetVal.Close;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Shows the info dialog but returns 0 in every case, whether parsing fails or the dialog
        /// ends by timeout or by a button.
        /// </summary>
        private int ShowInfoBox(string strData, int timeout)
        {
            var result = 0;
            MessageData mData = new MessageData(MessageData.EType.Info);
            var parsed = mData.Parse(strData);
            if (parsed == 0)
            {
                RouteInfoBox dlg = new RouteInfoBox(_dlg);
                mData.TimeoutSec = timeout;
                dlg.Process(mData);
            }
            return result;
        }

        /// <summary>
        /// Handles the close request on the shared dialog, creating it if needed, then calls
        /// InitInternal, Stop and GetResult in that order and discards the value of GetResult.
        /// Returns 0, or 1 if any of these throws.
        /// </summary>
        private int CloseBox()
        {
            var result = 0;
            try
            {
                if (_dlg == null)
                {
                    _dlg = new DialogMessageBox();
                }
                _dlg.InitInternal();
                _dlg.Stop();
                _dlg.GetResult();
            }
            catch (Exception e)
            {
                Trace.TraceError("Error show dialog: {0}", e.Message);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Same flow as ShowMessageBox, but it passes the request's adata to Parse and copies the
        /// dialog's UserData back into strAddData, which becomes the answer's adata. If Parse
        /// fails, the dialog is not shown, 0 is returned and strAddData keeps the request's adata,
        /// so that adata is echoed back.
        /// </summary>
        private int ShowListBox(string strData, ref string strAddData, int timeoutSec)
        {
            var result = 0;
            MessageData mData = new MessageData(MessageData.EType.List);
            var parsed = mData.Parse(strData, strAddData);
            if (parsed == 0)
            {
                var dlg = new RouteListBox(_dlg);
                mData.TimeoutSec = timeoutSec;
                dlg.Process(mData);
                strAddData = dlg.UserData;

                switch (dlg.DlgResult)
                {
                    case DialogMessageBox.Results.Ok:
                        result = (int)DialogMessageBox.DlgRetVal.Ok;
                        break;
                    case DialogMessageBox.Results.Cancel:
                        result = (int)DialogMessageBox.DlgRetVal.Cancel;
                        break;
                    case DialogMessageBox.Results.Yes:
                        result = (int)DialogMessageBox.DlgRetVal.Yes;
                        break;
                    case DialogMessageBox.Results.No:
                        result = (int)DialogMessageBox.DlgRetVal.No;
                        break;
                    case DialogMessageBox.Results.Timeout:
                        result = (int)DialogMessageBox.DlgRetVal.Timeout;
                        break;
                    case DialogMessageBox.Results.None:
                        result = (int)DialogMessageBox.DlgRetVal.None;
                        break;
                    case DialogMessageBox.Results.Close:
                        result = (int)DialogMessageBox.DlgRetVal.Close;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same flow as ShowListBox for the edit dialog. Unlike ShowMessageBox and ShowListBox,
        /// this mapping also passes Results.Error through as DlgRetVal.Error.
        /// </summary>
        private int ShowEditBox(string strData, ref string strAddData, int timeoutSec)
        {
            var result = 0;
            MessageData mData = new MessageData(MessageData.EType.Edit);
            var parsed = mData.Parse(strData, strAddData);
            if (parsed == 0)
            {
                var dlg = new RouteEditBox(_dlg);
                mData.TimeoutSec = timeoutSec;
                dlg.Process(mData);
                strAddData = dlg.UserData;

                switch (dlg.DlgResult)
                {
                    case DialogMessageBox.Results.Ok:
                        result = (int)DialogMessageBox.DlgRetVal.Ok;
                        break;
                    case DialogMessageBox.Results.Cancel:
                        result = (int)DialogMessageBox.DlgRetVal.Cancel;
                        break;
                    case DialogMessageBox.Results.Yes:
                        result = (int)DialogMessageBox.DlgRetVal.Yes;
                        break;
                    case DialogMessageBox.Results.No:
                        result = (int)DialogMessageBox.DlgRetVal.No;
                        break;
                    case DialogMessageBox.Results.Timeout:
                        result = (int)DialogMessageBox.DlgRetVal.Timeout;
                        break;
                    case DialogMessageBox.Results.None:
                        result = (int)DialogMessageBox.DlgRetVal.None;
                        break;
                    case DialogMessageBox.Results.Error:
                        result = (int)DialogMessageBox.DlgRetVal.Error;
                        break;
                    case DialogMessageBox.Results.Close:
                        result = (int)DialogMessageBox.DlgRetVal.Close;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Printing goes through the tray form rather than the shared dialog and takes no timeout.
        /// Only Error is reported as such; any other result becomes Ok.
        /// </summary>
        private int ShowPrintBox(string strData)
        {
            var dlg = new RoutePrintBox(_parentForm);
            dlg.Process(strData);
            return dlg.DlgResult == DialogMessageBox.Results.Error
                ? (int)DialogMessageBox.DlgRetVal.Error
                : (int)DialogMessageBox.DlgRetVal.Ok;
        }
    }

}
