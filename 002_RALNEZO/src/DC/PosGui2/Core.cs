using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using System.Reflection;

using DC.PosGui2.Models;
using DC.PosGui2.Enums;
using DC.PosGui2.ViewModels;
using System.Timers;
using Err = DC.PosGui2.Enums.Errors.Err;

namespace DC.PosGui2
{
    /// <summary>
    /// Read-only, multiline window that shows text to be printed. If the text cannot be set, the
    /// window shows the exception message instead.
    /// </summary>
    public class FormPrint : Form
    {
        private IContainer components = null;

        #region Code

        private TextBox textBox1;

        public string TextPrint
        {
            get
            {
                return this.textBox1.Text;
            }
            set
            {
                try
                {
                    this.textBox1.Text = value;
                    // Without this the newly set text can appear selected.
                    this.textBox1.SelectionLength = 0;
                }
                catch (Exception ex)
                {
                    this.textBox1.Text = "Error text: " + ex.Message;
                }
            }
        }

        public FormPrint()
        {
            this.InitializeComponent();
        }
        #endregion Code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            this.textBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right;
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(257, 441);
            this.textBox1.TabIndex = 0;
            this.textBox1.WordWrap = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 465);
            this.Controls.Add(this.textBox1);
            this.Name = "FormPrint";
            this.Text = "На печать";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
    /// <summary>
    /// Listens on a TCP port and handles one XML request per connection. Each request shows a
    /// cashier dialog and gets an XML &lt;response&gt; back, except when the dialog ends with
    /// Close.
    /// </summary>
    class Core
    {


        // the main data to be configured
        private PosGUIModel Configuration;

        public IPEndPoint ListenAddress { get; private set; }

        private MainViewModel _mainViewModel;

        private RouteBox _dlg = null;
        private Point _dlgPos;

        public Err Error { get; private set; }
        public enum State { NoInit = 0, Off, Wait, Active, Error, };
        private State _currentState = State.NoInit;

        /// <summary>
        /// Stop sets this from another thread, and the accept loop and ReadSocket read it. Volatile
        /// keeps them from holding a stale value.
        /// </summary>
        private volatile bool _needStops;
        /// <summary>
        /// Process waits on this until the worker has taken the pending connection. Without it, the
        /// next Pending() could still see the same connection and start a second worker for it.
        /// </summary>
        private readonly AutoResetEvent _accepted = new AutoResetEvent(false);

        public Core(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _dlgPos = _mainViewModel.dlgLoc;
            Error = Err.Init;
            _currentState = State.NoInit;
            _needStops = false;
        }

        // инициализация - загрузка настроек из конфигурационного файла
        public bool Init()
        {
            // формирование имени конфигурационного файла
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            // The config file sits next to the assembly with the same base name, e.g.
            // C:\App\PosGui2.exe gives C:\App\PosGui2.xml.
            string configFile = Path.Combine(Path.GetDirectoryName(assemblyLocation),
                                             string.Format("{0}.xml", Path.GetFileNameWithoutExtension(assemblyLocation)));

            // попытка загрузки конфигурации и парсинг текста конфигурации
            if (Load(configFile) && GetAddres())
            {
                // Off is the only state Run accepts.
                _currentState = State.Off;
                _mainViewModel.ListenAddress = Configuration.Listen;
            }
            else
            {
                Error = Err.ConfigFile;
                return false;
            }
            return true;
        }

        private bool GetAddres()
        {
            string[] strArray = Configuration.Listen.Split(':');
            IPAddress value;
            if (IPAddress.TryParse(strArray[0], out value))
            {
                try
                {
                    ListenAddress = new IPEndPoint(value, Convert.ToInt32(strArray[1]));
                }
                catch { }
                if (ListenAddress == null)
                {
                    Trace.TraceError("Error config listen data!");
                    return false;
                }
            }

            return true;
        }

        // запуск работы ядра. При успешном запуске процесса выставляется соответствующий статус
        public Err Run()
        {
            if (this._currentState != Core.State.Off)
            {
                return Err.InvalidRunningState;
            }
            try
            {
                // установка состояния "ожидание запросов"
                var tcpListener = new TcpListener(ListenAddress);
                // The listener starts on the calling thread, so a busy port is reported to the
                // caller as PortBussy.
                tcpListener.Start();
                Thread thread = new Thread(this.Process);
                thread.Start(tcpListener);
                _mainViewModel.CurrentIcon = IconsType.Listen;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return this.Error = Err.PortBussy;
            }
            return this.Error = Err.Ok;
        }

        // Обработка запросов. Нить потока. Разбираем запрос.
        private void Worker(object oListener)
        {
            try
            {
                TcpClient client;
                // The event is set in finally so Process is not left waiting forever if the accept
                // throws.
                try { client = (oListener as TcpListener).AcceptTcpClient(); }
                finally { _accepted.Set(); }
                // The dialog blocks this worker thread, not the accept loop, so a new request can
                // arrive while a dialog is open.
                this.MakeTransaction(client);
                _mainViewModel.CurrentIcon = IconsType.Listen;
            }
            catch (SocketException ex)
            {
                Trace.TraceError(String.Format("ErrorCode = {0}. {1}", ex.ErrorCode, ex.Message));
            }
        }


        // Обработка запросов. Нить потока. Разбираем запрос.
        private Thread threadWorker;
        private void Process(object oListener)
        {
            TcpListener listener = oListener as TcpListener;
            if (listener != null)
            {
                // Polling Pending() every 10 ms, instead of blocking in accept, lets the loop see
                // _needStops and end.
                while (!_needStops)
                {
                    try
                    {
                        if (listener.Pending())
                        {
                            threadWorker = new Thread(new ParameterizedThreadStart(Worker));
                            threadWorker.Start(oListener);
                            _accepted.WaitOne();
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                }
                // The listener is stopped only here, after the loop notices the flag, so the port
                // may stay open briefly after Stop returns.
                listener.Stop();
            }
        }

        public Err Stop()
        {
            // Only raises the flag. The state and the icon are not changed here.
            _needStops = true;
            return Err.Ok;
        }

        /// <summary>
        /// Uses the open dialog's position first, then the position the view model gave at
        /// construction. (-1, -1) means no known position.
        /// </summary>
        public Point getDlgLocation()
        {
            if (_dlg != null)
            {
                return _dlg.GetLocation();
            }

            if (_mainViewModel != null)
            {
                return _dlgPos;
            }

            return new Point(-1, -1);
        }

        void MakeTransaction(TcpClient client)
        {
            // завершение предыдущей транзакции
            if (_dlg != null)
            {
                // A new request first ends any dialog left from an earlier one.
                _dlg.Stop();
            }

            if (IsSocketLive(client))
            {
                byte[] buffer = null;
                // вычитываем запрос клиента
                if (ReadSocket(client, Configuration.ReadTimeoutms, out buffer) > 0 && !_needStops)
                {
                    try
                    {
                        // парсинг запроса
                        int codeAnswer = 1; // Ok
                        String addAnswer = null; // дополнительные данные
                        XmlNode uid = null;
                        XmlNode type = null;
                        // The request is decoded with the configured code page, and the response
                        // is encoded with the same one.
                        String strXml = System.Text.Encoding.GetEncoding(Configuration.CodePage).GetString(
                                          buffer);
                        XmlDocument domDoc = new XmlDocument();
                        domDoc.LoadXml(strXml);
                        XmlNode request = domDoc.SelectSingleNode("request");
                        if (request != null && !string.IsNullOrEmpty(request.InnerText))
                        {
                            uid = request.SelectSingleNode("uid");
                            type = request.SelectSingleNode("type");
                            if (type != null && !string.IsNullOrEmpty(type.InnerText))
                            {
                                // Seconds. If <timeout> is present but not a number, TryParse sets
                                // this to 0, not 10.
                                int timeout = 10;
                                XmlNode data = request.SelectSingleNode("data");
                                XmlNode time = request.SelectSingleNode("timeout");
                                if (time != null && !string.IsNullOrEmpty(time.InnerText))
                                {
                                    Int32.TryParse(time.InnerText, out timeout);
                                }
                                if (data != null && !string.IsNullOrEmpty(data.InnerText))
                                {
                                    // <adata> is passed to the list and edit dialogs. Types 1, 2,
                                    // 5 and 7 clear it, so their responses carry no <adata>.
                                    XmlNode adata = request.SelectSingleNode("adata");
                                    if (adata != null)
                                    {
                                        addAnswer = adata.InnerText;
                                    }
                                    codeAnswer = ShowMessage(type.InnerText, data.InnerText, ref addAnswer, timeout);
                                }
                                else if (type.InnerText.Equals("7"))
                                {
                                    codeAnswer = ShowMessage(type.InnerText, data != null ? data.InnerText : null, ref addAnswer, timeout);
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

                        // Подготовка ответа
                        if (codeAnswer != (int)DialogResults.Close) // 306 - закрытие работающего окна, ответ не отправляется
                        {
                            var rsp = new XmlDocument();
                            XmlNode newNode = rsp.CreateElement("response");
                            rsp.AppendChild(newNode);
                            XmlNode node;
                            if (type != null)
                            {
                                node = rsp.CreateElement("type");
                                node.InnerText = type.InnerText;
                                newNode.AppendChild(node);
                            }

                            if (uid != null)
                            {
                                node = rsp.CreateElement("uid");
                                node.InnerText = uid.InnerText;
                                newNode.AppendChild(node);
                            }

                            node = rsp.CreateElement("data");
                            node.InnerText = codeAnswer.ToString();
                            newNode.AppendChild(node);

                            if (!String.IsNullOrEmpty(addAnswer))
                            {
                                node = rsp.CreateElement("adata");
                                node.InnerText = addAnswer;
                                newNode.AppendChild(node);
                            }
                            Trace.TraceError(rsp.InnerXml);
                            byte[] bytes = System.Text.Encoding.GetEncoding(Configuration.CodePage).GetBytes(rsp.InnerXml);
                            client.GetStream().Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            Trace.TraceError("Close connection");
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Error parse message:{0}", e.Message);
                    }
                }

                if (client.Connected)
                {
                    client.GetStream().Flush();
                }
                client.Close();
            }
        }

        private int ReadSocket(TcpClient client, long ms, out byte[] buffer)
        {
            var timeoutTimer = new System.Timers.Timer();
            timeoutTimer.Interval = ms;
            timeoutTimer.Elapsed += OnTimedEvent;
            timeoutTimer.Start();

            buffer = null;

            while (timeoutTimer.Enabled && !_needStops)
            {
                try
                {
                    if (IsSocketLive(client) && client.Available > 0)
                    {
                        var newBytes = new byte[client.Available];
                        int bytesReaded = client.GetStream().Read(newBytes, 0, newBytes.Length);
                        // A chunk is kept only when the read returns every byte Available
                        // reported. A shorter read is dropped.
                        if (bytesReaded == newBytes.Length)
                        {
                            int offset = 0;
                            if (buffer == null)
                            {
                                buffer = new byte[bytesReaded];
                            }
                            else
                            {
                                // The buffer grows by the new chunk. With 100 bytes held and 40
                                // new, a 140-byte array is made and the new bytes go in at offset
                                // 100.
                                var oldBytes = new byte[buffer.Length + bytesReaded];
                                offset = buffer.Length;
                                buffer.CopyTo(oldBytes, 0);
                                buffer = oldBytes;
                            }
                            newBytes.CopyTo(buffer, offset);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("Read socket error: {0}", e.Message);
                    // A read error ends the wait early. Bytes read before it are still returned.
                    timeoutTimer.Enabled = false;
                }
            }
            timeoutTimer.Close();

            return buffer == null ? 0 : buffer.Length;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Stopping the timer clears Enabled, which ends the
        /// ReadSocket loop.
        /// </summary>
        private static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            System.Timers.Timer timer = source as System.Timers.Timer;
            if (timer != null)
            {
                timer.Stop();
            }
        }

        protected static bool IsSocketLive
            (TcpClient connection)
        {
            if (connection == null)
            {
                return false;
            }

            // If there is some data available, it means that
            // the socket is alive, because the other end
            // sent some data
            if (connection.Available != 0)
            {
                return true;
            }

            // We then check the RemoteEndpoint if it makes sense to test
            // it (we don't want to test "empty" sockets
            Byte[] emptyAddress = new Byte[] { 0, 0, 0, 0 };
            var remoteEndPoint = connection.Client.RemoteEndPoint as IPEndPoint;
            if (remoteEndPoint != null && remoteEndPoint.Address != null && !remoteEndPoint.Address.Equals(new IPAddress(emptyAddress)))
            {
                // And finally test the connection!
                // Poll returns true with no data available
                // when the other end has closed the connection
                if (connection.Client.Poll(500, SelectMode.SelectRead) && connection.Available == 0)
                {
                    // Testing the connection failed
                    return false;
                }
            }
            return true;
        }

        // Показать диалоговое окно
        private int ShowMessage(string type, string strData, ref String strAddData, int timeoutSec)
        {
            int iRes = 0;
            int msgType = 0;
            // A non-numeric type answers 1. A numeric type with no case here, such as 6, answers
            // 0.
            if (!Int32.TryParse(type, out msgType))
            {
                Trace.TraceError("Unsupported message type: {0}", type);
                return 1;
            }
            switch (msgType)
            {
                case 1:
                    _mainViewModel.CurrentIcon = IconsType.ShowMessage;
                    strAddData = null;
                    return ShowInfoBox(strData, timeoutSec);
                case 2:
                    _mainViewModel.CurrentIcon = IconsType.ShowMessage;
                    strAddData = null;
                    return ShowMessageBox(strData, timeoutSec);
                case 3:
                    _mainViewModel.CurrentIcon = IconsType.ShowList;
                    return ShowListBox(strData, ref strAddData, timeoutSec);
                case 4:
                    _mainViewModel.CurrentIcon = IconsType.ShowEdit;
                    return ShowEditBox(strData, ref strAddData, timeoutSec);
                case 5:
                    strAddData = null;
                    // The print box leaves the tray icon as it is.
                    return ShowPrintBox(strData);
                case 7:
                    _mainViewModel.CurrentIcon = IconsType.ShowMessage;
                    strAddData = null;
                    return CloseBox();
            }
            return iRes;
        }

        // Показать диалоговое окно
        private int ShowMessageBox(string strData, int timeout)
        {
            int iRes = 0;
            var mesData = new MessageData(MessageData.EType.Message);
            // Parse returns 0 on success. Otherwise no dialog is shown and 0 is answered.
            if (mesData.Parse(strData) == 0)
            {
                var dlg = new RouteMessageBox();
                dlg.SetLocation(getDlgLocation());
                _dlg = dlg;
                dlg.SetSettings(Configuration);
                mesData.TimeoutSec = timeout;
                dlg.Process(mesData);
                // Results map to the bit codes 1, 2, 4, 8, 16 and 32. Close passes its own enum
                // value through, which MakeTransaction checks to skip the response.
                switch (dlg.DlgResult)
                {
                    case DialogResults.Ok:
                        iRes = 1;
                        break;
                    case DialogResults.Yes:
                        iRes = 2;
                        break;
                    case DialogResults.Cancel:
                        iRes = 4;
                        break;
                    case DialogResults.No:
                        iRes = 8;
                        break;
                    case DialogResults.Timeout:
                        iRes = 16;
                        break;
                    case DialogResults.None:
                        iRes = 32;
                        break;
                    case DialogResults.Close:
                        iRes = (int)DialogResults.Close; // > 306 < - закрытие работающего окна
                        break;
                }
            }
            return iRes;
        }

        //  показать диалоговое окно информирования
        private int ShowInfoBox(string strData, int timeout)
        {
            int iRes = 0;
            var mesData = new MessageData(MessageData.EType.Info);
            if (mesData.Parse(strData) == 0)
            {
                var dlg = new RouteInfoBox();
                dlg.SetLocation(getDlgLocation());
                _dlg = dlg;
                dlg.SetSettings(Configuration);
                mesData.TimeoutSec = timeout;
                dlg.Process(mesData);
            }
            // Always 0, whatever the dialog ends with.
            return iRes;
        }

        // закрытие активного окна
        private int CloseBox()
        {
            int iRes = 0;
            try
            {
                if (_dlg != null)
                {
                    _dlg.InitInternal();
                    _dlg.Stop();
                    // Returns the dialog's result as its enum value, not one of the bit codes the
                    // show methods use. Any exception answers 1.
                    iRes = (int)_dlg.GetResult();
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Error show dialog: {0}", e.Message);
                iRes = 1;
            }
            return iRes;
        }


        // показать диалоговое окно с вариантами выбора
        private int ShowListBox(string strData, ref string strAddData, int timeoutSec)
        {
            int iRes = 0;
            var mesData = new MessageData(MessageData.EType.List);
            if (mesData.Parse(strData, strAddData) == 0)
            {
                var dlg = new RouteListBox();
                dlg.SetLocation(getDlgLocation());
                _dlg = dlg;
                dlg.SetSettings(Configuration);
                mesData.TimeoutSec = timeoutSec;
                dlg.Process(mesData);
                // Whatever the dialog leaves in UserData replaces the request's <adata> and goes
                // back in the response.
                strAddData = dlg.UserData;
                switch (dlg.DlgResult)
                {
                    case DialogResults.Ok:
                        iRes = 1;
                        break;
                    case DialogResults.Cancel:
                        iRes = 4;
                        break;
                    case DialogResults.Yes:
                        iRes = 2;
                        break;
                    case DialogResults.No:
                        iRes = 8;
                        break;
                    case DialogResults.Timeout:
                        iRes = 16;
                        break;
                    case DialogResults.None:
                        iRes = 32;
                        break;
                    case DialogResults.Close:
                        iRes = (int)DialogResults.Close;// > 306 < - закрытие работающего окна
                        break;
                }
            }
            return iRes;
        }

        // показать диалоговое окно с ручным вводом данных
        private int ShowEditBox(string strData, ref string strAddData, int timeoutSec)
        {
            int iRes = 0;
            var mesData = new MessageData(MessageData.EType.Edit);
            if (mesData.Parse(strData, strAddData) == 0)
            {
                var dlg = new RouteEditBox();
                dlg.SetLocation(getDlgLocation());
                _dlg = dlg;
                dlg.SetSettings(Configuration);
                mesData.TimeoutSec = timeoutSec;
                dlg.Process(mesData);
                strAddData = dlg.UserData;
                switch (dlg.DlgResult)
                {
                    case DialogResults.Ok:
                        iRes = 1;
                        break;
                    case DialogResults.Cancel:
                        iRes = 4;
                        break;
                    case DialogResults.Yes:
                        iRes = 2;
                        break;
                    case DialogResults.No:
                        iRes = 8;
                        break;
                    case DialogResults.Timeout:
                        iRes = 16;
                        break;
                    case DialogResults.None:
                        iRes = 32;
                        break;
                    // Only the edit box maps Error, to 64.
                    case DialogResults.Error:
                        iRes = 64;
                        break;
                    case DialogResults.Close:
                        iRes = (int)DialogResults.Close;// > 306 < - закрытие работающего окна
                        break;
                }
            }
            return iRes;
        }

        // показать диалоговое окно печати документов
        private int ShowPrintBox(string strData)
        {
            // Printing answers 1, or 64 when the dialog reports Error or anything throws.
            int iRes = 1;
            try
            {
                var dlg = new RoutePrintBox();
                dlg.Process(strData);
                DialogResults rs = dlg.DlgResult;
                if (rs == DialogResults.Error)
                {
                    iRes = 64;
                }
            }
            catch
            {
                return 64;
            }
            return iRes;
        }

        // загрузка - парсинг конфигурационного файла
        public bool Load(string fileName)
        {
            bool res;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PosGUIModel));
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // On any failure Configuration keeps its previous value and false is returned.
                    Configuration = (PosGUIModel)serializer.Deserialize(stream);
                }
                res = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message, "Не удалось загрузить конфигурацию из файла");
                res = false;
            }
            return res;
        }
    }
}
