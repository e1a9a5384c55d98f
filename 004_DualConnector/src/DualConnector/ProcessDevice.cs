/*
 * Runs one exchange with a payment device over a serial or IP link on a worker thread, and relays
 * data between that device and outside hosts. Run stores the request and starts Process, which
 * encodes it with FillRequest, opens the link, writes it, and then polls for packets until a final
 * one arrives; FillResponse copies that packet into SAresponse for GetResponse. Service-settings
 * packets from the device make the class open or close TCP host connections, pass data through
 * them, and build TLS from certificates and keys it is sent, using an RSA pair it generates. Other
 * threads read and write Status and Flag to stop or cancel the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net.Security;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Reflection;
using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using DualConnectorSSL.Helpers;
using DualConnector.Helpers;

namespace DualConnector
{
    /// <summary>
    /// One instance holds a single request, response, link and host list at a time. Run is expected
    /// once per exchange, and callers poll Status until it reaches END before calling GetResponse.
    /// </summary>
    class ProcessDevice : IDisposable
    {

        #region vars
        /// <summary>
        /// Worker thread that runs Process. Dispose joins it before closing the transport, so
        /// Dispose blocks until Process returns.
        /// </summary>
        private Thread proc;
        /// <summary>
        /// Request given to Run. Process changes it before encoding: it writes the stored confirm
        /// data into the void counters and appends identification text to ModelNo.
        /// </summary>
        private SAPacket SArequest;
        /// <summary>
        /// Stays null until a final packet is decoded or the functionality query is answered
        /// locally. GetResponse copies nothing while it is null.
        /// </summary>
        private SAPacket SAresponse;

        /// <summary>
        /// Device settings read throughout Process: link type, COM port, ACK and packet waits, GUI
        /// address and the functionality list.
        /// </summary>
        public readonly DeviceParameters param;
        /// <summary>
        /// Outbound host connections that the device opens by command. CloseTcpConnections and
        /// CloseHostConnection empty the list, and OpenHostConnection drops disconnected entries
        /// before it adds new ones.
        /// </summary>
        private List<OutputClient> tcpClients;
        /// <summary>
        /// Outcome of the last Run. ERR_REQUEST means encoding failed, ERR_DEVICE_CONNECT that the
        /// link did not open, and ERR_DEVICE_EXCHANGE that a read or write failed. ERR_CANCEL is
        /// set only when Flag CANCELLED ended the loop before any response arrived.
        /// </summary>
        public enum ERROR { OK, ERR_REQUEST, ERR_DEVICE_CONNECT, ERR_DEVICE_EXCHANGE, ERR_CANCEL }
        public ERROR Error { get; private set; }
        /// <summary>
        /// SA transport over the opened link. It is null until Process opens the link, and Dispose
        /// closes it only when it is not null.
        /// </summary>
        TransportSA tranSA;
        private const uint CRYPT_EXPORTABLE = 0x00000001;
        private const uint CRYPT_USER_PROTECTED = 0x00000002;
        private const uint CRYPT_MACHINE_KEYSET = 0x00000020; 
        private const uint CRYPT_USER_KEYSET = 0x00001000;
        private const uint CERT_KEY_PROV_INFO_PROP_ID = 2;
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        private const uint RSA_CSP_PUBLICKEYBLOB = 19;
        /// <summary>
        /// Upper bound on the bytes taken from a host by one LOCALFILE read command. For a plain
        /// connection, bytes beyond this stay in the socket for a later command.
        /// </summary>
        private const int MAX_FILEDATA_SIZE = 64512;
        /// <summary>
        /// Output-side options: ConfirmOperation, Send3ACK, useMutex for the serial link, SSL
        /// certificate name and check flag, and the host connect timeout in seconds.
        /// </summary>
        private readonly OutputParameters paramOut;
        /// <summary>
        /// 1024-bit RSA key pair. Its public half is sent to the device, which uses it to encrypt a
        /// PFX password or a 3DES key. The pair is cleared and set to null after one decrypt, and
        /// replaced whenever a new public key is sent.
        /// </summary>
        private RSACryptoServiceProvider rsaConnector;
        /// <summary>
        /// Handles GUI control packets. Transport errors it reports go to resultHandler.
        /// </summary>
        private ProcessGui processGui;
        #endregion

        #region ProcessStatus
        /// <summary>
        /// INIT after construction, WORK when Process starts, ACTIVE once a packet other than
        /// keepalive arrives, and END on every exit path of Process. Stop also sets END to end the
        /// poll loop.
        /// </summary>
        public enum STATUS { INIT, WORK, ACTIVE, END };
        public STATUS Status { get; private set; }
        #endregion

        #region ProcessFlag
        /// <summary>
        /// ACKED is set once the request is written to the device. Outside code sets DISPOSED or
        /// CANCELLED to end the poll loop; only CANCELLED, with no response yet, leads to
        /// ERR_CANCEL.
        /// </summary>
        public enum FLAG { NO_ACKED, ACKED, DISPOSED, CANCELLED };
        public FLAG Flag { get; set; }
        #endregion

        /// <summary>
        /// False when param is null, so it is safe to ask before the device settings exist.
        /// </summary>
        public bool IsTerminal
        {
            get { return (param != null) && (param.TypeDevice == DeviceParameters.Type.TERMINAL); }
        }

        /// <summary>
        /// Static, so every instance shares it. AddDCInfo appends it to ModelNo only for settlement
        /// requests and only when it is above zero.
        /// </summary>
        public static long timeout { get; set; }

        /// <summary>
        /// Passed to ProcessGui in the constructor and not used directly elsewhere in this class.
        /// </summary>
        private OnShowWindowHandler _showWindowCallBack;
        
        #region Public Procedures
        /// <summary>
        /// prms must not be null, because the constructor reads param.ipAddressGUI to build
        /// processGui. No link is opened here; Run does that on its worker thread.
        /// </summary>
        public ProcessDevice(DeviceParameters prms, OutputParameters outParams, OnShowWindowHandler showWindowCallBack)
        {
            _showWindowCallBack = showWindowCallBack;
            proc = null;
            param = prms;
            Status = STATUS.INIT;
            Error = ERROR.OK;
            Flag = FLAG.NO_ACKED;
            SAresponse = null;
            tranSA = null;
            paramOut = outParams;
            tcpClients = new List<OutputClient>();
            processGui = new ProcessGui(param.ipAddressGUI, showWindowCallBack, resultHandler);
        }

        /// <summary>
        /// Only logs. A non-OK transport error from the GUI handler is traced with its description,
        /// and Error and Status are left unchanged.
        /// </summary>
        void resultHandler(TransportSA.Error error)
        {
            if (error != TransportSA.Error.OK)
            {
                LogHelper.GetTrace.TraceError(string.Format("PosGUI return {0}", error));
                string desc = TransportSA.GetErrorDescription(error);
                LogHelper.GetTrace.TraceWarning(desc);
            }
        }


        /// <summary>
        /// For each client, closes the TLS stream when one exists and otherwise the raw TcpClient.
        /// Exceptions are swallowed per client, so one failed close does not stop the others.
        /// </summary>
        private void CloseTcpConnections()
        {
            foreach (OutputClient cli in tcpClients)
            {
                try
                {
                    if (cli.SecurityStream != null)
                    {
                        cli.SecurityStream.Close();
                        cli.SecurityStream.Dispose();
                    }
                    else if (cli.Client != null)
                    {
                        cli.Client.Close();
                    }
                }
                catch { }
            }
            // The list is cleared after the loop, because removing items during the foreach would
            // throw.
            tcpClients.Clear();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Safe to call after Process has finished: it then only closes the host connections.
            LogHelper.GetTrace.TraceInformation("Dispose ProcessDevice. Status: {0}", Status.ToString());
            // Only when the worker has not reached END and a transport exists does Dispose join
            // the thread and close the link. Join returns only after the loop ends, so the caller
            // must first set Flag to DISPOSED or call Stop, or a read error must end it.
            if ((Status != STATUS.END) && (tranSA != null))
            {
                if (proc != null)
                    proc.Join();
                tranSA.CloseConnection();
            }
            CloseTcpConnections();
        }

        /// <summary>
        /// Запуск процесса
        /// </summary>
        /// <param name="packRequest"></param>
        public void Run(SAPacket packRequest)
        {
            // Resets Error and starts Process on a new thread, then returns at once. Results are
            // read later through Status, Error and GetResponse.
            SArequest = packRequest;
            Error = ERROR.OK;
            proc = new Thread(Process);
            proc.Start();
        }

        private void Process()
        {
            // Marks that the worker has started. The poll loop later moves this to ACTIVE or END.
            Status = STATUS.WORK;
            // A GUI control request is handled entirely by processGui and never opens a device
            // link. On a fresh instance tranSA is still null at this point.
            if (SArequest.OperationCode == (int)DecoderSA.ESAOper.SAO_GUICONTROL)
            {
                processGui.setTransport(tranSA);
                processGui.Process(SArequest, out SAresponse);
                Error = ERROR.OK;
                Status = STATUS.END;
                return;
            }

            // +++ service operation "100"
            if ((this.param.flagFunctionality) && (SArequest.OperationCode == (int)DecoderSA.ESAOper.SAO_GETMODELNAME))
                if (SArequest.ProcessingFlag == 2)
                    // запрос на переопределенные функции
                    if (this.param.functionality != null)
                        if (this.param.functionality.Length > 0)
                        {
                            // Local answer to the functionality query, the service operation 100.
                            // It applies only when flagFunctionality is set, ProcessingFlag is 2
                            // and the functionality list is not empty; the device is never
                            // contacted.
                            SAresponse = new SAPacket();
                            SArequest.CloneTo(SAresponse);
                            if (!String.IsNullOrEmpty(SArequest.ModelNo))
                                SAresponse.ModelNo += "^";
                            // Example: ModelNo "M1" and functionality {"A","B"} give
                            // "M1^FAN:A;B;". An empty ModelNo gives "FAN:A;B;" with no "^" in
                            // front.
                            string temp = "FAN:" + string.Join(";", this.param.functionality) + ";";
                            SAresponse.ModelNo += temp;
                            Error = ERROR.OK;
                            Status = STATUS.END;
                            return;
                        }
            // --- service operation "100"
                            
            if (paramOut.ConfirmOperation)
            {
                // Loads the result stored by the previous transaction: its slip number goes into
                // VoidCreditCount and its terminal response status into VoidDebitCount. The store
                // is then reset to "0","0",false, and the final outcome is written back after the
                // exchange.
                ConfirmOperationData confirm = ConfirmOperationParameters.GetTransactionData(param);
                if (confirm != null)
                {
                    SArequest.VoidCreditCount = confirm.SlipNumber;
                    SArequest.VoidDebitCount = confirm.TermResponseStatus;
                }
                ConfirmOperationParameters.SetTransactionData(param, "0", "0", false);
            }

            // AddDCInfo appends identification only for some operation codes. GetUsbDriverVersion
            // always runs first and can start up to two external processes, each waited on for up
            // to five seconds.
            if (AddDCInfo(ref SArequest, GetUsbDriverVersion(this.param.ComPort)))
                LogHelper.GetTrace.TraceInformation("Add DualConnector Info to field 89");

            // Encoding runs in three steps: FillRequest copies the fields, MakeBody serialises
            // them, and GetTransportPacket wraps them in the transport frame that WritePacket
            // sends.
            DecoderSA pack = new DecoderSA();
            // FillRequest fails only for a null packet or one that is not an SAPacket. The link is
            // not opened in that case.
            if (FillRequest(SArequest, pack) != 0)
            {
                Error = ERROR.ERR_REQUEST;
                Status = STATUS.END;
                return;
            }
            pack.TraceFields();
            byte[] msg, body;
            pack.MakeBody(out msg);
            TransportSA.GetTransportPacket(msg, out body);

            // Picks the link from param.Connect: COM gives RS232 (with the configured mutex
            // option) and IP gives IP. Any other value leaves connect null and ends with
            // ERR_DEVICE_CONNECT.
            INetwork connect = null;
            if (param.Connect == DeviceParameters.Connection.COM)
                connect = new RS232(paramOut.useMutex);
            else if (param.Connect == DeviceParameters.Connection.IP)
                connect = new IP();
            if (connect == null)
            {
                LogHelper.GetTrace.TraceWarning("Unsupported connect");
                Error = ERROR.ERR_DEVICE_CONNECT;
                Status = STATUS.END;
                return;
            }
            // Open is not called when Init fails, because || short-circuits. Either failure logs
            // the link's error text and closes the link.
            if ((connect.Init(param) != 0) || (connect.Open(null) != 0))
            {
                string error;
                connect.GetError(out error);
                LogHelper.GetTrace.TraceWarning(error);
                Error = ERROR.ERR_DEVICE_CONNECT;
                Status = STATUS.END;
                connect.Close();
                return;
            }

            // открыли соед. с POS
            tranSA = new TransportSA(connect); // SA Transport
            // Sets how many milliseconds to wait for an ACK and for a packet on this transport.
            tranSA.SetParameters(param.waitACKms, param.waitPacketms);

            // сформировали запрос передан... подтверждения.
            TransportSA.Error err = tranSA.WritePacket(body);
            // A failed write ends the exchange before any polling. Flag stays NO_ACKED, which is
            // how callers can tell the device never received the request.
            if (err != TransportSA.Error.OK)
            {
                string error = TransportSA.GetErrorDescription(err);
                LogHelper.GetTrace.TraceWarning(error);
                Error = ERROR.ERR_DEVICE_EXCHANGE;
                Status = STATUS.END;
                connect.Close();
                return;
            }

            // передан блок, удачно или нет, отправили подтверждение POS
            Flag = FLAG.ACKED;

            // начинаем распаковывать... и опрашивать
            CertLocalStore certLocalStore = new CertLocalStore();
            // Both the decoder and the certificate store live for the whole exchange. rsppack is
            // cleared on every pass, while the store keeps certificates from earlier service
            // packets until a close command clears it.
            DecoderSA rsppack = new DecoderSA();
            // Only the first read uses the start-and-check polling below. That read can wait a
            // long time, for example while a wallet is chosen, and this way it can still see Stop
            // or cancel while waiting.
            bool fFirstTransaction = true; // первый запрос
            // The loop ends on Stop (END), on DISPOSED or CANCELLED, on a final packet, or through
            // a return after an error.
            while ((Status != STATUS.END) && (Flag != FLAG.DISPOSED) && (Flag != FLAG.CANCELLED))
            {
                rsppack.Clear();
                // err1 starts as ERR_PROCESS_READ so the inner poll loop runs. If
                // ReceivePacketStart fails, err1 keeps this value, which is neither OK nor WAIT,
                // and the exchange ends in the error branch.
                TransportSA.Error err1 = TransportSA.Error.ERR_PROCESS_READ;
                if (fFirstTransaction)
                {
                    // первый запрос, так как время задежки на старт транзакции
                    // входящих больше 100 (из-за выбора кошелька и ввода платежного идентификатора),
                    // выполняется "спец"-процедура опроса для продления ожидания
                    fFirstTransaction = false;
                    bool fCancel = false;
                    // After the read starts, ReceiveCheck(false) is called every 30 ms for as long
                    // as it returns ERR_PROCESS_READ.
                    if (tranSA.ReceivePacketStart(rsppack) == TransportSA.Error.OK)
                    {
                        while (err1 == TransportSA.Error.ERR_PROCESS_READ)
                        {
                            Thread.Sleep(30); // 30
                            err1 = tranSA.ReceiveCheck(false);
                            // On Stop, DISPOSED or CANCELLED, ReceiveCheck is called once with
                            // true and the outer loop is left. The code after the loop then picks
                            // ERR_CANCEL or a normal close.
                            if ((Status == STATUS.END) || (Flag == FLAG.DISPOSED) || (Flag == FLAG.CANCELLED))
                            {
                                err1 = tranSA.ReceiveCheck(true);
                                fCancel = true;
                                break;
                            }
                        }
                        if (fCancel)
                            break;
                    }
                }
                else
                    // опрашиваем POS на входящий пакет...
                    err1 = tranSA.ReceivePacket(rsppack);

                // WAIT is handled the same way as OK: the decoded packet is inspected.
                if ((err1 == TransportSA.Error.OK) || (err1 == TransportSA.Error.WAIT))
                {
                    rsppack.TraceFields();
                    // проверяем тип входящего пакета
                    int operID = rsppack.GetFieldInt(DecoderSA.ESAField.SAF_OPER_ID);
                    // A keepalive gets no reply here. The loop polls again and Status does not
                    // change.
                    if (operID == (int)DecoderSA.ESAOper.SAO_KEEPALIVE)
                        // нас опрашивают - на все про все в POS 2000 мсек.
                        // продолжаем опрос POS.
                        continue;

                    // Проверили, что это не подтверждение... 
                    Status = STATUS.ACTIVE;

                    // Service settings: the three handled sub-operations reply to the device and
                    // leave fSetResult false, so polling continues. A missing mode field or an
                    // unknown sub-operation sets it true, and the packet then becomes the final
                    // response.
                    if (operID == (int)DecoderSA.ESAOper.SAO_SERVICE_SETTINGS)
                    {
                        bool fSetResult = false;
                        if ((rsppack.GetField(DecoderSA.ESAField.SAF_CMD_MODE1) != null) && (rsppack.GetField(DecoderSA.ESAField.SAF_CMD_MODE2) != null))
                        {
                            // CMD_MODE1 selects the action inside a handler (0 and so on) and
                            // CMD_MODE2 selects the handler.
                            int settingsOper = rsppack.GetFieldInt(DecoderSA.ESAField.SAF_CMD_MODE1);
                            int settingsSubOper = rsppack.GetFieldInt(DecoderSA.ESAField.SAF_CMD_MODE2);
                            switch (settingsSubOper)
                            {
                                // LOCALHOST: FILE_DATA lists host and port pairs. Action 0 closes
                                // the host connections; any other action opens them, optionally
                                // with certificates for TLS.
                                case (int)DecoderSA.ESASettingSubOpers.SAO_LOCALHOST:
                                {
                                    string str = null;
                                    // CheckFieldBinary is a static check on the field definition.
                                    // In binary mode the raw bytes are decoded as code page 1251;
                                    // otherwise the text value is used as it is.
                                    if (DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                        str = Encoding.GetEncoding(1251).GetString(rsppack.GetFieldBin(DecoderSA.ESAField.SAF_FILE_DATA));
                                    else
                                        str = rsppack.GetField(DecoderSA.ESAField.SAF_FILE_DATA);
                                    // ParseIpAddresses returns null when no pair is valid.
                                    // OpenHostConnection then fails with result 1, and
                                    // CloseHostConnection does not look at the list at all.
                                    List<IPEndPoint> listAddrs = ParseIpAddresses(str);
                                    DecoderSA szap = new DecoderSA(); // пакет ответа
                                    szap.SetField(DecoderSA.ESAField.SAF_OPER_ID, (int)DecoderSA.ESAOper.SAO_SERVICE_SETTINGS);
                                    szap.SetField(DecoderSA.ESAField.SAF_CMD_MODE2, settingsSubOper);
                                    if (settingsOper == 0) // close connection instruction
                                    {
                                        // Every host client is closed, not only the listed ones,
                                        // and the certificate store is cleared. The result field
                                        // is 0 when every close succeeded and 1 otherwise.
                                        bool closed = CloseHostConnection(listAddrs);
                                        szap.SetField(DecoderSA.ESAField.SAF_RESULT, closed ? 0 : 1);
                                        certLocalStore.Clear();
                                    }
                                    else
                                    {
                                        // Certificates from ADDITIONAL_TRX_DATA set strictCert.
                                        // Certificates from PULSAR_TAGS are used without it. When
                                        // neither field is present, rcvCertificates stays null.
                                        byte[] fListaddrs = rsppack.GetFieldBin(DecoderSA.ESAField.SAF_ADDITIONAL_TRX_DATA);
                                        string rcvCertificates = null;
                                        bool strictCert = false;
                                        if ((fListaddrs != null) && (fListaddrs.Length > 0))
                                        {
                                            rcvCertificates = Encoding.GetEncoding(1251).GetString(fListaddrs);
                                            strictCert = true;
                                        }
                                        else
                                        {
                                            fListaddrs = rsppack.GetFieldBin(DecoderSA.ESAField.SAF_PULSAR_TAGS);
                                            if ((fListaddrs != null) && (fListaddrs.Length > 0))
                                                rcvCertificates = Encoding.GetEncoding(1251).GetString(fListaddrs);
                                            else
                                                rcvCertificates = null;
                                        }

                                        bool fCertOk = false;
                                        if (!String.IsNullOrEmpty(rcvCertificates))
                                        {
                                            fCertOk = FillCertCollection(rcvCertificates, ref certLocalStore);
                                        }
                                        // fCertOk can stay true only in strict mode. needRSAsend
                                        // is true when a PKCS#12 blob is waiting for its password,
                                        // or whenever the mode is not strict.
                                        fCertOk &= strictCert;
                                        bool needRSAsend = (certLocalStore.cryptPKCS12cert != null) || !strictCert;
                                        
                                        // Result 0 means the hosts are open, 1 that opening
                                        // failed, and 2 that they are open but the device must
                                        // still send secret data encrypted with the RSA key that
                                        // follows. Example: strict certificates with a PFX give 2;
                                        // strict certificates without a PFX give 0.
                                        int settingsResult = OpenHostConnection(listAddrs) ? 0 : 1;
                                        if ((settingsResult == 0) && strictCert && needRSAsend)
                                            settingsResult = 2;
                                        szap.SetField(DecoderSA.ESAField.SAF_RESULT, settingsResult);

                                        // open host connection. Create SSL Channel
                                        if (tcpClients.Count > 0)
                                        {
                                            // TLS is built now in two cases only: strict
                                            // certificates parsed with no PFX pending, or no
                                            // certificates received at all with a certificate name
                                            // configured. A failure on one client is logged and
                                            // the next one is still tried; the result field is not
                                            // changed.
                                            if (((fCertOk) && !needRSAsend) || (!String.IsNullOrEmpty(paramOut.SslCertName) && (rcvCertificates == null)))
                                            {
                                                foreach (OutputClient cli in tcpClients)
                                                {
                                                    try
                                                    {
                                                        string certName = GetCertificationName(paramOut.SslCertName, certLocalStore);
                                                        cli.CreateSslStream(certName, certLocalStore.certCollection, paramOut.CheckCertName);
                                                    }
                                                    catch (Exception ex) { LogHelper.GetTrace.TraceError("Error Create SSL channel 1. {0}", ex.Message); }
                                                }
                                            }
                                        }

                                        // Any earlier key pair is cleared and replaced. The
                                        // exponent goes into DATA_MD5 as ByteArray2String text.
                                        // The modulus goes into FILE_DATA, as ByteArray2String
                                        // text in binary mode or as its raw bytes decoded with
                                        // code page 1251 in text mode.
                                        if (needRSAsend)
                                        {
                                            if (rsaConnector != null)
                                                rsaConnector.Clear();
                                            rsaConnector = new RSACryptoServiceProvider(1024);
                                            RSAParameters exportParams = rsaConnector.ExportParameters(false);
                                            string rsaExp = DecoderSA.ByteArray2String(exportParams.Exponent);
                                            LogHelper.GetTrace.TraceInformation("RSA Modulus: {0}", rsaExp);
                                            szap.SetField(DecoderSA.ESAField.SAF_DATA_MD5, rsaExp);
                                            string rsaMod = DecoderSA.ByteArray2String(exportParams.Modulus);
                                            LogHelper.GetTrace.TraceInformation("RSA open key: {0}", rsaMod);
                                            if (!DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                                rsaMod = Encoding.GetEncoding(1251).GetString(exportParams.Modulus);
                                            szap.SetField(DecoderSA.ESAField.SAF_FILE_DATA, rsaMod);
                                        }
                                    }
                                    szap.TraceFields();

                                    //
                                    // Ответ на команду SAO_SERVICE_SETTINGS ==63 и SAO_SETT_LOCALHOST '16'
                                    //
                                    byte[] msg1, body1;
                                    // The reply is framed like the request. If writing it fails,
                                    // the exchange ends with ERR_DEVICE_EXCHANGE and the transport
                                    // is closed.
                                    szap.MakeBody(out msg1);
                                    TransportSA.GetTransportPacket(msg1, out body1);
                                    err = tranSA.WritePacket(body1);
                                    if (err != TransportSA.Error.OK)
                                    {
                                        string error = TransportSA.GetErrorDescription(err);
                                        LogHelper.GetTrace.TraceWarning(error);
                                        Error = ERROR.ERR_DEVICE_EXCHANGE;
                                        Status = STATUS.END;
                                        tranSA.CloseConnection(); // do connection close
                                        return;
                                    }

                                    // Leaves the switch with fSetResult false, so the loop keeps
                                    // waiting for the next device packet.
                                    break;
                                }
                                // LOCALFILE: action 0 sends FILE_DATA to a host, and any other
                                // action returns bytes already received from a host.
                                case (int)DecoderSA.ESASettingSubOpers.SAO_LOCALFILE:
                                {
                                    DecoderSA szap = new DecoderSA(); // пакет ответа
                                    szap.SetField(DecoderSA.ESAField.SAF_OPER_ID, (int)DecoderSA.ESAOper.SAO_SERVICE_SETTINGS);
                                    szap.SetField(DecoderSA.ESAField.SAF_CMD_MODE2, settingsSubOper);
                                    bool fSendResult = false;
                                    if (settingsOper == 0)
                                    {
                                        // process send to host local file
                                        string message = rsppack.GetField(DecoderSA.ESAField.SAF_FILE_DATA);
                                        byte[] data;
                                        // Binary mode converts the field text with
                                        // String2ByteArray. Text mode takes the code page 1251
                                        // bytes.
                                        if (DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                            data = DecoderSA.String2ByteArray(message);
                                        else
                                            data = Encoding.GetEncoding(1251).GetBytes(message);

                                        // When data is null, fSendResult stays false and the
                                        // device gets result 1.
                                        if (data != null)
                                        {
                                            fSendResult = true;
                                            if (tcpClients.Count > 0)
                                            {
                                                // Writes to the first connected client and stops
                                                // after a successful write. An exception marks the
                                                // result failed, and the next connected client is
                                                // then tried.
                                                foreach (OutputClient cli in tcpClients)
                                                {
                                                    if (cli.Client.Connected)
                                                    {
                                                        try
                                                        {
                                                            // RemoteEndPoint is read only to log where the bytes
                                                            // are going.
                                                            LogHelper.GetTrace.TraceVerbose("Send {0} byte to host {1}", data.Length, cli.Client.Client.RemoteEndPoint.ToString());
                                                            cli.Write(data, 0, data.Length);
                                                            break;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string remoteEndpoint = "";
                                                            try
                                                            {
                                                                remoteEndpoint = cli.Client.Client.RemoteEndPoint.ToString();
                                                            }
                                                            catch { }
                                                            LogHelper.GetTrace.TraceError("Error send to host {0}: {1}", remoteEndpoint, ex.Message);
                                                            fSendResult = false;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no host clients at all the whole exchange
                                                // ends with ERR_DEVICE_EXCHANGE, and the device gets
                                                // no reply packet.
                                                LogHelper.GetTrace.TraceError("Error send to host. No connection to host");
                                                Error = ERROR.ERR_DEVICE_EXCHANGE;
                                                Status = STATUS.END;
                                                tranSA.CloseConnection(); // do connection close
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // send local file to host and return answer
                                        byte[] answer = null;
                                        if (tcpClients.Count > 0)
                                        {
                                            // Each client is checked once. The first one with
                                            // pending bytes supplies the answer, and each empty
                                            // client costs a 20 ms sleep before the next is
                                            // checked.
                                            foreach (OutputClient cli in tcpClients)
                                            {
                                                try
                                                {
                                                    int bytesAvailable = cli.Client.Available;
                                                    if (bytesAvailable > 0)
                                                    {
                                                        if (cli.SecurityStream == null)
                                                        {
                                                            // Plain connection: reads the smaller of Available
                                                            // and MAX_FILEDATA_SIZE. For example, 70000 pending
                                                            // bytes give a 64512-byte answer and the rest stay
                                                            // queued.
                                                            answer = new byte[(bytesAvailable > MAX_FILEDATA_SIZE) ? MAX_FILEDATA_SIZE : bytesAvailable];
                                                            cli.Read(answer, 0, answer.Length);
                                                        }
                                                        else
                                                        {
                                                            // TLS connection: Available counts encrypted socket
                                                            // bytes, so it only shows that something arrived.
                                                            // ReadSsl fills a full-size buffer, and the answer
                                                            // is cut to the count it returns.
                                                            byte[] temp = new byte[MAX_FILEDATA_SIZE];
                                                            bytesAvailable = cli.ReadSsl(temp, 0, temp.Length);
                                                            answer = new byte[bytesAvailable];
                                                            Array.Copy(temp, answer, answer.Length);
                                                        }
                                                        LogHelper.GetTrace.TraceInformation("Length data from host {1} ...{0}", answer.Length, cli.Client.Client.RemoteEndPoint.ToString());
                                                        fSendResult = true;
                                                        break;
                                                    }
                                                    else
                                                        Thread.Sleep(20);
                                                }
                                                catch (Exception ex)
                                                {
                                                    if (cli.Client.Connected)
                                                        LogHelper.GetTrace.TraceError("Error send to host {0}: {1}", cli.Client.Client.RemoteEndPoint.ToString(), ex.Message);
                                                    else
                                                        LogHelper.GetTrace.TraceError("Error(2) send to host {0}", ex.Message);
                                                    fSendResult = false;
                                                }
                                            }
                                            // If no client had data, FILE_DATA is left out and
                                            // fSendResult stays false, so the device gets result
                                            // 1.
                                            if (answer != null)
                                            {
                                                if (DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                                    szap.SetField(DecoderSA.ESAField.SAF_FILE_DATA, DecoderSA.ByteArray2String(answer));
                                                else
                                                    szap.SetField(DecoderSA.ESAField.SAF_FILE_DATA, Encoding.GetEncoding(1251).GetString(answer));
                                            }
                                        }
                                        else
                                        {
                                            // No host clients at all ends the exchange with
                                            // ERR_DEVICE_EXCHANGE, and no reply is sent.
                                            LogHelper.GetTrace.TraceError("Error, no connection to host");
                                            Error = ERROR.ERR_DEVICE_EXCHANGE;
                                            Status = STATUS.END;
                                            tranSA.CloseConnection(); // do connection close
                                            return;
                                        }
                                    }
                                    // 0 for success, 1 for failure, written for both the send
                                    // action and the read action.
                                    szap.SetField(DecoderSA.ESAField.SAF_RESULT, fSendResult ? 0 : 1);
                                    szap.TraceFields();
                                    //
                                    // Ответ на команду SAO_SERVICE_SETTINGS ==63 и SAO_SETT_LOCALFILE '17'
                                    //
                                    byte[] msg1, body1;
                                    szap.MakeBody(out msg1);
                                    TransportSA.GetTransportPacket(msg1, out body1);
                                    err = tranSA.WritePacket(body1);
                                    if (err != TransportSA.Error.OK)
                                    {
                                        string error = TransportSA.GetErrorDescription(err);
                                        LogHelper.GetTrace.TraceWarning(error);
                                        Error = ERROR.ERR_DEVICE_EXCHANGE;
                                        Status = STATUS.END;
                                        tranSA.CloseConnection(); // do connection close
                                        return;
                                    }
                                    break;
                                }
                                // PFXCERT: action 0 delivers a PKCS#12 blob, action 1 its
                                // RSA-encrypted password, and action 2 an RSA-encrypted 3DES key
                                // together with a private key encrypted under that key. Any other
                                // action replies with result 1.
                                case (int)DecoderSA.ESASettingSubOpers.SAO_PFXCERT:
                                {
                                    DecoderSA szap = new DecoderSA(); // пакет ответа
                                    szap.SetField(DecoderSA.ESAField.SAF_OPER_ID, (int)DecoderSA.ESAOper.SAO_SERVICE_SETTINGS);
                                    szap.SetField(DecoderSA.ESAField.SAF_CMD_MODE2, settingsSubOper);

                                    int setResult = 1;
                                    if (settingsOper == 0)
                                    {
                                        // cert file (pkcs12)
                                        if (DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                            certLocalStore.cryptPKCS12cert = rsppack.GetFieldBin(DecoderSA.ESAField.SAF_FILE_DATA);
                                        else
                                            certLocalStore.cryptPKCS12cert = Encoding.GetEncoding(1251).GetBytes(rsppack.GetField(DecoderSA.ESAField.SAF_FILE_DATA));
                                        // First tries the blob with an empty password. The code
                                        // handles 2 by sending a fresh RSA public key for the
                                        // password, and 0 by building TLS at once; any other value
                                        // is sent back as it is.
                                        setResult = certLocalStore.ParsePKCS12("");
                                        if (setResult == 2)
                                        {
                                            // need send paswword cert (pfx)
                                            // generate RSA keypair
                                            if (rsaConnector != null)
                                                rsaConnector.Clear();
                                            rsaConnector = new RSACryptoServiceProvider(1024);
                                            RSAParameters exportParams = rsaConnector.ExportParameters(false);
                                            string rsaExp = DecoderSA.ByteArray2String(exportParams.Exponent);
                                            LogHelper.GetTrace.TraceInformation("RSA Modulus: {0}", rsaExp);
                                            szap.SetField(DecoderSA.ESAField.SAF_DATA_MD5, rsaExp);
                                            string rsaMod = DecoderSA.ByteArray2String(exportParams.Modulus);
                                            LogHelper.GetTrace.TraceInformation("RSA open key: {0}", rsaMod);
                                            if (!DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                                rsaMod = Encoding.GetEncoding(1251).GetString(exportParams.Modulus);
                                            szap.SetField(DecoderSA.ESAField.SAF_FILE_DATA, rsaMod);
                                        }
                                        else
                                        {
                                            // setResult is set back to 1 and becomes 0 if at least
                                            // one client's TLS stream is created.
                                            if (setResult == 0)
                                            {
                                                // Create SSL channel 1
                                                setResult = 1;
                                                foreach (OutputClient cli in tcpClients)
                                                {
                                                    try
                                                    {
                                                        string certName = GetCertificationName(paramOut.SslCertName, certLocalStore);
                                                        cli.CreateSslStream(certName, certLocalStore.certCollection, paramOut.CheckCertName);
                                                        setResult = 0;
                                                    }
                                                    catch (Exception ex) { LogHelper.GetTrace.TraceError("Error Create SSL channel 1. {0}", ex.Message); }
                                                }
                                            }
                                        }
                                    }
                                    else if (settingsOper == 1)
                                    {
                                        // The result stays 1 unless some client gets a TLS stream.
                                        setResult = 1;
                                        // encrypted cert file password RSA
                                        byte[] dataPassword;
                                        if (DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                            dataPassword = rsppack.GetFieldBin(DecoderSA.ESAField.SAF_FILE_DATA);
                                        else
                                            dataPassword = Encoding.GetEncoding(1251).GetBytes(rsppack.GetField(DecoderSA.ESAField.SAF_FILE_DATA));
                                        // The encrypted block must be 1024/8 = 128 bytes, the size
                                        // of the RSA modulus that was sent. Any other length is
                                        // logged and the device gets result 1.
                                        if (dataPassword.Length != (1024 / 8))
                                            LogHelper.GetTrace.TraceWarning("Bad length encrypt data!");
                                        else
                                        {
                                            try
                                            {
                                                if (rsaConnector != null)
                                                {
                                                    // The false argument selects PKCS#1 v1.5 padding.
                                                    // The key pair is cleared right after, so a second
                                                    // password attempt needs a new action 0 to get a new
                                                    // public key.
                                                    byte[] encryptedPassword = rsaConnector.Decrypt(dataPassword, false);
                                                    rsaConnector.Clear();
                                                    rsaConnector = null;
                                                    if (encryptedPassword != null)
                                                    {
                                                        LogHelper.GetTrace.TraceInformation("Password PFX decrypted. Length {0}", encryptedPassword.Length);
                                                        // The decrypted bytes are decoded with code page
                                                        // 1251 as the PFX password. ParsePKCS12 runs once
                                                        // for each client before its TLS stream is built.
                                                        string strPass = Encoding.GetEncoding(1251).GetString(encryptedPassword);
                                                        foreach (OutputClient cli in tcpClients)
                                                        {
                                                            try
                                                            {
                                                                if (certLocalStore.ParsePKCS12(strPass) == 0)
                                                                {
                                                                    string certName = GetCertificationName(paramOut.SslCertName, certLocalStore);
                                                                    cli.CreateSslStream(certName, certLocalStore.certCollection, paramOut.CheckCertName);
                                                                    setResult = 0;
                                                                }
                                                            }
                                                            catch (Exception ex) { LogHelper.GetTrace.TraceError("Error Create SSL channel 2. {0}", ex.Message); }
                                                        }
                                                    }
                                                }
                                                else
                                                    LogHelper.GetTrace.TraceError("RSA provider null!");
                                            }
                                            catch (Exception ex) { LogHelper.GetTrace.TraceError("Error parse PFX and Create SSL channel (3). {0}", ex.Message); }
                                        }

                                    }
                                    else if (settingsOper == 2)
                                    {
                                        setResult = 1;
                                        // encrypted cert private key PEM .. 3DES
                                        byte[] dataPassword = rsppack.GetFieldBin(DecoderSA.ESAField.SAF_DATA_MD5);// on 69
                                        // The RSA-encrypted 3DES key is read from DATA_MD5 as
                                        // binary whatever the field mode, and it must also be 128
                                        // bytes.
                                        if (dataPassword.Length != (1024 / 8))
                                            LogHelper.GetTrace.TraceWarning("Bad length encrypt data!(3DES)");
                                        else
                                        {
                                            try
                                            {
                                                if (rsaConnector != null)
                                                {
                                                    byte[] encryptedPassword = rsaConnector.Decrypt(dataPassword, false);
                                                    rsaConnector.Clear();
                                                    rsaConnector = null;
                                                    if (encryptedPassword != null)
                                                    {
                                                        LogHelper.GetTrace.TraceInformation("Key 3DES decrypted. Length {0}", encryptedPassword.Length);
                                                        byte[] doubleEncryptedData;
                                                        if (DecoderSA.CheckFieldBinary(DecoderSA.ESAField.SAF_FILE_DATA))
                                                            doubleEncryptedData = rsppack.GetFieldBin(DecoderSA.ESAField.SAF_FILE_DATA);
                                                        else
                                                            doubleEncryptedData = Encoding.GetEncoding(1251).GetBytes(rsppack.GetField(DecoderSA.ESAField.SAF_FILE_DATA));

                                                        TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                                                        // The key size comes from the decrypted key length:
                                                        // 16 bytes give 128 bits and 24 bytes give 192. ECB
                                                        // mode ignores the zero IV.
                                                        des.KeySize = encryptedPassword.Length * 8;
                                                        des.Key = encryptedPassword;
                                                        des.IV = new byte[8];
                                                        des.Mode = CipherMode.ECB;
                                                        des.Padding = PaddingMode.Zeros;

                                                        // The ciphertext is written through the decryptor
                                                        // into a MemoryStream, and FlushFinalBlock completes
                                                        // the last block. With zero padding, trailing zero
                                                        // bytes stay in the output.
                                                        MemoryStream ms = new MemoryStream();
                                                        using (CryptoStream encStream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                                                        {
                                                            encStream.Write(doubleEncryptedData, 0, doubleEncryptedData.Length);
                                                            encStream.FlushFinalBlock();
                                                            encStream.Close();
                                                        }
                                                        byte[] encryptedFile = ms.ToArray();
                                                        ms.Close();

                                                        // The plaintext is taken as ASCII PEM with the
                                                        // padding zeros trimmed. The key is attached to the
                                                        // client certificate, and TLS is then built only on
                                                        // connected clients.
                                                        if (AppendPrivateKey(new ASCIIEncoding().GetString(encryptedFile).TrimEnd('\0'), ref certLocalStore))
                                                        {
                                                            foreach (OutputClient cli in tcpClients)
                                                            {
                                                                try
                                                                {
                                                                    if (cli.Client.Connected)
                                                                    {
                                                                        string certName = GetCertificationName(paramOut.SslCertName, certLocalStore);
                                                                        cli.CreateSslStream(certName, certLocalStore.certCollection, paramOut.CheckCertName);
                                                                        setResult = 0;
                                                                    }
                                                                }
                                                                catch (Exception ex) { LogHelper.GetTrace.TraceError("Error Create SSL channel 4. {0}", ex.Message); }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex) { LogHelper.GetTrace.TraceError("Error parse private key and Create SSL channel (5). {0}", ex.Message); }
                                        }
                                    }
                                    // Replies with 0 when at least one TLS stream was created and
                                    // 1 otherwise, or with the ParsePKCS12 result for action 0.
                                    szap.SetField(DecoderSA.ESAField.SAF_RESULT, setResult);
                                    szap.TraceFields();

                                    //
                                    // Ответ на команду SAO_SERVICE_SETTINGS ==63 и SAO_SETT_PFXCERT '18'
                                    //
                                    byte[] msg1, body1;
                                    szap.MakeBody(out msg1);
                                    TransportSA.GetTransportPacket(msg1, out body1);
                                    err = tranSA.WritePacket(body1);
                                    if (err != TransportSA.Error.OK)
                                    {
                                        string error = TransportSA.GetErrorDescription(err);
                                        LogHelper.GetTrace.TraceWarning(error);
                                        Error = ERROR.ERR_DEVICE_EXCHANGE;
                                        Status = STATUS.END;
                                        tranSA.CloseConnection(); // do connection close
                                        return;
                                    }
                                    break;
                                }
                                default:
                                    // An unknown sub-operation is not answered here; fSetResult
                                    // makes the packet the final response.
                                    fSetResult = true;
                                    break;
                            }
                        }
                        else
                            fSetResult = true;
                        // Handled sub-operations have already replied, so polling goes on for the
                        // real response.
                        if (!fSetResult)
                            continue;
                    }
                    else if (operID == (int)DecoderSA.ESAOper.SAO_GUICONTROL)
                    {
                        // control
                        processGui.setTransport(tranSA);
                        // GUI control packets that arrive during the exchange go to processGui,
                        // and polling continues.
                        processGui.Start(rsppack);
                        continue;
                    }

                    // Any other packet ends the loop as the final response, decoded into a new
                    // SAresponse.
                    SAresponse = new SAPacket();
                    FillResponse(SAresponse, rsppack);
                    break;
                }
                else
                {
                    // A failed or timed-out read ends the exchange with ERR_DEVICE_EXCHANGE. Only
                    // the link is closed here; host clients stay open until Dispose.
                    string error = TransportSA.GetErrorDescription(err1);
                    LogHelper.GetTrace.TraceWarning(error);
                    Error = ERROR.ERR_DEVICE_EXCHANGE;
                    Status = STATUS.END;
                    connect.Close();
                    return;
                }
            }


            // Only a cancel with no response counts as ERR_CANCEL. A Stop or DISPOSED that ends
            // the loop without a response falls through to the normal close below with Error OK.
            if ((SAresponse == null) && (Flag == FLAG.CANCELLED))
            {
                tranSA.CloseConnection(); // do connection close
                connect.Dispose();
                CloseTcpConnections();
                Error = ERROR.ERR_CANCEL;
                Status = STATUS.END;
                return;
            }

            if (paramOut.ConfirmOperation)
            {
                if (SAresponse != null)
                {
                    // After a response the store gets "1" and the slip number taken from
                    // VoidCreditCount, or "0" if that is empty. Without a response it gets
                    // "0","0".
                    string slipNum = String.IsNullOrEmpty(SAresponse.VoidCreditCount) ? "0" : SAresponse.VoidCreditCount;
                    ConfirmOperationParameters.SetTransactionData(param, "1", slipNum, true);
                }
                else
                    ConfirmOperationParameters.SetTransactionData(param, "0", "0", true);
            }
            if (paramOut.Send3ACK)
            {
                // Called only when Send3ACK is configured, before the normal close of the
                // transport.
                tranSA.PreCloseConnection();
            }
            tranSA.CloseConnection(); // do connection close
            connect.Dispose();
            CloseTcpConnections();
            // Error is OK even when the loop ended by Stop or DISPOSED with no response. Callers
            // then find nothing copied by GetResponse.
            Error = ERROR.OK;
            Status = STATUS.END;
        }

        /// <summary>
        /// процедура прерывания процесса
        /// </summary>
        public void Stop()
        {
            // Only sets the field. It takes effect when the worker next tests Status, in the inner
            // 30 ms poll or at the top of the loop.
            Status = STATUS.END;
        }

        /// <summary>
        /// Получить результат транзакции
        /// </summary>
        /// <param name="packet"></param>
        public void GetResponse(SAPacket packet)
        {
            // The packet is left unchanged when there is no response yet or the target is null.
            if ((SAresponse != null) && (packet != null))
                SAresponse.CloneTo(packet);
        }

        #endregion

        #region PrivateProcedures
        /// <summary>
        /// Перенос параметров запроса из SA в структуру обработки запроса POS терминала
        /// </summary>
        /// <param name="request"></param>
        /// <param name="reqSA"></param>
        /// <returns></returns>
        static public int FillRequest(ISAPacket request, DecoderSA reqSA)
        {
            // Returns 1 for a null argument, 2 for a packet that is not an SAPacket, and 0
            // otherwise. Integer properties equal to -1 count as absent and are not set. String
            // properties are always passed to SetField.
            if ((request == null) || (reqSA == null))
                return 1;
            if (!(request is SAPacket))
                return 2;
            SAPacket pkt = request as SAPacket;
            reqSA.SetField(DecoderSA.ESAField.SAF_TRX_AMOUNT, pkt.Amount);
            reqSA.SetField(DecoderSA.ESAField.SAF_TRX_ADD_AMOUNT, pkt.AdditionalAmount);
            reqSA.SetField(DecoderSA.ESAField.SAF_TRX_CURRENCY_CODE, pkt.CurrencyCode);
            reqSA.SetField(DecoderSA.ESAField.SAF_TRX_DATE_TIME_HOST, pkt.DateTimeHost);
            if (pkt.CardEntryMode != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_CARD_ENTRY_MODE, pkt.CardEntryMode);
            if (pkt.PINCodingMode != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_PIN_ENTRY_MODE, pkt.PINCodingMode);
            reqSA.SetField(DecoderSA.ESAField.SAF_PAN, pkt.PAN);
            reqSA.SetField(DecoderSA.ESAField.SAF_EXP_DATE, pkt.CardExpiryDate);
            reqSA.SetField(DecoderSA.ESAField.SAF_TRACK2_DATA, pkt.TRACK2);
            reqSA.SetField(DecoderSA.ESAField.SAF_AUTH_CODE, pkt.AuthorizationCode);
            reqSA.SetField(DecoderSA.ESAField.SAF_RRN, pkt.ReferenceNumber);
            reqSA.SetField(DecoderSA.ESAField.SAF_RESPONSE_CODE, pkt.ResponseCodeHost);
            reqSA.SetField(DecoderSA.ESAField.SAF_PIN_DATA, pkt.PinBlock);
            reqSA.SetField(DecoderSA.ESAField.SAF_WORK_KEY_PIN, pkt.PinKey);
            reqSA.SetField(DecoderSA.ESAField.SAF_WORK_KEY_MAC, pkt.WorkKey);
            reqSA.SetField(DecoderSA.ESAField.SAF_ADD_RESPONSE_DATA, pkt.TextResponse);
            reqSA.SetField(DecoderSA.ESAField.SAF_TRX_ORG_DATE_TIME, pkt.TerminalDateTime);
            if (pkt.TrxID != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_TRX_ID, pkt.TrxID);
            if (pkt.OperationCode != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_OPER_ID, pkt.OperationCode);
            if (pkt.TerminalTrxID != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_STAN, pkt.TerminalTrxID);
            reqSA.SetField(DecoderSA.ESAField.SAF_TERMINAL_ID, pkt.TerminalID);
            reqSA.SetField(DecoderSA.ESAField.SAF_MERCHANT_ID, pkt.MerchantID);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETTL_DEB_AMN, pkt.DebitAmount);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETTL_DEB_CNT, pkt.DebitCount);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETTL_CRED_AMN, pkt.CreditAmount);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETTL_CRED_CNT, pkt.CreditCount);
            if (pkt.OrigOperation != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_ORG_OPER_ID, pkt.OrigOperation);
            reqSA.SetField(DecoderSA.ESAField.SAF_MAC, pkt.MAC);
            if (pkt.Status != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_TRX_STATUS, pkt.Status);
            reqSA.SetField(DecoderSA.ESAField.SAF_TRACK2_DATA_MERCH, pkt.AdminTrack2);
            reqSA.SetField(DecoderSA.ESAField.SAF_PIN_DATA_MERCH, pkt.AdminPinBlock);
            reqSA.SetField(DecoderSA.ESAField.SAF_PAN_MERCH, pkt.AdminPAN);
            reqSA.SetField(DecoderSA.ESAField.SAF_EXP_DATE_MERCH, pkt.AdminCardExpiryDate);
            if (pkt.AdminCardEntryMode != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_TRACK2_MODE, pkt.AdminCardEntryMode);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETT_DEB_VOID_AMN, pkt.VoidDebitAmount);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETT_DEB_VOID_CNT, pkt.VoidDebitCount);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETT_CRED_VOID_AMN, pkt.VoidCreditAmount);
            reqSA.SetField(DecoderSA.ESAField.SAF_SETT_CRED_VOID_CNT, pkt.VoidCreditCount);
            if (pkt.ProcessingFlag != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_PROCESSING_FLAG, pkt.ProcessingFlag);
            if (pkt.HostTrxID != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_STAN_HOST, pkt.HostTrxID);
            if (pkt.RecipientAddress != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_RECIPIENT_ADDRESS, pkt.RecipientAddress);
            if (pkt.CardWaitTimeout != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_CARD_TIMEOUT, pkt.CardWaitTimeout);
            if (pkt.CommandMode != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_CMD_MODE1, pkt.CommandMode);
            if (pkt.CommandMode2 != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_CMD_MODE2, pkt.CommandMode2);
            if (pkt.CommandResult != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_RESULT, pkt.CommandResult);
            reqSA.SetField(DecoderSA.ESAField.SAF_DEVICE_SER_NUMBER, pkt.DeviceSerNumber);
            reqSA.SetField(DecoderSA.ESAField.SAF_FILE_DATA, pkt.FileData);
            reqSA.SetField(DecoderSA.ESAField.SAF_FORCED_REQUEST, pkt.CashierRequest);
            reqSA.SetField(DecoderSA.ESAField.SAF_FORCED_RESPONSE, pkt.CashierResponse);
            reqSA.SetField(DecoderSA.ESAField.SAF_ACCOUNT_TYPE, pkt.AccountType);
            reqSA.SetField(DecoderSA.ESAField.SAF_COMMODITY_CODE, pkt.CommodityCode);
            reqSA.SetField(DecoderSA.ESAField.SAF_PAYMENT_DETAILS, pkt.PaymentDetails);
            reqSA.SetField(DecoderSA.ESAField.SAF_PROVIDER_CODE, pkt.ProviderCode);
            reqSA.SetField(DecoderSA.ESAField.SAF_ID_ACQUIRER, pkt.Acquirer);
            reqSA.SetField(DecoderSA.ESAField.SAF_ADDITIONAL_TRX_DATA, pkt.AdditionalData);
            reqSA.SetField(DecoderSA.ESAField.SAF_RECEIPT_DATA, pkt.ReceiptData);
            reqSA.SetField(DecoderSA.ESAField.SAF_RESULT_FILE, pkt.ResultFile);
            reqSA.SetField(DecoderSA.ESAField.SAF_REPORT_FILE, pkt.ReportFile);
            reqSA.SetField(DecoderSA.ESAField.SAF_MODELNO, pkt.ModelNo);
            reqSA.SetField(DecoderSA.ESAField.SAF_FILE_NAME, pkt.FileName);
            reqSA.SetField(DecoderSA.ESAField.SAF_CVV2_DATA, pkt.CVV2);
            reqSA.SetField(DecoderSA.ESAField.SAF_AMOUNT_FEE, pkt.AmountFee);
            reqSA.SetField(DecoderSA.ESAField.SAF_TERMINAL_OUT_ID, pkt.TerminalOutID);
            reqSA.SetField(DecoderSA.ESAField.SAF_MESSAGE, pkt.MessageED);
            // Extra records keep their own ids, cast straight to field numbers, and are set after
            // the named fields. The three status fields that follow come after them.
            foreach (SARecord tlv in pkt.GetFields()) 
                reqSA.SetField((DecoderSA.ESAField)tlv.id, tlv.value); // SAF_02_NOT_USED = 2 и далее...
            if (pkt.TermResponseStatus != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_TERM_RESPONSE_STATUS, pkt.TermResponseStatus);
            if (pkt.TransactionStatus != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_TRANSACTION_STATUS, pkt.TransactionStatus);
            if (pkt.SlipNumber != -1)
                reqSA.SetField(DecoderSA.ESAField.SAF_SLIP_NUMBER, pkt.SlipNumber);
            return 0;
        }

        /// <summary>
        /// Перенос параметров ответа из SA в структуру ответа POS
        /// </summary>
        /// <param name="response"></param>
        /// <param name="decoder"></param>
        /// <returns></returns>
        static public int FillResponse(ISAPacket response, DecoderSA decoder)
        {
            // Walks every field from SAF_TRX_AMOUNT up to, but not including, SAF_UNDEFINED_DATA.
            // Empty fields are skipped, so the response keeps whatever value it had for them.
            if ((response == null) || (decoder == null))
                return 1;
            if (!(response is SAPacket))
                return 2;
            for (DecoderSA.ESAField cmdtag = DecoderSA.ESAField.SAF_TRX_AMOUNT; cmdtag < DecoderSA.ESAField.SAF_UNDEFINED_DATA; cmdtag++)
            {
                string fld = decoder.GetField(cmdtag);
                if (!String.IsNullOrEmpty(fld))
                    switch (cmdtag)
                    {
                        case DecoderSA.ESAField.SAF_TRX_AMOUNT: response.Amount = fld; break;
                        case DecoderSA.ESAField.SAF_TRX_ADD_AMOUNT: response.AdditionalAmount = fld; break;
                        case DecoderSA.ESAField.SAF_TRX_CURRENCY_CODE: response.CurrencyCode = fld; break;
                        case DecoderSA.ESAField.SAF_TRX_DATE_TIME_HOST: response.DateTimeHost = fld; break;
                        // Numeric properties are read again with GetFieldInt. Fields with no named
                        // property are stored through SetField under their field number, for
                        // example SAF_BATCH as 33.
                        case DecoderSA.ESAField.SAF_CARD_ENTRY_MODE: response.CardEntryMode = decoder.GetFieldInt(DecoderSA.ESAField.SAF_CARD_ENTRY_MODE); break;
                        case DecoderSA.ESAField.SAF_PIN_ENTRY_MODE: response.PINCodingMode = decoder.GetFieldInt(DecoderSA.ESAField.SAF_PIN_ENTRY_MODE); break;
                        case DecoderSA.ESAField.SAF_PAN: response.PAN = fld; break;
                        case DecoderSA.ESAField.SAF_EXP_DATE: response.CardExpiryDate = fld; break;
                        case DecoderSA.ESAField.SAF_TRACK2_DATA: response.TRACK2 = fld; break;
                        case DecoderSA.ESAField.SAF_AUTH_CODE: response.AuthorizationCode = fld; break;
                        case DecoderSA.ESAField.SAF_RRN: response.ReferenceNumber = fld; break;
                        case DecoderSA.ESAField.SAF_RESPONSE_CODE: response.ResponseCodeHost = fld; break;
                        case DecoderSA.ESAField.SAF_PIN_DATA: response.PinBlock = fld; break;
                        case DecoderSA.ESAField.SAF_WORK_KEY_PIN: response.PinKey = fld; break;
                        case DecoderSA.ESAField.SAF_WORK_KEY_MAC: response.WorkKey = fld; break;
                        case DecoderSA.ESAField.SAF_ADD_RESPONSE_DATA: response.TextResponse = fld; break;
                        case DecoderSA.ESAField.SAF_TRX_ORG_DATE_TIME: response.TerminalDateTime = fld; break;
                        case DecoderSA.ESAField.SAF_TRX_ID: response.TrxID = decoder.GetFieldInt(DecoderSA.ESAField.SAF_TRX_ID); break;
                        case DecoderSA.ESAField.SAF_OPER_ID: response.OperationCode = decoder.GetFieldInt(DecoderSA.ESAField.SAF_OPER_ID); break;
                        case DecoderSA.ESAField.SAF_STAN: response.TerminalTrxID = decoder.GetFieldInt(DecoderSA.ESAField.SAF_STAN); break;
                        case DecoderSA.ESAField.SAF_TERMINAL_ID: response.TerminalID = fld; break;
                        case DecoderSA.ESAField.SAF_MERCHANT_ID: response.MerchantID = fld; break;
                        case DecoderSA.ESAField.SAF_SETTL_DEB_AMN: response.DebitAmount = fld; break;
                        case DecoderSA.ESAField.SAF_SETTL_DEB_CNT: response.DebitCount = fld; break;
                        case DecoderSA.ESAField.SAF_SETTL_CRED_AMN: response.CreditAmount = fld; break;
                        case DecoderSA.ESAField.SAF_SETTL_CRED_CNT: response.CreditCount = fld; break;
                        case DecoderSA.ESAField.SAF_ORG_OPER_ID: response.OrigOperation = decoder.GetFieldInt(DecoderSA.ESAField.SAF_ORG_OPER_ID); break;
                        case DecoderSA.ESAField.SAF_MAC: response.MAC = fld; break;
                        case DecoderSA.ESAField.SAF_TRX_STATUS: response.Status = decoder.GetFieldInt(DecoderSA.ESAField.SAF_TRX_STATUS); break;
                        case DecoderSA.ESAField.SAF_TRACK2_DATA_MERCH: response.AdminTrack2 = fld; break;
                        case DecoderSA.ESAField.SAF_PIN_DATA_MERCH: response.AdminPinBlock = fld; break;
                        case DecoderSA.ESAField.SAF_PAN_MERCH: response.AdminPAN = fld; break;
                        case DecoderSA.ESAField.SAF_EXP_DATE_MERCH: response.AdminCardExpiryDate = fld; break;
                        case DecoderSA.ESAField.SAF_TRACK2_MODE: response.AdminCardEntryMode = decoder.GetFieldInt(DecoderSA.ESAField.SAF_TRACK2_MODE); break;
                        case DecoderSA.ESAField.SAF_SETT_DEB_VOID_AMN: response.VoidDebitAmount = fld; break;
                        case DecoderSA.ESAField.SAF_SETT_DEB_VOID_CNT: response.VoidDebitCount = fld; break;
                        case DecoderSA.ESAField.SAF_SETT_CRED_VOID_AMN: response.VoidCreditAmount = fld; break;
                        case DecoderSA.ESAField.SAF_SETT_CRED_VOID_CNT: response.VoidCreditCount = fld; break;
                        case DecoderSA.ESAField.SAF_PROCESSING_FLAG: response.ProcessingFlag = decoder.GetFieldInt(DecoderSA.ESAField.SAF_PROCESSING_FLAG); break;
                        case DecoderSA.ESAField.SAF_STAN_HOST: response.HostTrxID = decoder.GetFieldInt(DecoderSA.ESAField.SAF_STAN_HOST); break;
                        case DecoderSA.ESAField.SAF_RECIPIENT_ADDRESS: response.RecipientAddress = decoder.GetFieldInt(DecoderSA.ESAField.SAF_RECIPIENT_ADDRESS); break;
                        case DecoderSA.ESAField.SAF_CARD_TIMEOUT: response.CardWaitTimeout = decoder.GetFieldInt(DecoderSA.ESAField.SAF_CARD_TIMEOUT); break;
                        case DecoderSA.ESAField.SAF_DEVICE_SER_NUMBER: response.DeviceSerNumber = fld; break;
                        case DecoderSA.ESAField.SAF_CMD_MODE1: response.CommandMode = decoder.GetFieldInt(DecoderSA.ESAField.SAF_CMD_MODE1); break;
                        case DecoderSA.ESAField.SAF_CMD_MODE2: response.CommandMode2 = decoder.GetFieldInt(DecoderSA.ESAField.SAF_CMD_MODE2); break;
                        case DecoderSA.ESAField.SAF_RESULT: response.CommandResult = decoder.GetFieldInt(DecoderSA.ESAField.SAF_RESULT); break;
                        case DecoderSA.ESAField.SAF_FILE_DATA: response.FileData = decoder.GetField(DecoderSA.ESAField.SAF_FILE_DATA); break;
                        case DecoderSA.ESAField.SAF_FORCED_REQUEST: response.CashierRequest = fld; break;
                        case DecoderSA.ESAField.SAF_FORCED_RESPONSE: response.CashierResponse = fld; break;
                        case DecoderSA.ESAField.SAF_ACCOUNT_TYPE: response.AccountType = fld; break;
                        case DecoderSA.ESAField.SAF_COMMODITY_CODE: response.CommodityCode = fld; break;
                        case DecoderSA.ESAField.SAF_PAYMENT_DETAILS: response.PaymentDetails = fld; break;
                        case DecoderSA.ESAField.SAF_PROVIDER_CODE: response.ProviderCode = fld; break;
                        case DecoderSA.ESAField.SAF_ID_ACQUIRER: response.Acquirer = fld; break;
                        case DecoderSA.ESAField.SAF_ADDITIONAL_TRX_DATA: response.AdditionalData = fld; break;
                        case DecoderSA.ESAField.SAF_RECEIPT_DATA: response.ReceiptData = fld; break;
                        case DecoderSA.ESAField.SAF_MODELNO: response.ModelNo = fld; break;
                        case DecoderSA.ESAField.SAF_MESSAGE: response.MessageED = fld; break;
                        case DecoderSA.ESAField.SAF_02_NOT_USED: response.SetField(2, fld); break;
                        case DecoderSA.ESAField.SAF_03_NOT_USED: response.SetField(3, fld); break;
                        case DecoderSA.ESAField.SAF_SETTL_CURRENCY_CODE: response.SetField(5, fld); break;
                        case DecoderSA.ESAField.SAF_SETTL_DATE_TIME: response.SetField(7, fld); break;
                        case DecoderSA.ESAField.SAF_20_NOT_USED: response.SetField(20, fld); break;
                        case DecoderSA.ESAField.SAF_22_NOT_USED: response.SetField(22, fld); break;
                        case DecoderSA.ESAField.SAF_HOST_TERMINAL_ID: response.SetField(24, fld); break;
                        case DecoderSA.ESAField.SAF_BATCH: response.SetField(33, fld); break;
                        case DecoderSA.ESAField.SAF_35_NOT_USED: response.SetField(35, fld); break;
                        case DecoderSA.ESAField.SAF_HOST_ID: response.SetField(37, fld); break;
                        case DecoderSA.ESAField.SAF_38_NOT_USED: response.SetField(38, fld); break;
                        case DecoderSA.ESAField.SAF_TRACK1_DATA: response.SetField(44, fld); break;
                        case DecoderSA.ESAField.SAF_45_NOT_USED: response.SetField(45, fld); break;
                        case DecoderSA.ESAField.SAF_CVV2_DATA: response.CVV2 = fld; break;
                        case DecoderSA.ESAField.SAF_CRYPT_ALG: response.SetField(48, fld); break;
                        case DecoderSA.ESAField.SAF_CARD_SEQ_NUMBER: response.SetField(55, fld); break;
                        case DecoderSA.ESAField.SAF_58_NOT_USED: response.SetField(58, fld); break;
                        case DecoderSA.ESAField.SAF_CRYPT_DATA: response.SetField(59, fld); break;
                        case DecoderSA.ESAField.SAF_FILE_NAME: response.FileName = fld; break;
                        case DecoderSA.ESAField.SAF_FILE_ID: response.SetField(61, fld); break;
                        case DecoderSA.ESAField.SAF_DEVICE_TYPE: response.SetField(62, fld); break;
                        case DecoderSA.ESAField.SAF_CMD_MODE3: response.SetField(66, fld); break;
                        case DecoderSA.ESAField.SAF_DATA_LENGTH: response.SetField(68, fld); break;
                        case DecoderSA.ESAField.SAF_DATA_MD5: response.SetField(69, fld); break;
                        case DecoderSA.ESAField.SAF_RANDOM: response.SetField(72, fld); break;
                        case DecoderSA.ESAField.SAF_DATA_TYPE: response.SetField(73, fld); break;
                        case DecoderSA.ESAField.SAF_FILE_DATE_TIME: response.SetField(74, fld); break;
                        case DecoderSA.ESAField.SAF_MKEY_ID: response.SetField(75, fld); break;
                        case DecoderSA.ESAField.SAF_EMV_FLAG: response.SetField(78, fld); break;
                        case DecoderSA.ESAField.SAF_DEVICE_PHIS_NUMBER: response.SetField(84, fld); break;
                        case DecoderSA.ESAField.SAF_LOG_FILE_CMD: response.SetField(85, fld); break;
                        case DecoderSA.ESAField.SAF_RESULT_FILE: response.ResultFile = fld; break;
                        case DecoderSA.ESAField.SAF_REPORT_FILE: response.ReportFile = fld; break;
                        case DecoderSA.ESAField.SAF_PULSAR_TAGS: response.SetField(91, fld); break;
                        case DecoderSA.ESAField.SAF_AMOUNT_FEE: response.AmountFee = fld; break;
                        case DecoderSA.ESAField.SAF_TERMINAL_OUT_ID: response.TerminalOutID = fld; break;
                        case DecoderSA.ESAField.SAF_CURRENT_TIME: response.SetField(94, fld); break;
                        case DecoderSA.ESAField.SAF_NEW_PIN_DATA: response.SetField(95, fld); break;
                        case DecoderSA.ESAField.SAF_PROCESSING_STEP: response.SetField(96, fld); break;
                        case DecoderSA.ESAField.SAF_TRACK3_DATA: response.SetField(97, fld); break;
                        case DecoderSA.ESAField.SAF_98_NOT_USED: response.SetField(98, fld); break;
                        case DecoderSA.ESAField.SAF_99_NOT_USED: response.SetField(99, fld); break;
                        case DecoderSA.ESAField.SAF_100_NOT_USED: response.SetField(100, fld); break;
                        case DecoderSA.ESAField.SAF_101_NOT_USED: response.SetField(101, fld); break;
                        case DecoderSA.ESAField.SAF_102_NOT_USED: response.SetField(102, fld); break;
                        case DecoderSA.ESAField.SAF_103_NOT_USED: response.SetField(103, fld); break;
                        case DecoderSA.ESAField.SAF_104_NOT_USED: response.SetField(104, fld); break;
                        case DecoderSA.ESAField.SAF_105_NOT_USED: response.SetField(105, fld); break;
                        case DecoderSA.ESAField.SAF_TERM_RESPONSE_STATUS: response.TermResponseStatus = decoder.GetFieldInt(DecoderSA.ESAField.SAF_TERM_RESPONSE_STATUS); break;
                        case DecoderSA.ESAField.SAF_TRANSACTION_STATUS: response.TransactionStatus = decoder.GetFieldInt(DecoderSA.ESAField.SAF_TRANSACTION_STATUS); break;
                        case DecoderSA.ESAField.SAF_SLIP_NUMBER: response.SlipNumber = decoder.GetFieldInt(DecoderSA.ESAField.SAF_SLIP_NUMBER); break;
                    }
            }
            return 0;
        }

        private static List<IPEndPoint> ParseIpAddresses(string data)
        {
            // Stays null until the first valid pair, so the caller gets null, not an empty list,
            // when nothing parses.
            List<IPEndPoint> list = null;
            if (!String.IsNullOrEmpty(data))
            {
                // Expects "host;port;host;port". Example: "hostA;5000;hostB;abc" gives one
                // endpoint, because hostB's port is not a number and that pair is skipped.
                string[] list1 = data.Split(';');
                if ((list1.Length == 0) && ((list1.Length % 2) != 0))
                    return null;

                // The loop stops at the first empty host entry. A trailing host with no port after
                // it is ignored, because i+1 must be inside the array.
                for (int i = 0; i + 1 < list1.Length && !String.IsNullOrEmpty(list1[i]); i=i+2)
                {
                    IPAddress sIP = null;
                    // A name that is not an IP literal is resolved through DNS to its first IPv4
                    // address. A SocketException leaves sIP null, and the pair is skipped.
                    if (!IPAddress.TryParse(list1[i], out sIP))
                        try { sIP = Dns.GetHostAddresses(list1[i]).Where(n => n.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault(); } catch (SocketException) { }
                    int sPort;
                    // Ports outside 1..65535 are skipped, as IPEndPoint accepts no larger value.
                    if ((sIP != null) && int.TryParse(list1[i + 1], out sPort))
                        if ((sPort > 0) && (sPort <= UInt16.MaxValue))
                        {
                            IPEndPoint addr = new IPEndPoint(sIP, sPort);
                            if (list == null)
                                list = new List<IPEndPoint>(list1.Length / 2);
                            list.Add(addr);
                        }
                }
            }
            return list;
        }

        private bool OpenHostConnection(List<IPEndPoint> listAddr)
        {
            LogHelper.GetTrace.TraceWarning("Open host connection...");
            // Drops clients that are no longer connected. The scan restarts after each removal,
            // because removing during a foreach would throw.
            if (tcpClients != null)
            {
                bool foundDisconnects = false;
                do
                {
                    foundDisconnects = false;
                    foreach (OutputClient cli in tcpClients)
                    {
                        if (!cli.Client.Connected)
                        {
                            tcpClients.Remove(cli);
                            foundDisconnects = true;
                            break;
                        }
                    }
                }
                while (foundDisconnects);
            }

            // Returns false for a null list. An empty, non-null list opens nothing and still
            // returns true.
            if (listAddr == null)
            {
                LogHelper.GetTrace.TraceWarning("Connection list empty. Open failed!");
                return false;
            }

            foreach (IPEndPoint rHost in listAddr)
            {
                bool innerConnect = true;
                if (tcpClients != null)
                foreach (OutputClient cli in tcpClients)
				{
                    // An endpoint that already has a connected client is not connected again.
                    if (cli.Client.Connected && rHost.Equals(cli.Client.Client.RemoteEndPoint))
                    {
                        LogHelper.GetTrace.TraceWarning("Remote endpoint: {0}, connected: {1}", cli.Client.Client.RemoteEndPoint, cli.Client.Connected);
                        innerConnect = false;
                        break;
                    }
                }
				if (innerConnect)
				{
					try
					{
						TcpClient tcp = new TcpClient();
						LogHelper.GetTrace.TraceWarning("Connecting {0}:{1}", rHost.Address, rHost.Port);
						// BeginConnect with WaitOne gives a timeout of ConnectTimeOut seconds. On
						// timeout the client is closed and a TimeoutException is thrown.
						IAsyncResult ar = tcp.BeginConnect(rHost.Address, rHost.Port, null, tcp);
						WaitHandle wh = ar.AsyncWaitHandle;
						try
						{
							if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(paramOut.ConnectTimeOut), false))
							{
								tcp.Close();
								throw new TimeoutException();
							}
							tcp.EndConnect(ar);
						    LogHelper.GetTrace.TraceWarning("Remote endpoint: {0}, connected: {1}", tcp.Client.RemoteEndPoint, tcp.Client.Connected);
						    // New clients start without TLS. The settings handlers add the TLS
						    // stream later through CreateSslStream.
						    OutputClient cli = new OutputClient(tcp, paramOut);
						    if (tcpClients == null)
						    	tcpClients = new List<OutputClient>();
						    tcpClients.Add(cli);
						}
						catch (Exception ex)
						{
							// The exception is wrapped again with the same message and caught by
							// the outer handler.
							throw new Exception(ex.Message, ex.InnerException);
						}
						finally
						{
							wh.Close();
						}
					}
					catch (Exception ex)
					{
						LogHelper.GetTrace.TraceError("Error TCP connection {0}: {1}", rHost.ToString(), ex.Message);
						// The first failure returns false at once. Endpoints already connected
						// stay in tcpClients, and later endpoints are not tried.
						return false;
					}
				}
            }
            LogHelper.GetTrace.TraceWarning("Open host connection succeeded: {0}", true);
            return true;
        }


        private bool CloseHostConnection(List<IPEndPoint> listAddr)
        {
            LogHelper.GetTrace.TraceWarning("Close host connection...");
            // listAddr is not read; every client in the list is handled.
            bool result = true;

            if (tcpClients != null)
            {
                foreach (OutputClient cli in tcpClients)
                {
                    // A connected client is closed through its TLS stream when one exists, and
                    // otherwise through the TcpClient. Any exception makes the result false.
                    if (cli.Client.Connected && (cli.Client.Client != null))
                    {
                        try
                        {
                            LogHelper.GetTrace.TraceWarning("Close remote endpoint: {0}", cli.Client.Client.RemoteEndPoint);
                            if (cli.SecurityStream != null)
                            {
                                cli.SecurityStream.Close();
                                cli.SecurityStream.Dispose();
                            } else
                            if (cli.Client != null)
                            {
                                cli.Client.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.GetTrace.TraceError("Error close connection {0}: {1}", cli.Client.Client.RemoteEndPoint, ex.Message);
                            result = false;
                        }
                        LogHelper.GetTrace.TraceWarning("Close host connection succeeded: {0}", result);
                    }
                    else
                    {
                        // Clients that are already disconnected are only logged before the list is
                        // cleared.
                        LogHelper.GetTrace.TraceWarning("Close remote endpoint: {0}", cli.Client.Client.RemoteEndPoint);
                        LogHelper.GetTrace.TraceWarning("Close host connection succeeded: {0}", result);
                    }
                }
                tcpClients.Clear();
            }
            LogHelper.GetTrace.TraceWarning("Close host connection finished");
            return result;
        }

        private static string GetCertificationName(string paramName, CertLocalStore store)
        {
            // A configured name is used as it is. Otherwise the CN of the client certificate is
            // taken.
            string certName = paramName;
            if (String.IsNullOrEmpty(certName))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cc = store.GetCertByType(CertLocalStore.CertTypes.CERT_CC);
                if ((cc != null) && !String.IsNullOrEmpty(cc.Subject))
                {
                    // Takes the text after the first "CN=" up to the next comma, or to the end.
                    // Example: "CN=pos01, O=Shop" gives "pos01". With no client certificate or no
                    // CN, the empty or null configured name is returned.
                    int startSubject = cc.Subject.IndexOf("CN=");
                    if (startSubject >= 0)
                    {
                        startSubject += 3;
                        if (startSubject < cc.Subject.Length)
                        {
                            int endSubject = cc.Subject.IndexOf(',', startSubject);
                            if (endSubject < 0)
                                endSubject = cc.Subject.Length;
                            certName = cc.Subject.Substring(startSubject, endSubject - startSubject);
                        }
                    }
                }
            }
            return certName;
        }

        /// <summary>
        /// Markers in the received certificate text. Each one is followed by the PEM block it
        /// labels.
        /// </summary>
        private const string clientcertId = "CC:";
        private const string CACertId = "CA:";

        /// <summary>
        /// Fills certStore from the text. The first CERTIFICATE block after "CC:" is the client
        /// certificate, the first one after "CA:" is the CA, and a "PK" block holds the PKCS#12
        /// bytes. It returns false on any exception or when ParsePKCS12("") returns 1; finding
        /// nothing at all returns true.
        /// </summary>
        private static bool FillCertCollection(string strcerts, ref CertLocalStore certStore)
        {
            try
            {
                // Client nonencrypted certificate
                byte[] idata = GetRawCertData(strcerts, clientcertId);
                if (idata != null)
                {
                    X509Certificate2 clientcert = new X509Certificate2(idata);
                    certStore.Add(clientcert, CertLocalStore.CertTypes.CERT_CC);
                }

                // CA certificate
                byte[] cdata = GetRawCertData(strcerts, CACertId);
                if (cdata != null)
                {
                    X509Certificate2 cacert = new X509Certificate2(cdata);
                    certStore.Add(cacert, CertLocalStore.CertTypes.CERT_CA);
                }
                // PFX
                byte[] certdataASCII = GetRawCertDataASCII(strcerts, PKCS);
                if (certdataASCII != null)
                {
                    certStore.cryptPKCS12cert = certdataASCII; /* Client encrypted certificate PKCS#12 */
                    // Cert
                    if (certStore.ParsePKCS12("") == 1)
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The "PK" block content is turned into bytes with DecoderSA.String2ByteArray, not Base64.
        /// Returns null when there is no such block.
        /// </summary>
        private static byte[] GetRawCertDataASCII(string baseAscii, string prefix)
        {
            string base64str = GetPEMdata(baseAscii, prefix);
            if (!string.IsNullOrEmpty(base64str))
                return DecoderSA.String2ByteArray(base64str);
            return null;
        }

        /// <summary>
        /// Searches from the prefix onward, so the CERTIFICATE block that follows that marker is
        /// the one decoded. A prefix without a block gives null to FromBase64String, which throws;
        /// FillCertCollection catches that.
        /// </summary>
        private static byte[] GetRawCertData(string base64str, string prefix)
        {
            int startIndex = 0;
            if (!String.IsNullOrEmpty(prefix))
            {
                startIndex = base64str.IndexOf(prefix);
                if (startIndex < 0)
                    return null;
            }
            // Convert.FromBase64String skips whitespace, so the line breaks inside the PEM body
            // are fine.
            return Convert.FromBase64String(GetPEMdata(base64str.Substring(startIndex), certificate));
        }

        private const string certificate = "CERTIFICATE";
        private const string PrivateKey = "PRIVATE KEY";
        /// <summary>
        /// Header of the PEM-style block that carries PKCS#12 data in the received certificate
        /// text.
        /// </summary>
        private const string PKCS = "PK";
        private const string RSAPrivateKey = "RSA PRIVATE KEY";

        // PEM constants
        private const string beginCert = "-----BEGIN {0}-----"; //BEGIN CERTIFICATE, BEGIN RSA PRIVATE KEY 
        /// <summary>
        /// Filled in with a header name such as CERTIFICATE or RSA PRIVATE KEY.
        /// </summary>
        private const string endCert = "-----END {0}-----";

        /// <summary>
        /// Returns the text strictly between the begin and end markers, line breaks included, or
        /// null when either marker is missing. Example: "-----BEGIN
        /// CERTIFICATE-----\nabcd\n-----END CERTIFICATE-----" gives "\nabcd\n".
        /// </summary>
        private static string GetPEMdata(string pemstr, string header)
        {
            string beginHeader = string.Format(beginCert, header);
            string endHeader = string.Format(endCert, header);

            int startIndex = pemstr.IndexOf(beginHeader);
            if (startIndex >= 0)
                startIndex += beginHeader.Length;
            else
                return null;

            int endIndex = pemstr.IndexOf(endHeader);
            if (endIndex < 0)
                return null;

            return pemstr.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Создать новое хранилище, или переопределить имя сертификата и перезаписать его в хранилище
        /// </summary>
        /// <param name="filedata"></param>
        /// <param name="store"></param>
        /// <returns></returns>
        private static bool AppendPrivateKey(string filedata, ref CertLocalStore store)
        {
            RSA keyRSA = null;
            // A "PRIVATE KEY" block is decoded as PKCS#8 key info. Because the marker includes the
            // dashes, a "RSA PRIVATE KEY" block does not match here and is handled by the PKCS#1
            // branch below.
            string keyData = GetPEMdata(filedata, PrivateKey);
            if (!string.IsNullOrEmpty(keyData))
                    keyRSA = DualConnectorSSL.opensslkey.DecodePrivateKeyInfo(Convert.FromBase64String(keyData));
            else
            {
                keyData = GetPEMdata(filedata, RSAPrivateKey);
                if (!string.IsNullOrEmpty(keyData))
                    keyRSA = DualConnectorSSL.opensslkey.DecodeRSAPrivateKey(Convert.FromBase64String(GetPEMdata(filedata, RSAPrivateKey)));
            }
            // The key is attached to the client certificate in the store. If that lookup gives
            // null, the assignment throws and false is returned, as it is for any other assignment
            // failure.
            if ((keyRSA != null) && (store != null) && (store.certCollection.Count > 0))
            {
                X509Certificate2 cert = store.GetCertByType(CertLocalStore.CertTypes.CERT_CC);
                try
                {
                    cert.PrivateKey = keyRSA;
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        #region Добавление идентификации

        private static bool AddDCInfo(ref SAPacket SArequest, string driverInfo)
        {
            bool dcInfo = false;
            // Enum.ToObject also accepts undefined codes; those fall to default and add nothing.
            switch ((DecoderSA.ESAOper)Enum.ToObject(typeof(DecoderSA.ESAOper), SArequest.OperationCode))
            {
                case DecoderSA.ESAOper.SAO_SALE:
                case DecoderSA.ESAOper.SAO_CASH:
                case DecoderSA.ESAOper.SAO_REFUND:
                case DecoderSA.ESAOper.SAO_COMPLETE:
                case DecoderSA.ESAOper.SAO_MAIL_ORDER:
                case DecoderSA.ESAOper.SAO_RETURN:
                case DecoderSA.ESAOper.SAO_SERVICES:
                case DecoderSA.ESAOper.SAO_SETTLEMENT:
                case DecoderSA.ESAOper.SAO_PAYMENT:
                    dcInfo = true;
                    break;
                case DecoderSA.ESAOper.SAO_CUSTOMIZED:
                    // Customized operations get the identification only for CommandMode2 20 or 21.
                    if ((SArequest.CommandMode2 == 20) || (SArequest.CommandMode2 == 21))
                        dcInfo = true;
                    break;
                case DecoderSA.ESAOper.SAO_MINI_STATEMENT:
                case DecoderSA.ESAOper.SAO_BILLING_PAYMENT:
                default:
                    break;
            }
            if (dcInfo)
            {
                // Reads the file version of the executing assembly. A null FileVersion adds
                // nothing to the concatenated text.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                if (!String.IsNullOrEmpty(SArequest.ModelNo))
                    SArequest.ModelNo += "^";
                /* SA1 138	Идентификация программных компонент POS-терминала и ДУ в состоянии приёма (не обязательное) 
                 * DC:SW&0000&20xx-xxx&0000&20xx-xxx& 
                 * SA:&xxxx&2009-159&2&
                 * USB:&xxxx&2009-159& */

                SArequest.ModelNo += "CON:SW:DC;" + fvi.FileVersion + ";SA:;2;";
                if (!String.IsNullOrEmpty(driverInfo))
                    SArequest.ModelNo += "USB:" + driverInfo + ";";
                // Only settlement requests get the static timeout, and only when it is above zero,
                // for example "…;120;".
                if ((DecoderSA.ESAOper)Enum.ToObject(typeof(DecoderSA.ESAOper), SArequest.OperationCode) == DecoderSA.ESAOper.SAO_SETTLEMENT)
                    if (timeout > 0)
                        SArequest.ModelNo += timeout + ";";
            }
            return dcInfo;
        }


        private static string GetUsbDriverVersion(string comPort)
        {
            if (string.IsNullOrEmpty(comPort))
                return null;
            // Port names with characters other than letters, digits, underscore, dash, dot or
            // space are rejected before they are put into command text. "COM3" passes.
            if (!Regex.IsMatch(comPort, @"^[\w\-. ]+$"))
                return null;

            try
            {
                // First attempt: wmic, run through cmd with code page 1251. /value makes it print
                // Key=Value lines.
                var sb = $"path Win32_PnPSignedDriver where \"FriendlyName like '%{comPort}%'\" get DriverVersion, Manufacturer /value";

                var p = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "cmd",
                        Arguments = $"/c chcp 1251 > nul & wmic {sb}",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        StandardOutputEncoding = Encoding.GetEncoding(1251)
                    }
                };

                using (var process = p)
                {
                    process.Start();
                    // Waits up to five seconds, killing the process on timeout. The exception then
                    // sends control to the PowerShell attempt.
                    if (!process.WaitForExit(5000))
                    {
                        try { process.Kill(); } catch { }
                        throw new Exception("wmic timeout");
                    }

                    var outA = process.StandardOutput.ReadToEnd();
                    var error = process.StandardError.ReadToEnd();

                    // Any error output, empty output, or a message that names 'wmic' counts as
                    // wmic being unavailable, and the fallback runs.
                    if (!String.IsNullOrEmpty(error)
                        || string.IsNullOrEmpty(outA)
                        || outA.Contains("'wmic'"))
                    {
                        throw new Exception("wmic not found");
                    }

                    string manufacturer = null;
                    string driverVersion = null;

                    // When several drivers match, the last value of each key wins.
                    foreach (var line in outA.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (line.StartsWith("Manufacturer=", StringComparison.OrdinalIgnoreCase))
                            manufacturer = line.Substring("Manufacturer=".Length).Trim();
                        else if (line.StartsWith("DriverVersion=", StringComparison.OrdinalIgnoreCase))
                            driverVersion = line.Substring("DriverVersion=".Length).Trim();
                    }

                    // Both values must be present. If one is missing, the method returns null
                    // without trying PowerShell, which runs only after an exception.
                    if (!string.IsNullOrEmpty(manufacturer) && !string.IsNullOrEmpty(driverVersion))
                        return $"{manufacturer} {driverVersion}";
                }

            }
            catch
            {
                try
                {
                    // Fallback: PowerShell Get-WmiObject takes the first matching driver, and
                    // Format-List prints "Name : Value" lines with UTF-8 output.
                    var psCommand = $"Get-WmiObject Win32_PnPSignedDriver | Where-Object {{$_.FriendlyName -like '*{comPort}*'}} | " +
                                    $"Select-Object -First 1 Manufacturer,DriverVersion | Format-List";

                    var p = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "powershell",
                            Arguments = $"-NoProfile -Command \"[Console]::OutputEncoding=[Text.UTF8Encoding]::new(); {psCommand}\"",
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            StandardOutputEncoding = Encoding.UTF8
                        }
                    };

                    using (var process = p)
                    {
                        process.Start();
                        // A five-second timeout here gives null, not an exception.
                        if (!process.WaitForExit(5000))
                        {
                            try { process.Kill(); } catch { }
                            return null;
                        }
                        var outP = process.StandardOutput.ReadToEnd();

                        string manufacturer = null;
                        string driverVersion = null;

                        foreach (var line in outP.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (line.TrimStart().StartsWith("Manufacturer", StringComparison.OrdinalIgnoreCase))
                            {
                                // Splits at the first colon, so a value that itself contains
                                // colons is kept whole.
                                int pos = line.IndexOf(':');
                                if (pos >= 0) manufacturer = line.Substring(pos + 1).Trim();
                            }
                            else if (line.TrimStart().StartsWith("DriverVersion", StringComparison.OrdinalIgnoreCase))
                            {
                                int pos = line.IndexOf(':');
                                if (pos >= 0) driverVersion = line.Substring(pos + 1).Trim();
                            }
                        }

                        if (!string.IsNullOrEmpty(manufacturer) && !string.IsNullOrEmpty(driverVersion))
                            return $"{manufacturer} {driverVersion}";
                    }
                }
                catch { }
            }
            // Reached when both attempts found no manufacturer and version pair. Any exception in
            // the fallback also ends here.
            return null;
        }

        #endregion
        #endregion
    }
}
