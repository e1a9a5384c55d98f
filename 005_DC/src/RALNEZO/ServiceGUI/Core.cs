/*
 * Runs a TCP service that takes one XML request per connection, shows it to the user in a popup
 * dialog, and writes the user's answer back as XML. Init reads the config file beside the
 * executable and moves the state from NoInit to Off. Run accepts only Off; it starts the listener
 * and hands it to a background thread running Process, which accepts clients one at a time until
 * Stop raises _needStops. For each client, MakeTransaction collects bytes with ReadSocket, parses
 * the request, and passes it to ShowMessage, which routes it by type to a Show*Box helper that
 * drives the shared DialogMessageBox. The helper's numeric result goes back in the response.
 * getDlgLocation reports where the user moved the popup, and Init restores a position from the
 * parent form's dlgLoc.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;

namespace RALNEZO.ServiceGUI
{
    class Core
    {
        /// <summary>
        /// state of finite state machine
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Set by the constructor, and kept when the config fails to parse.
            /// </summary>
            NoInit,
            /// <summary>
            /// Set only by a successful Init; it is the only state Run accepts.
            /// </summary>
            Off,
            Wait,
            Active,
            Error
        };

        /// <summary>
        /// State
        /// </summary>
        private State _currentState;

        /// <summary>
        /// Written by Stop on the caller's thread and read on the listener thread by Process,
        /// ReadSocket and MakeTransaction; volatile makes each read see the latest value without a
        /// lock.
        /// </summary>
        private volatile bool _needStops;
        /// <summary>
        /// Created by Init; Run, ReadSocket and MakeTransaction read ListenAddress, ReadTimeoutms
        /// and CodePage from it, so Init must succeed before Run.
        /// </summary>
        private Parameters _cnf;

        /// <summary>
        /// Tray form whose icon and listen-address text follow the service state; the parameterless
        /// constructor leaves it null.
        /// </summary>
        private readonly TrayForm _parentForm;
        /// <summary>
        /// One dialog shared by all requests: every Route* wrapper gets this same instance, and
        /// Process serves clients in sequence.
        /// </summary>
        private readonly DialogMessageBox _dlg;

        /// <summary>
        /// Chains to the parameterless constructor first, so state, stop flag and dialog are set
        /// before the parent form is stored.
        /// </summary>
        public Core(TrayForm parentform)
        : this()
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
        /// Init Core
        /// </summary>
        /// <returns>error state</returns>
        public Errors.Err Init()
        {
            //получаем каталог с исполняемым файлом и собираем полное имя конфигурационного файла
            var path = Assembly.GetExecutingAssembly().Location;
            // The config file sits beside the executable and shares its name, e.g.
            // C:\App\RALNEZO.ServiceGUI.exe reads C:\App\RALNEZO.ServiceGUI.xml.
            string cnffilepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path),
                string.Format("{0}.xml", System.IO.Path.GetFileNameWithoutExtension(path)));

            //создаём экземпляр объекта с параметрами
            _cnf = new Parameters();

            //разбираем параметры в файле
            Errors.Err v = _cnf.Parse(cnffilepath);

            //если возникла ошибка разбора, то пишем её в журнал
            if (v != Errors.Err.Ok)
            {
                // The state stays NoInit here, so a later Run returns InvalidRunningState.
                Trace.TraceError("Error {0} parse config file {1}", v.ToString(), cnffilepath);
            }
            else
            {
                //переводим машину состояний в состояние ожидания
                _currentState = State.Off;
                //настраиваем форму на адрес нашего сервиса
                _parentForm.strListenAddress = _cnf.ListenAddress.ToString();
            }

            if ((_parentForm != null) && (_dlg != null))
            {
                //восстанавливаем положение всплывающего окна
                Point location = _parentForm.dlgLoc;
                // A coordinate of -1 is the marker getDlgLocation returns for a dialog never
                // moved, so only a real position is applied.
                if ((location.X != -1) && (location.Y != -1))
                {
                    _dlg.Top = location.Y;
                    _dlg.Left = location.X;
                }
            }
            // Returns the parser's code unchanged, so Ok also means the state is now Off.
            return v;
        }

        /// <summary>
        /// запуск
        /// </summary>
        /// <returns>результат запуска</returns>
        public Errors.Err Run()
        {
            // Before a successful Init the state is NoInit, so Run refuses with
            // InvalidRunningState.
            if (_currentState != State.Off)
            {
                return Errors.Err.InvalidRunningState;
            }

            try
            {
                // Start throws if the endpoint cannot be bound, for example when the port is
                // already in use; the catch below turns that into OpenPort.
                var server = new TcpListener(_cnf.ListenAddress);

                // Start listening for client requests.
                server.Start();

                // Get a client connection.
                Thread thread = new Thread(Process);
                // The listener is passed as the thread argument, so Process receives it as object
                // and is the one that stops it.
                thread.Start(server);


                // изменяем значёк, анимируем
                _parentForm.ModifyIcon(TrayForm.Icons.Listen);

            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                return Errors.Err.OpenPort;
            }



            return Errors.Err.Ok;
        }

        /// <summary>
        /// функция обработки подключений
        /// </summary>
        /// <param name="oListener"> объект прослушивателя</param>
        private void Process(object oListener)
        {
            // An argument that is not a TcpListener makes listener null, and the thread ends at
            // once.
            var listener = oListener as TcpListener;

            if (listener != null)
            {
                // Polls Pending instead of blocking in AcceptTcpClient, so an idle service notices
                // Stop within about 10 ms. While a client is being served, the flag is checked
                // only after MakeTransaction returns.
                while (!_needStops)
                {
                    try
                    {
                        if (listener.Pending())
                        {
                            //если есть подключение - обрабатываем его
                            TcpClient client = listener.AcceptTcpClient();
                            // Clients are served one after another on this thread; the next is
                            // accepted only after MakeTransaction returns.
                            MakeTransaction(client);
                            //изменяем статично значёк
                            _parentForm.ModifyIcon(TrayForm.Icons.Listen);
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception e)
                    {
                        // An error from one client is logged and the loop continues, so one bad
                        // connection does not end the service.
                        Trace.TraceError(e.ToString());
                    }


                }

                //останавливаем прослушку
                listener.Stop();
            }
        }

        /// <summary>
        /// Остановка работы 
        /// </summary>
        public Errors.Err Stop()
        {
            // Only raises the flag and returns Ok at once. The listener thread sees it on its next
            // pass and stops the listener, and a read in progress in ReadSocket also ends early.
            _needStops = true;

            return Errors.Err.Ok;
        }

        /// <summary>
        /// обработчик транзакции
        /// </summary>
        private void MakeTransaction(TcpClient client)
        {
            // Returns without reading or replying when the peer is found closed.
            if (!IsSocketLive(client)) return;

            byte[] buffer;
            // ReadSocket keeps collecting for the whole ReadTimeoutms window, so handling starts
            // only after that time. A result of zero bytes means no reply is sent.
            if (ReadSocket(client, _cnf.ReadTimeoutms, out buffer) > 0)
            {
                // A Stop that arrives during the read skips parsing and replying.
                if (!_needStops)
                {
                    //такой код ошибки будет отдаваться без выполнения работы.
                    try
                    {
                        //ответное сообщение
                        int answer = 1;
                        // Carries the request's adata into the List and Edit dialogs and brings
                        // the user's entry back out; null means the reply has no adata element.
                        string strAddData = null;
                        // Declared outside the parse so the response can echo uid and type even
                        // when later checks fail; a request missing request, type or data keeps
                        // answer at 1 and still gets a reply.
                        XmlNode nuid = null;
                        XmlNode ntype = null;
                        //начинаем разбор принятой команды
                        string strQuery = Encoding.GetEncoding(_cnf.CodePage).GetString(buffer);
                        var xDoc = new XmlDocument();
                        // LoadXml throws on malformed text; the catch below logs it, and no
                        // response is written.
                        xDoc.LoadXml(strQuery);
                        XmlNode requestNode = xDoc.SelectSingleNode("request");
                        // InnerText covers the text of all child elements, so an empty value means
                        // the request carries no content at all.
                        if ((requestNode != null) && (!string.IsNullOrEmpty(requestNode.InnerText)))
                        {
                            nuid = requestNode.SelectSingleNode("uid");
                            ntype = requestNode.SelectSingleNode("type");
                            if ((ntype != null) && (!string.IsNullOrEmpty(ntype.InnerText)))
                            {
                                int timeoutSec = 10;
                                XmlNode ndata = requestNode.SelectSingleNode("data");
                                XmlNode ntimeout = requestNode.SelectSingleNode("timeout");
                                // int.TryParse sets timeoutSec to 0 when the text is not a number,
                                // so timeout "abc" gives 0, not the default 10. An absent or empty
                                // node keeps 10.
                                if ((ntimeout != null) && (!string.IsNullOrEmpty(ntimeout.InnerText)))
                                    int.TryParse(ntimeout.InnerText, out timeoutSec);
                                if ((ndata != null) && (!string.IsNullOrEmpty(ndata.InnerText)))
                                {
                                    XmlNode nAddData = requestNode.SelectSingleNode("adata");
                                    // adata is optional; when it is absent, strAddData stays null.
                                    if (nAddData != null)
                                    {
                                        strAddData = nAddData.InnerText;
                                    }
                                    // ShowMessage returns the result code, which becomes the data
                                    // element of the reply.
                                    answer = ShowMessage(ntype.InnerText, ndata.InnerText, ref strAddData, timeoutSec);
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

                        //делаем ответ
                        var xmlResponse = new XmlDocument();
                        // The reply is a response element holding type and uid echoed when
                        // present, data with the numeric answer, and adata only when non-empty.
                        XmlNode rootNode = xmlResponse.CreateElement("response");
                        xmlResponse.AppendChild(rootNode);
                        if (ntype != null)
                        {
                            XmlNode node = xmlResponse.CreateElement("type");
                            node.InnerText = ntype.InnerText;
                            rootNode.AppendChild(node);
                        }
                        if (nuid != null)
                        {
                            XmlNode node = xmlResponse.CreateElement("uid");
                            node.InnerText = nuid.InnerText;
                            rootNode.AppendChild(node);
                        }
                        //результат транзакции
                        XmlNode datNode = xmlResponse.CreateElement("data");
                        // For example, a Message dialog answered with Yes gives data 2.
                        datNode.InnerText = answer.ToString();
                        rootNode.AppendChild(datNode);
                        // Both null and empty omit adata; Info, Message and Print clear
                        // strAddData, so their replies never carry it.
                        if (!string.IsNullOrEmpty(strAddData))
                        {
                            XmlNode nodeAdd = xmlResponse.CreateElement("adata");
                            nodeAdd.InnerText = strAddData;
                            rootNode.AppendChild(nodeAdd);
                        }
                        // отправка ответа
                        byte[] response = Encoding.GetEncoding(_cnf.CodePage).GetBytes(xmlResponse.InnerXml);
                        // Writes InnerXml, so no XML declaration precedes the response element.
                        client.GetStream().Write(response, 0, response.Length);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Error parse message:{0}", e.Message);
                    }

                }
            }

            // Flushes only a still-connected stream; the client is closed in every case that
            // reaches this point.
            if (client.Connected)
            {
                client.GetStream().Flush();
            }

            // Shutdown and end connection
            client.Close();
        }

        /// <summary>
        /// чтение сокета
        /// </summary>
        private int ReadSocket(TcpClient client, long ms, out byte[] buffer)
        {
            // устанавливаем таймер
            var timer = new System.Timers.Timer();
            // ms comes from ReadTimeoutms. The Elapsed handler OnTimedEvent stops the timer, which
            // clears Enabled and ends the loop below.
            timer.Interval = ms;
            timer.Elapsed += OnTimedEvent;
            timer.Start();

            // ожидаем прихода данных
            buffer = null;
            // Successful reads never end the loop. All data arriving within ms is joined together,
            // and the method returns only when the timer fires, Stop is called, or a read throws.
            while (timer.Enabled && (!_needStops))
            {
                try
                {
                    // Available is the count of bytes already received, so the chunk is sized to
                    // what is waiting right now.
                    if (IsSocketLive(client) && client.Available > 0)
                    {
                        // читаем в буфер
                        byte[] b = new byte[client.Available];
                        var nBytesRead = client.GetStream().Read(b, 0, b.Length);
                        if (nBytesRead == b.Length)
                        {
                            var offset = 0;
                            if (buffer == null)
                            {
                                buffer = new byte[nBytesRead];

                            }
                            else
                            {
                                // Grows buffer by copying; for example, 10 bytes held plus 6 new
                                // gives a 16-byte array with the new bytes at offset 10.
                                var t = new byte[buffer.Length + nBytesRead];
                                offset = buffer.Length;
                                buffer.CopyTo(t, 0);
                                buffer = t;
                            }

                            // копируем в буфер…
                            b.CopyTo(buffer, offset);

                        }

                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("Read socket error: {0}", e.Message);
                    // Disabling the timer ends the loop and keeps whatever was read so far.
                    timer.Enabled = false;
                }


            }

            timer.Close();

            // Returns 0 when nothing arrived, which MakeTransaction treats as no request.
            return buffer != null ? buffer.Length : 0;
        }

        /// <summary>
        /// Static and shared by every ReadSocket timer; it stops whichever timer fired, found
        /// through the sender.
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            var timer = source as System.Timers.Timer;
            if (timer != null) timer.Stop();
        }

        /// <summary>
        /// функция проверки соединения - живо ли оно
        /// </summary>
        protected static bool IsSocketLive(TcpClient connection)
        {
            // Defaults to live; only a close detected by the probe below returns false.
            bool state = true;

            if (connection == null) return false;

            // Bytes waiting to be read count as live without further checks.
            if (connection.Available == 0)
            {
                //если IP не назначен - отбрасываем
                var oEp = connection.Client.RemoteEndPoint as IPEndPoint;
                if (oEp != null && (oEp.Address != null && !oEp.Address.Equals(new IPAddress(0))))
                {
                    //ожидаем данные от клиента, если данных и соединения нет то возвращаем 0
                    if (connection.Client.Poll(500, SelectMode.SelectRead))
                    {
                        // Poll waits up to 500 microseconds. A socket that reports readable yet
                        // holds no bytes has had its peer close the connection.
                        if (connection.Available == 0)
                        {
                            state = false;
                        }
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// функция отображения информации
        /// </summary>
        /// <param name="strAddData"> дополнительные данные</param>
        private int ShowMessage(string type, string strData, ref string strAddData, int timeoutSec)
        {
            int nType = 0;
            // type must be a decimal number matching a MessageData.EType value. A non-number
            // answers 1, and a number that matches no case answers 0.
            if (!int.TryParse(type, out nType))
            {
                Trace.TraceError("Unsupported message type: {0}", type);
                return 1;
            }

            switch (nType)
            {
                case (int)MessageData.EType.Info:
                    // меняем  значёк
                    _parentForm.ModifyIcon(TrayForm.Icons.ShowMessage);
                    strAddData = null;
                    // strAddData is cleared so the reply has no adata; ShowInfoBox always returns
                    // 0.
                    return ShowInfoBox(strData, timeoutSec);

                case (int)MessageData.EType.Message:
                    // меняем  значёк
                    _parentForm.ModifyIcon(TrayForm.Icons.ShowMessage);
                    strAddData = null;
                    return (int)ShowMessageBox(strData, timeoutSec);

                case (int)MessageData.EType.List:
                    // меняем  значёк
                    _parentForm.ModifyIcon(TrayForm.Icons.ShowList);
                    // List and Edit pass the incoming adata into Parse and replace it with the
                    // user's entry.
                    return (int)ShowListBox(strData, ref strAddData, timeoutSec);

                case (int)MessageData.EType.Edit:
                    // меняем  значёк
                    _parentForm.ModifyIcon(TrayForm.Icons.ShowEdit);
                    return (int)ShowEditBox(strData, ref strAddData, timeoutSec);

                // Print shows no dialog and answers 64.
                case (int)MessageData.EType.Print:
                    strAddData = null;
                    return (int)ShowPrintBox(strData);

            }

            return 0;
        }

        /// <summary>
        /// отображения окна сообщения
        /// </summary>
        private int ShowMessageBox(string strData, int timeout)
        {
            int need = 0;
            var obj = new MessageData(MessageData.EType.Message);

            // A non-zero result from Parse skips the dialog and answers 0.
            if (obj.Parse(strData) == 0)
            {
                var router = new RouteMessageBox(_dlg);
                //отображение всплывающего окна
                obj.TimeoutSec = timeout;
                router.Process(obj);

                // Maps each dialog result to its own bit: Ok 1, Yes 2, Cancel 4, No 8, Timeout 16,
                // None 32. Any other result stays 0.
                switch (router.DlgResult)
                {
                    case DialogMessageBox.Results.Ok:
                        need = 1;
                        break;

                    case DialogMessageBox.Results.Yes:
                        need = 2;
                        break;

                    case DialogMessageBox.Results.Cancel:
                        need = 4;
                        break;

                    case DialogMessageBox.Results.No:
                        need = 8;
                        break;

                    case DialogMessageBox.Results.Timeout:
                        need = 16;
                        break;

                    case DialogMessageBox.Results.None:
                        need = 32;
                        break;

                }
            }

            return need;
        }

        /// <summary>
        /// отображение окна информации
        /// </summary>
        private int ShowInfoBox(string strData, int timeout)
        {
            var result = 0;
            var obj = new MessageData(MessageData.EType.Info);

            if (obj.Parse(strData) == 0)
            {
                var router = new RouteInfoBox(_dlg);
                //отображение всплывающего окна
                obj.TimeoutSec = timeout;
                router.Process(obj);
            }
            // result never changes, so Info requests answer 0 whatever the user does.
            return result;
        }

        /// <summary>
        /// отображения окна списка
        /// </summary>
        /// <param name="strAddData">возвращаемое значение выбранного пункта</param>
        private int ShowListBox(string strData, ref string strAddData, int timeoutSec)
        {
            int need = 0;
            var obj = new MessageData(MessageData.EType.List);

            // strAddData here is still the request's adata, passed to Parse together with the data
            // text.
            if (obj.Parse(strData, strAddData) == 0)
            {
                var router = new RouteListBox(_dlg);
                //отображение всплывающего окна
                obj.TimeoutSec = timeoutSec;
                router.Process(obj);

                // The dialog's user value replaces the request's adata and goes back to the
                // client.
                strAddData = router.UserData;

                switch (router.DlgResult)
                {
                    case DialogMessageBox.Results.Ok:
                        need = 1;
                        break;

                    case DialogMessageBox.Results.Yes:
                        need = 2;
                        break;

                    case DialogMessageBox.Results.Cancel:
                        need = 4;
                        break;

                    case DialogMessageBox.Results.No:
                        need = 8;
                        break;

                    case DialogMessageBox.Results.Timeout:
                        need = 16;
                        break;

                    case DialogMessageBox.Results.None:
                        need = 32;
                        break;

                }
            }

            return need;
        }

        /// <summary>
        /// отображения окна для редактирования текста
        /// </summary>
        private int ShowEditBox(string strData, ref string strAddData, int timeoutSec)
        {
            var need = 0;
            var obj = new MessageData(MessageData.EType.Edit);

            if (obj.Parse(strData, strAddData) == 0)
            {
                var router = new RouteEditBox(_dlg);
                //отображение всплывающего окна
                obj.TimeoutSec = timeoutSec;
                router.Process(obj);

                strAddData = router.UserData;

                // Uses the same bit codes as ShowMessageBox, plus Error answered as 64.
                switch (router.DlgResult)
                {
                    case DialogMessageBox.Results.Ok:
                        need = 1;
                        break;

                    case DialogMessageBox.Results.Cancel:
                        need = 4;
                        break;

                    case DialogMessageBox.Results.Yes:
                        need = 2;
                        break;

                    case DialogMessageBox.Results.No:
                        need = 8;
                        break;

                    case DialogMessageBox.Results.Timeout:
                        need = 16;
                        break;

                    case DialogMessageBox.Results.None:
                        need = 32;
                        break;

                    case DialogMessageBox.Results.Error:
                        need = 64;
                        break;

                }
            }

            return need;
        }

        private int ShowPrintBox(string strData)
        {
            // Returns 64 for any input without showing a dialog.
            return 64;
        }


        /// <summary>
        /// получить положение всплывающего окна
        /// </summary>
        public Point getDlgLocation()
        {
            // (-1, -1) means there is no position to keep, and Init skips applying it.
            Point pt = new Point(-1, -1);
            // isMoved is set by the dialog only after it has been configured, so its first
            // automatic placement does not count.
            if ((_dlg != null) && _dlg.isMoved)
            {
                pt.X = _dlg.Left;
                pt.Y = _dlg.Top;
            }
            return pt;
        }



    }
}
