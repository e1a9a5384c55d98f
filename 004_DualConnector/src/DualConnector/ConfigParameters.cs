/*
 * Plain settings holders with public fields, whose defaults are set in the constructors.
 * ConfigParameters holds logging options, a device list and output options. DeviceParameters holds
 * one device's link and timing, and OutputParameters holds SSL and confirmation switches.
 */
using System;
using System.Collections.Generic;
using System.Net;
using OpenSSL.SSL;

namespace DualConnector
{
    public class ConfigParameters
    {
        public LOG_TYPE logType;
        public string logPath;
        public int logClearTime;
        public List<DeviceParameters> devices;
        public OutputParameters output;
        public bool FreeResourceAuto;
        public bool binaryFormatField70;

        public enum Switch
        {
            OFF = 0,
            ON
        }

        public enum LOG_TYPE
        {
            NONE = 0,
            SYSTEM,
            ADVANCED,
            DEBUG,
            VERBOSE
        }

        public ConfigParameters()
        {
            logType = LOG_TYPE.NONE;
            logPath = null;
            logClearTime = 30; // по умолчанию 30 дней
            // Capacity 2 only reserves space; the list starts empty until devices are added.
            devices = new List<DeviceParameters>(2);
            output = new OutputParameters();
            FreeResourceAuto = false;
            binaryFormatField70 = false;
        }
    }

    public class DeviceParameters
    {
        public enum Connection
        {
            COM = 0,
            IP
        }

        public enum Type
        {
            TERMINAL = 0,
            PINPAD
        }

        //device
        public Connection Connect;
        public Type TypeDevice;
        public string ComPort;
        public int bauderate;
        public int waitACKms;
        public int waitPacketms;
        public int readTimeout;
        //IP 
        public IPEndPoint ipAddress;
        public IPEndPoint ipAddressGUI;

        /// <summary>
        /// Defaults describe a terminal on COM1 at 115200 baud; both IPEndPoint fields stay null
        /// until set.
        /// </summary>
        public DeviceParameters()
        {
            Connect = Connection.COM;
            TypeDevice = Type.TERMINAL;
            ComPort = "COM1";
            bauderate = 115200;
            waitACKms = 5000;
            waitPacketms = 45000;
            readTimeout = 200;
        }
    }

    public class OutputParameters
    {
        public bool IsSsl;
        public SslProtocols SslType;
        public string SslCertName;
        public bool CheckCertName;
        public bool ConfirmOperation; // по умолчанию выключено
        public bool Send3ACK;
        public int ConnectTimeOut;

        /// <summary>
        /// SslCertName is left null; by default SSL is off and certificate name checking is on.
        /// </summary>
        public OutputParameters()
        {
            IsSsl = false;
            CheckCertName = true;
            SslType = SslProtocols.Default;
            ConfirmOperation = false;
            Send3ACK = false;
            ConnectTimeOut = 20;
        }
        public enum SslUse
        {
            OFF = 0,
            ON
        }
    }
}
