using System;
using System.Collections.Generic;
using System.Net;
using OpenSSL.SSL;

namespace DualConnector
{
    /// <summary>
    /// Configuration settings of the program passed as an argument. Includes all the settings of the program.
    /// </summary>
    public class ConfigParameters
    {
        /// <summary>
        /// Type of logging for the program.
        /// 0 - at all
        /// 1 - system log, use for debug serial connection
        /// 2 - advanced, use for debug ssl connection
        /// 3 - full, use for advanced debug on wire
        /// 4 - verbose, use for console output
        /// </summary>
        public enum LOG_TYPE
        {
            /// <summary>
            /// OFF
            /// </summary>
            NONE = 0,
            /// <summary>
            /// ON - TERMINAL
            /// </summary>
            SYSTEM,
            /// <summary>
            /// ON - TERMINAL, OUTPUT, BINARY
            /// </summary>
            ADVANCED,
            /// <summary>
            /// ON - TERMINAL, OUTPUT, BINARY (RAW)
            /// </summary>
            DEBUG,
            /// <summary>
            /// ON - TERMINAL, OUTPUT, BINARY (RAW), CONSOLE
            /// </summary>
            VERBOSE
        }

        public enum Switch
        {
            OFF,
            ON
        }

        /// <summary>
        /// Type of logging 
        /// </summary>
        public LOG_TYPE logType;
        /// <summary>
        /// Path to logs folder
        /// </summary>
        public string logPath;
        /// <summary>
        /// The period of time to clear old log files
        /// </summary>
        public int logClearTime;
        /// <summary>
        /// Terminal settings. If the application uses COM-port for physical connect then the following parameters are used
        /// </summary>
        public List<DeviceParameters> devices;
        /// <summary>
        /// Connection Settings with the bank
        /// </summary>
        public OutputParameters output;
        /// <summary>
        /// Clear resource after execution
        /// </summary>
        public bool FreeResourceAuto;


        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigParameters()
        { 
            // Logging is off until a caller raises it; LOG_TYPE values are ordered, so each level
            // from SYSTEM up adds outputs to the one below.
            logType = LOG_TYPE.NONE;
            // A null log path is the default, so code that writes logs must handle logPath being
            // unset.
            logPath = null;
            // Old log files are cleared after 30 units of time unless the caller sets another
            // period.
            logClearTime = 30;
            // Capacity 2 only presizes the list; it starts empty and any number of devices can be
            // added.
            devices = new List<DeviceParameters>(2);
            // Output settings are created here, so output is never null after construction.
            output = new OutputParameters();
            FreeResourceAuto = false;
        }
    }

    /// <summary>
    /// Device Parameters
    /// </summary>
    public class DeviceParameters
    {
        /// <summary>
        /// Connect
        /// </summary>
        public enum Connection
        {
            COM,
            IP
        }


        /// <summary>
        /// Type of application
        /// </summary>
        public enum Type
        {
            TERMINAL,
            PINPAD
        }

        public Connection Connect;
        /// <summary>
        /// Type of Device. Use Equipment
        /// </summary>
        public Type TypeDevice;
        /// <summary>
        /// Serial port number. TerminalType = 1 (Application is terminal) - "COM0-COM-7" else the socket number "127.0.0.1:9999"
        /// </summary>
        public string ComPort;
        /// <summary>
        /// The bitrate of the program. When the program is launched in the form of a terminal, the necessary values of the bit rate: 9600,19200,38400 and 115200
        /// </summary>
        public int bauderate;
        /// <summary>
        /// Waiting time terminal 18APDU. Starting from receiving the message. Possible value 0-45000 msec. Preferred range is 3000-5000 msec
        /// </summary>
        public int waitACKms;
        /// <summary>
        /// Waiting time. Terminal 18APDU Starting from sending ACK. Possible values 0-45000 msec. The preferred range is 30000-45000 msec
        /// </summary>
        public int waitPacketms;
        /// <summary>
        /// COM-port setting. waiting for data from the port 200ms
        /// </summary>
        public int readTimeout;
        /// <summary>
        /// IP-address:port
        /// </summary>
        public IPEndPoint ipAddress;
        /// <summary>
        /// IP-address:port
        /// </summary>
        public IPEndPoint ipAddressGUI;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceParameters()
        { 
            // Each new device starts as a serial terminal on COM1; ipAddress and ipAddressGUI stay
            // null until set.
            Connect = Connection.COM;
            TypeDevice = Type.TERMINAL;
            ComPort = "COM1";
            // 115200 is one of the bit rates listed for terminal mode: 9600, 19200, 38400 and
            // 115200.
            bauderate = 115200;
            // 5000 ms is the upper end of the preferred 3000-5000 ms ACK wait; the allowed range
            // is 0-45000 ms.
            waitACKms = 5000;
            // 45000 ms is the upper bound of the allowed packet wait, which also sits inside the
            // preferred 30000-45000 ms range.
            waitPacketms = 45000;
            // The serial port waits 200 ms for incoming data on each read.
            readTimeout = 200;
        }
    }

    /// <summary>
    /// Class with bank information
    /// </summary>
    public class OutputParameters
    {
        public enum SslUse
        {
            /// <summary>
            /// Income setting
            /// </summary>
            OFF,
            /// <summary>
            /// Income setting
            /// </summary>
            ON,
        }

        /// <summary>
        /// Use SSL
        /// </summary>
        public bool IsSsl;

        /// <summary>
        /// Choose version SSL
        /// </summary>
        public SslProtocols SslType;

        /// <summary>
        /// SSL sertificety name
        /// </summary>
        public string SslCertName;

        /// <summary>
        /// Check Common name in ssl connection
        /// </summary>
        public bool CheckCertName;

        /// <summary>
        /// Confirm operation
        /// </summary>
        public bool ConfirmOperation;

        /// <summary>
        /// Send before ACK 3 times
        /// </summary>
        public bool Send3ACK;

        /// <summary>
        /// Connect timeout
        /// </summary>
        public int ConnectTimeOut;

        /// <summary>
        /// Constructor
        /// </summary>
        public OutputParameters()
        {
            // SSL is off by default, so SslType, SslCertName and CheckCertName only matter once
            // IsSsl is set.
            IsSsl = false;
            // The certificate common name is checked by default whenever SSL is turned on.
            CheckCertName = true;
            // SslProtocols.Default leaves the protocol version to the OpenSSL library.
            SslType = SslProtocols.Default;
            ConfirmOperation = false;
            Send3ACK = false;
            // The connect timeout unit is not stated here; the value 20 has to be read with the
            // code that uses it.
            ConnectTimeOut = 20;
        }
    }
}
