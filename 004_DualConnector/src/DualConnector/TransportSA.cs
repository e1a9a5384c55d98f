/*
 * Implements the link layer of a terminal protocol over an INetwork connection. A frame is a start
 * byte (STX for a whole packet, SOH for a part), a two-byte little-endian length, the body and a
 * two-byte CRC; outgoing frames are built and incoming ones checked here. WritePacket drains stale
 * input, sends a frame and waits for ACK, resending on NAK. ReceivePacket collects bytes, parses
 * them with a DecoderSA, answers ACK or NAK and keeps any bytes past a frame for the next call. It
 * can run on a worker thread started by ReceivePacketStart and polled or aborted through
 * ReceiveCheck.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace DualConnector
{
    /// <summary>
    /// Holds one connection, the timeouts in milliseconds and the receive state. WritePacket and
    /// the read step of ReceivePacket lock the same object, so their connection use does not
    /// interleave.
    /// </summary>
    class TransportSA
    {
        /// <summary>
        /// OK, OK_PARTIAL and WAIT are fixed at 0, 1 and 2; the rest follow in order from 3. WAIT
        /// marks a received close-process request; ERR_NAK is what WritePacket returns when its
        /// last attempt was refused.
        /// </summary>
        public enum Error
        {
            OK = 0,
            OK_PARTIAL = 1,          // Received part of packet ('-' sent)
            WAIT = 2,                 // Wait ACK ('-')
            IO_PENDING,              // Not a complete packet - receive the next data
            DATA_LEN_ERROR,          // From timers if they have not come the whole packet
            CRC_ERROR,               // Checksum error
            NO_CONNECT,              // Connect not set
            ERR_WRITE,               // Write error
            NO_ACK_WAIT,             // Did not wait for the ACK
            NO_ACK,                  // Not received confirmation
            ERR_READ,                // Read error
            ERR_TIMEOUT,             // If timeout expires
            ERR_EOT,                 // If Terminal send EOT instead of ACK 
            ERR_PROCESS_READ,        // If in read process
            ERR_NAK,                 // If bank send NAK 
        };

        // Definition of signal characters
        public enum SASignals : byte
        {
            SOH = 0x01,              // Start of packet
            STX = 0x02,              // Start of packet (new)
            ETX = 0x03,              // Ignored character (Use as end of packet)
            EOT = 0x04,              // End of transfer
            ENQ = 0x05,              // Request
            ACK = 0x06,              // Acknowledgement
            NAK = 0x15,              // Rejection
            DLE = 0x10               // Ignored character (control)
        }

        private INetwork connect;            // Terminal connection    
        /// <summary>
        /// ACK wait in milliseconds, 5000 by default. ReceivePacket also uses it as the wait for
        /// the rest of a frame that has started.
        /// </summary>
        private int waitACK;                 // Waiting for ACK
        /// <summary>
        /// Overall wait for one receive attempt in milliseconds, 45000 by default.
        /// </summary>
        private int waitPacket;              // Wait for packet
        /// <summary>
        /// ReceivePacket's timer. OnTimedEvent switches it off on expiry, so Enabled false means it
        /// expired or was stopped.
        /// </summary>
        private readonly System.Timers.Timer oTimer;
        /// <summary>
        /// Set by ReceivePacketStart and kept until ReceiveCheck finds the worker finished or
        /// aborts it; while set, a second start is refused.
        /// </summary>
        private Thread procReceive;
        private DecoderSA threadDecoder;
        /// <summary>
        /// The worker thread writes its ReceivePacket result here and ReceiveCheck reads it.
        /// </summary>
        private volatile Error threadError;
        /// <summary>
        /// ReceiveCheck sets it to make a running ReceivePacket leave its loop; ReceivePacket
        /// clears it on entry.
        /// </summary>
        public volatile bool needStopReceive;
        /// <summary>
        /// Bytes received after a complete frame or part. They are put in front of the next read.
        /// </summary>
        private byte[] previousPacket;
        /// <summary>
        /// Has no entries for OK, WAIT and ERR_NAK, so GetErrorDescription returns null for them.
        /// </summary>
        private static readonly KeyValuePair<Error, string>[] errDescriptionsEN = new[]
                                                         {
                                                             new KeyValuePair<Error, string>(Error.OK_PARTIAL,
                                                                                             "Receive part of packet"),
                                                             new KeyValuePair<Error, string>(Error.IO_PENDING,
                                                                                             "Not a complete package"),
                                                             new KeyValuePair<Error, string>(Error.DATA_LEN_ERROR,
                                                                                             "Does not match the declared and actual data length"),
                                                             new KeyValuePair<Error, string>(Error.CRC_ERROR,
                                                                                             "Control sum error"),
                                                             new KeyValuePair<Error, string>(Error.NO_CONNECT,
                                                                                             "Error set a connection"),
                                                             new KeyValuePair<Error, string>(Error.ERR_WRITE,
                                                                                             "Write to port error"),
                                                             new KeyValuePair<Error, string>(Error.NO_ACK_WAIT,
                                                                                             "Did not wait for the ACK"),
                                                             new KeyValuePair<Error, string>(Error.NO_ACK,
                                                                                             "Received no ACK"),
                                                             new KeyValuePair<Error, string>(Error.ERR_READ,
                                                                                             "Read from port error"),
                                                             new KeyValuePair<Error, string>(Error.ERR_TIMEOUT,
                                                                                             "Timeout expired"),
                                                             new KeyValuePair<Error, string>(Error.ERR_PROCESS_READ,
                                                                                             "In read process"),
                                                             new KeyValuePair<Error, string>(Error.ERR_EOT,
                                                                                             "Received EOT")
                                                         };

        private object locker = new object();

        /// <summary>
        /// Leaves the connection null, so every I/O method returns NO_CONNECT unless the INetwork
        /// constructor is used. threadError starts at ERR_PROCESS_READ.
        /// </summary>
        public TransportSA()
        {
            connect = null;
            previousPacket = null;
            waitACK = 5000;
            waitPacket = 45000;
            oTimer = new System.Timers.Timer();
            oTimer.Elapsed += OnTimedEvent;
            procReceive = null;
            threadDecoder = null;
            threadError = Error.ERR_PROCESS_READ;
            needStopReceive = false;
        }

        public TransportSA(INetwork conn):this()
        {
            connect = conn;
        }

        // Параметры подключения
        public void SetParameters(int tAck)
        {
            waitACK = tAck;
        }
        public void SetParameters(int tAck, int tPacket)
        {
            waitACK = tAck;
            waitPacket = tPacket;
        }

        #region Отправка/прием пакета

        // Отправка пакета
        public Error WritePacket(byte [] packet)
        {
            // Holding the lock keeps ReceivePacket from reading the bytes while this method drains
            // input and waits for the reply.
            lock (locker)
            {
                Error res = Error.NO_CONNECT;

                if (connect != null)
                {
                    // Прочитать весь буфер
                    byte b;
                    // A zero timeout reads one byte at a time and stops at the first empty read,
                    // so leftovers from an earlier exchange are not taken for the reply.
                    while (ReadByte(0, out b) == Error.OK)
                    {
                        Helpers.LogHelper.GetTrace.TraceInformation("Прочитан из буфера байт 0x{0:X2}", b);
                    }
                    res = Error.ERR_WRITE;

                    // Up to three writes. Only a NAK causes a resend; any other reply or a timeout
                    // ends the loop with that result, and a failed write gives ERR_WRITE. Example:
                    // NAK, NAK, ACK returns OK; three NAKs return ERR_NAK.
                    for (var i = 3; i > 0; i--)
                    {
                        if (connect.Write(packet) == 0)
                        {
                            if ((res = waitACKprocess(waitACK)) != Error.ERR_NAK)
                            {
                                break; // если не NAK - выход из цикла
                            }
                        }
                        else
                        {
                            break; // Есть ошибка записи - выход
                        }
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Получить ответ от терминала в течении timeout
        /// </summary>
        /// <param name="timeout">Таймаут ожидания</param>
        /// <returns></returns>
        Error waitACKprocess(int timeout)
        {
            byte pb;
            // Each ReadByte call starts a fresh timeout, so every ENQ restarts the wait. A timeout
            // gives NO_ACK_WAIT; a read error or any byte other than ACK, NAK or ENQ gives NO_ACK.
            do
            {
                var err = ReadByte(timeout, out pb);
                if (err == Error.ERR_TIMEOUT)
                {
                    return Error.NO_ACK_WAIT;
                }
                if (err != Error.OK)
                {
                    break;
                }
                if (pb == (byte)SASignals.NAK)
                {
                    return Error.ERR_NAK;
                }
                if (pb == (byte)SASignals.ACK)
                {
                    return Error.OK;
                }
                if (pb != (byte)SASignals.ENQ)
                {
                    break;
                }
            } while (true);
            return Error.NO_ACK;
        }

        /// <summary>
        /// Послать байт
        /// </summary>
        /// <param name="bSend"></param>
        /// <returns></returns>
        Error SendByte(byte bSend)
        {
            // OK only when Write returns 0, the success code this class expects from the
            // connection.
            var res = Error.NO_CONNECT;
            if (connect != null)
            {
                res = Error.ERR_WRITE;
                var bs = new[] { bSend };
                if (connect.Write(bs) == 0)
                {
                    res = Error.OK;
                }
            }
            return res;
        }

        /// <summary>
        /// Прочитать Байт с таймаутом. Таймаут 0 - без "таймаута"
        /// </summary>
        /// <param name="timeoutms">Таймаут чтения, если 0 - без "таймаута"</param>
        /// <param name="bReaded">Прочитанный байт</param>
        /// <returns></returns>
        public Error ReadByte(int timeoutms, out byte bReaded)
        {
            bReaded = 0;
            Error res = Error.NO_CONNECT;
            if (connect != null)
            {
                res = Error.ERR_READ;
                System.Timers.Timer timer = new System.Timers.Timer();
                byte[] b;
                // With timeout 0 the local timer never starts and Enabled stays false, so the loop
                // runs once: one read, then ERR_TIMEOUT after a 20 ms pause if nothing came.
                if (timeoutms > 0)
                {
                    timer.Elapsed += OnTimedEvent;
                    timer.Interval = timeoutms;
                    timer.Start();
                }
                do
                {
                    // A non-zero return from Read gives ERR_READ at once; a null array with return
                    // 0 means nothing is waiting.
                    if (connect.Read(1, out b) != 0)
                    {
                        break;
                    }
                    if (b != null)
                    {
                        bReaded = b[0];
                        res = Error.OK;
                        break;
                    }
                    // Each empty poll sets ERR_TIMEOUT and sleeps 20 ms until OnTimedEvent
                    // disables the timer. Example: 5000 ms allows about 250 polls if reads return
                    // at once.
                    res = Error.ERR_TIMEOUT;
                    Thread.Sleep(20);
                }
                while (timer.Enabled);
            }
            return res;
        }
        #endregion

        #region  Синхронный приём

        /// <summary>
        /// The worker body. threadDecoder is assigned before the thread starts.
        /// </summary>
        private void ReceiveProcess()
        {
            threadError = ReceivePacket(threadDecoder);
        }

        /// <summary>
        /// Returns 0 when a worker was started. Returns 1 while one is still registered, finished
        /// or not, until ReceiveCheck clears it.
        /// </summary>
        public int ReceivePacketStart(DecoderSA decoder)
        {
            if (procReceive == null)
            {
                procReceive = new Thread(ReceiveProcess);
                threadDecoder = decoder;
                procReceive.Start();
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns OK when no worker is registered. A running worker gives ERR_PROCESS_READ; with
        /// needAbort it is asked to stop, given 10 ms, aborted and unregistered. A finished worker
        /// is unregistered and its result returned once, so the next call returns OK.
        /// </summary>
        public Error ReceiveCheck(bool needAbort)
        {
            if (procReceive !=null)
            {
                if (procReceive.IsAlive)
                {
                    if (needAbort)
                    {
                        needStopReceive = true;
                        Thread.Sleep(10);
                        procReceive.Abort();
                        procReceive = null;
                    }
                    return Error.ERR_PROCESS_READ;
                }
                procReceive = null;
                return threadError;
            }
            return Error.OK;
        }
        /// <summary>
        /// Синхронный прием пакета. Вернет ERR_TIMEOUT если таймаут когда пакет не принят
        /// </summary>
        /// <param name="decoder">Класс с принятым пакетом</param>
        /// <returns></returns>
        public Error ReceivePacket(DecoderSA decoder)
        {
            // Returns NO_CONNECT without a connection and ERR_READ for a null decoder. Otherwise
            // it returns one of the following. OK or WAIT after a whole frame. ERR_EOT.
            // ERR_PROCESS_READ when stopped. ERR_TIMEOUT. ERR_READ when a read fails or three bad
            // frames were rejected.
            byte[] packet = null;
            var err = Error.NO_CONNECT;
            if (connect != null)
            {
                needStopReceive = false;
                err = Error.ERR_READ;
                if (decoder != null)
                {
                    DecoderSA.DecodeErrors derr;
                    // One budget of three, shared by rejected frames and by timeouts; reception
                    // ends when it reaches zero.
                    var pNum = 3; // 3 раза на неправильный пакет
                    while (pNum > 0)
                    {
                        var nbytes = 0;
                        var prevLen = 0;
                        // Each attempt gets the full packet wait again.
                        oTimer.Interval = waitPacket;
                        oTimer.Start();

                        while (oTimer.Enabled && pNum > 0 && !needStopReceive)
                        {
                            byte[] packet1 = null;
                            // Carried-over bytes replace the buffer and count as input, so they
                            // are parsed even if the read brings nothing new.
                            if (previousPacket != null)
                            {
                                packet = new byte[previousPacket.Length];
                                prevLen = previousPacket.Length;
                                previousPacket.CopyTo(packet, 0);
                                previousPacket = null;
                            }
                            lock (locker)
                            {
                                // A non-zero return from Read skips to the break after the lock
                                // and ends reception with ERR_READ.
                                if (connect.Read(0, out packet1) == 0)
                                {
                                    // With nothing new and nothing carried over, wait 20 ms and
                                    // poll again without re-parsing bytes already held.
                                    if ((packet1 == null) && (prevLen == 0))
                                    {
                                        Thread.Sleep(20);
                                        continue;
                                    }
                                    // Принятые байты присоединить к предыдущим
                                    if (packet1 != null)
                                    {
                                        var len = 0;
                                        if (packet != null)
                                        {
                                            len = packet.Length;
                                        }
                                        Array.Resize(ref packet, len+packet1.Length);
                                        packet1.CopyTo(packet, len);
                                    }
                                    // Ожидание ответа
                                    prevLen = 0;
                                    // Reset before parsing; afterwards it holds the count of bytes
                                    // after the parsed frame.
                                    nbytes = 0;
                                    // Разбор полученного пакета
                                    derr = decoder.ParsePacket(packet, ref nbytes);

                                    if (derr == DecoderSA.DecodeErrors.OK)
                                    {
                                        oTimer.Stop();
                                        // Only at exactly Information level is the frame rebuilt
                                        // from decoded fields and logged through TraceDebug, which
                                        // masks card data.
                                        if (Helpers.LogHelper.GetTrace.Switch.Level == System.Diagnostics.SourceLevels.Information)
                                        {
                                            decoder.MakeBody(out var body);
                                            TransportSA.GetTransportPacket(body, out var logPack);
                                            Helpers.LogHelper.GetTrace.TraceDebug(logPack);
                                        }
                                        SendByte((byte)SASignals.ACK);

                                        // A request to close the process is reported as WAIT
                                        // instead of OK.
                                        err = (decoder.GetFieldInt(DecoderSA.ESAField.SAF_OPER_ID) == (int)ESAOperType.OPER_SA_REQUEST_CLOSE_PROCESS) ? 
                                            Error.WAIT : Error.OK;

                                        // Bytes past the frame, such as the start of the next one,
                                        // wait in previousPacket for the next iteration or call.
                                        if (nbytes > 0)
                                        {
                                            // Save cursor to next packet (if any)
                                            previousPacket = new byte[nbytes];
                                            Array.Copy(packet, packet.Length - nbytes, previousPacket, 0, nbytes);
                                            nbytes = 0;
                                        }
                                        break;
                                    }
                                    // A part sent under SOH. It is acknowledged, the buffer is
                                    // cleared and the timer restarts with its current interval;
                                    // the same decoder goes into the next ParsePacket call.
                                    if (derr == DecoderSA.DecodeErrors.OK_PARTIAL)
                                    {
                                        // Часть данных получена
                                        oTimer.Stop();
                                        SendByte((byte)SASignals.ACK);
                                        if (nbytes > 0)
                                        {
                                            // Save cursor to next packet (if any)
                                            previousPacket = new byte[nbytes];
                                            Array.Copy(packet, packet.Length - nbytes, previousPacket, 0, nbytes);
                                            nbytes = 0;
                                        }
                                        packet = null;
                                        oTimer.Start();
                                        continue;
                                    }
                                    // The frame is incomplete, so keep the bytes and wait again:
                                    // waitACK if the buffer starts with STX or SOH, otherwise 1000
                                    // ms. Example: the first 100 bytes of a 300-byte frame leave
                                    // 5000 ms for the rest by default.
                                    if (derr == DecoderSA.DecodeErrors.IO_PENDING
                                        || derr == DecoderSA.DecodeErrors.DATA_LEN_ERROR
                                        || derr == DecoderSA.DecodeErrors.DATA_ERROR)
                                    {
                                        // Ждем окончания получения данных
                                        Thread.Sleep(10);
                                        oTimer.Stop();
                                        oTimer.Interval = ((packet[0] == (byte) SASignals.SOH)
                                                           || (packet[0] == (byte) SASignals.STX))
                                                              ? waitACK
                                                              : 1000;
                                        oTimer.Start();
                                        continue;
                                    }
                                    
                                    // An EOT from the other side ends reception without a reply.
                                    if (derr == DecoderSA.DecodeErrors.ERR_EOT)
                                    {
                                        err = Error.ERR_EOT;
                                        break;
                                    }
                                    // Ошибка в принятом пакете
                                    pNum--;
                                    // Any other decode result, such as a bad CRC, costs one
                                    // attempt, is answered with NAK and restarts the timer with
                                    // its current interval.
                                    SendByte((byte)SASignals.NAK);
                                    // The rejected bytes are dropped, so the resend is parsed on
                                    // its own.
                                    packet = null;
                                    oTimer.Stop();
                                    oTimer.Start();
                                    continue;
                                }
                            }
                            // Reached only when Read failed; every other path inside the lock ends
                            // in continue or break.
                            break;
                        }

                        // The timer is also stopped after a whole frame, so err separates success
                        // (OK or WAIT) from expiry here.
                        if (!oTimer.Enabled)
                        {
                            if (err != Error.OK && err != Error.WAIT)
                            {
                                err = Error.ERR_TIMEOUT;
                                pNum--;
                                // NAK goes out only if data had arrived and attempts remain.
                                if (pNum > 0)
                                {
                                    if (packet != null && packet.Length != 0)
                                    {
                                        SendByte((byte)SASignals.NAK);
                                    }
                                }
                                oTimer.Stop();
                            }
                        }
                        if (needStopReceive)
                        {
                            err = Error.ERR_PROCESS_READ; // Прервано программно!
                        }
                        // Data came but its end did not arrive within the wait, so drop it and
                        // retry with a full packet wait; a timeout with no data ends at once.
                        // Example: 45 s of silence returns ERR_TIMEOUT after one attempt, while a
                        // frame that stops halfway is retried until all three attempts are used.
                        if (err == Error.ERR_TIMEOUT && packet != null && packet.Length != 0)
                        {
                            // Приняли что-то но не дождались продолжения в пределах таймаута
                            packet = null; // сделать еще попытку чтения
                            continue;
                        }
                        break;
                    }
                }
                
            }
            return err;
        }
        #endregion
        #region Закрытие соединения

        /// <summary>
        /// Sends ACK twice, each after a 200 ms pause, without checking the write results.
        /// </summary>
        public void PreCloseConnection()
        {
            if (connect != null)
            {
                var bs = new byte[1];
                bs[0] = (byte)SASignals.ACK;
                Thread.Sleep(200);
                connect.Write(bs);
                Thread.Sleep(200);
                connect.Write(bs);
            }
        }

        /// <summary>
        /// Sends EOT, ignoring the write result, and then closes the connection.
        /// </summary>
        public void CloseConnection()
        {
            if (connect != null)
            {
                // Послать EOT
                var bs = new byte[1];
                bs[0] = (byte)SASignals.EOT;
                connect.Write(bs);
                connect.Close();
            }
        } 
        #endregion

        /// <summary>
        /// Shared by oTimer and the timers made in ReadByte. Switching the timer off makes it fire
        /// once, and that is the expiry signal the loops poll.
        /// </summary>
        static void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            var t = source as System.Timers.Timer;
            if (t != null)
            {
                t.Enabled = false;
            }
        }

        #region Обслуживающие функции

        /// <summary>
        /// Получить описание ошибки
        /// </summary>
        /// <param name="err">Ошибка</param>
        /// <returns></returns>
        public static string GetErrorDescription(Error err)
        {
            // Linear search; a value with no entry gives null.
            foreach (var pair in errDescriptionsEN)
            {
                if (pair.Key == err)
                {
                    return pair.Value;
                }
            }
            return null;
        }

		/// <summary>
		///  Добавляет транспортную обертку
		/// </summary>
		/// <param name="body">Данные</param>
		/// <param name="packet">Транспортный пакет</param>
		/// <returns></returns>
		public static Error GetTransportPacket(byte[] body, out byte[] packet)
		{
			return GetTransportPacket(body, out packet, true);
		}

        /// <summary>
        /// Добавляет транспортную обертку
        /// </summary>
        /// <param name="body">Данные</param>
        /// <param name="packet">Транспортный пакет</param>
        /// <param name="fullPacket">true - пакет целиком (STX), false - часть пакета (SOH)</param>
        /// <returns></returns>
        public static Error GetTransportPacket(byte[] body, out byte[] packet, bool fullPacket)
        {
            // Layout: start byte, length low and high byte, body, then the CRC low and high byte
            // over everything before it. Example: a 3-byte body gives 8 bytes, STX 03 00 b0 b1 b2
            // and two CRC bytes; a null or empty body gives a 5-byte frame with length 0. The
            // length field keeps only the low 16 bits of the body length, and the method always
            // returns OK.
            if (body != null && body.Length > 0)
            {
                packet = new byte[3 + body.Length + 2];   // STX + Длина + Данные + CRC
                packet[0] = (byte)(fullPacket ? SASignals.STX : SASignals.SOH);
                packet[1] = (byte)body.Length; // data length low byte
                packet[2] = (byte)(body.Length >> 8); // High
                body.CopyTo(packet, 3);
            }
            else
            {
               packet = new byte[5];  // Пустой пакет STX + 0A + 00 + CRC
               packet[0] = (byte)(fullPacket ? SASignals.STX : SASignals.SOH);
               packet[1] = 0; // data length low byte
               packet[2] = 0; // High
            }
            // Crc16SA returns a byte-swapped value, so writing its low byte first puts the
            // register's high byte first. GetPacketBody reads the value back in the same
            // low-then-high order.
            var crc16 = Crc16SA(packet, 0, packet.Length - 2);
            packet[packet.Length - 2] = (byte)crc16; // CRC16 low
            packet[packet.Length - 1] = (byte)(crc16 >> 8); // CRC16 High
            return Error.OK;
        }

		/// <summary>
		///  Получить данные из транспортного пакета
		/// </summary>
		/// <param name="request">Транспортный пакет</param>
		/// <param name="body">Данные</param>
		/// <param name="lenNextRequest">Длина следующего пакета</param>
		/// <returns></returns>
		public static Error GetPacketBody(byte[] request, out byte[] body, ref int lenNextRequest)
		{
			// Returns IO_PENDING below 5 bytes or with no STX or SOH yet, DATA_LEN_ERROR when the
			// declared body and CRC are not all present, and CRC_ERROR on a mismatch. A valid
			// frame gives OK_PARTIAL for SOH and OK for STX. Bytes before the start byte are
			// skipped, and on every error body is a one-byte array.
			bool isFullPacket = true;
			int len = 0;
			body = new byte[1]; // Для пустого пакета
			if (request.Length < 5)
			{
				return Error.IO_PENDING;
			}
			// Проверить наличие stx
			int i = 0;
			while (i < request.Length)
			{
				var b = (SASignals)request[i];
				if (b == SASignals.STX)
				{
					break;
				}
				if (b == SASignals.SOH)
				{
					isFullPacket = false;
					break;
				}
				i++;
			}
			if (i >= request.Length)
			{
				return Error.IO_PENDING; // Начало пакета ещё не получено
			}
			int stckHeader = i;   // Начало header

			i++;                        // пропустить stx
			if (i + 1 >= request.Length)
			{
				return TransportSA.Error.DATA_LEN_ERROR; // Пакет не прочитан полностью
			}
			// получить длину пакета
			var fLen = (ushort)(request[i] + (request[i + 1] << 8));
			// After the start byte the frame needs two length bytes, fLen body bytes and two CRC
			// bytes.
			if (fLen > (request.Length - i - 2 - 2))
			{
				return TransportSA.Error.DATA_LEN_ERROR; // Пакет не прочитан полностью
			}
			if (fLen <= (request.Length - i - 2 - 2))
			{
				len = fLen;
				// lenNextRequest is set only when bytes follow the frame and is left unchanged
				// otherwise. Example: 12 bytes with STX at 0 and length 3 make an 8-byte frame, so
				// it becomes 4.
				if (fLen < (request.Length - i - 2 - 2))
				{
					// В буфере есть следующий пакет - сохранить его в NextPacket
					lenNextRequest = request.Length - i - 2 /*length*/ - 2 /*Crc*/ - fLen;
				}
			}
			// Пакет корректен (хотя может быть и не получен весь)
			len = fLen;
			i += 2; // Пропустить len
					// Проверка контрольной суммы
			ushort crc = (ushort)(request[len + i] + (request[len + i + 1] << 8));
			// The CRC covers the start byte, the length and the body.
			if (crc != Crc16SA(request, stckHeader, i + len - stckHeader))
			{
				return Error.CRC_ERROR; // Неверная контрольная сумма
			}
			body = new byte[len];
			Array.Copy(request, i, body, 0, body.Length);
			if (!isFullPacket)
			{
				return Error.OK_PARTIAL; // Часть данных получена
			}

			return Error.OK;
		}

		// Считает CRC SA пакета. Чтобы получить crc всего пакета, выше до нее idx - 3 (stx и размер)
		public static UInt16 Crc16SA(Byte[] pBuf, int indexBegin, int lSize)
        {
            // Returns 0 for an empty range, a null buffer or a range past the end.
            if ((lSize < 1) || (pBuf == null) || (indexBegin + lSize > pBuf.Length))
            {
                return 0;
            }
            // The register starts at 0, and each byte is fed most significant bit first.
            UInt32 DT = 0;
            for (; lSize > 0; lSize--)
            {
                UInt32 DK;
                UInt32 W2;
                DK = pBuf[indexBegin++];
                for (int i = 0; i < 8; i++)
                {
                    UInt32 BQ;
                    int BL;
                    int BF;

                    // BQ is the data bit XOR register bit 15, BL is BQ XOR bit 14, and BF is BQ
                    // XOR bit 1. After the shift they become bits 0, 15 and 2, an MSB-first CRC-16
                    // step with polynomial 0x8005.
                    BQ = ((((DK & 0x80) != (0)) && ((DT & 0x8000) != (0))) || (((DK & 0x80) == (0)) && ((DT & 0x8000) == (0))) ? (uint)(0) : (uint)(1));
                    BL = (((BQ != (0)) && ((DT & 0x4000) != (0))) || ((BQ == (0)) && ((DT & 0x4000) == (0))) ? 0 : 1);
                    BF = (((BQ != (0)) && ((DT & 0x2) != (0))) || ((BQ == (0)) && ((DT & 0x2) == (0))) ? 0 : 1);
                    DT = DT << 1;
                    DK = DK << 1;
                    W2 = DT;
                    // Bits above 15 left by the 32-bit shift are never read, and the final cast
                    // drops them.
                    DT = W2 | ((BQ == 0 ? (uint)(0) : (uint)(1)));
                    DT = (((uint)BF) != 0 ? (DT | 0x4) : (DT & 0xfffb));
                    DT = (((uint)BL) != 0 ? (DT | 0x8000) : (DT & 0x7fff));
                }
            }

            // Swaps the two bytes of the 16-bit register: 0x1234 is returned as 0x3412.
            return (UInt16)(((UInt16)DT << 8) + ((UInt16)DT >> 8));
        }

        #endregion

    }
   

}
