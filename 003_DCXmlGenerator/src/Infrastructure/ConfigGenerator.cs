/*
 * Builds the DualConnector.xml text by hand from string templates and writes it next to the
 * executable. Callers pass each setting as a string through the Set methods; some of these
 * validate the input and store null when it is bad. Initialize fills the option lists that the
 * getters return. Generate then appends template fragments in a fixed order, leaving out optional
 * elements whose value is empty or not ON, and returns false on any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DC.XmlGenerator.Enums;
using System.Windows.Forms;

namespace DC.XmlGenerator.Infrastructure
{
    public class ConfigGenerator
    {
        //Имена опций для записи в файл кофигурации и файла шаблона конфигурации

        //Тип лога
        private string _currentLogType;

        //Путь к папке с логами
        private string _currentLogPath;

        //Время для очистки логов 
        private string _currentLogClearTime;

        //Освобождать ресурсы перед уничтожением
        private string _currentFreeResource;

        //Подтверждать смену режимов работы прибора
        private string _currentConfirmOperation;

        //Отправлять 3 дополнительных запроса
        private string _currentSend3Ack;

        //Тип подключения: COM, Ethernet
        private string _currentConnectionsType;

        //Номер порта COM
        private string _currentPortNumber;

        //Скорость передачи COM
        private string _currentPortBaudrate;

        //IP адрес для Ethernet
        private string _currentIpAddress;

        //Порт IP адреса для Ethernet
        private string _currentIpPort;

        //Состояние SSL для передачи на сервер - Вкл или Выкл
        private string _currentSslState;

        //Тип SSL для передачи на сервер - протокол SSL3 или TLS
        private string _currentSslType;

        // Справочники для вывода в комбобоксы

        //Включенность режимов работы
        private List<string> _logTypeList;

        //Вкл - Выкл
        private List<string> _switchList;

        //Типы подключений: COM(Номера)
        private List<string> _connectionsTypeList;

        //Номера COM портов
        private List<string> _portNumberList;

        //Скорости COM
        private List<string> _portBaudrateList;

        //Типы SSL
        private List<string> _sslTypeList;

        //Имя файла для записи конфигурации
        private const string _configFileName = "DualConnector.xml";


        //Сеттеры для настроек
        public void SetCurrentLogType(string logType)
        {
            // Stored unchecked and written verbatim into LOG/TYPE; string.Format turns a null into
            // an empty TYPE element.
            _currentLogType = logType;
        }

        public void SetCurrentLogPath(string logPath)
        {
            // The folder must exist at the moment of the call. An empty or missing folder stores
            // null, and Generate then leaves PATH out entirely.
            if (!string.IsNullOrEmpty(logPath) && Directory.Exists(logPath))
            {
                _currentLogPath = logPath;
            }
            else
            {
                _currentLogPath = null;
            }
        }

        public void SetCurrentLogClearTime(string logClearTime)
        {
            // Only whole numbers from 1 to 365 are kept, stored as the caller's text. For example
            // "30" is stored, while "0", "366" or "abc" store null, which drops CLEARTIME from the
            // output.
            if (int.TryParse(logClearTime, out int clearTime) && (clearTime > 0 && clearTime <= 365))
            {
                _currentLogClearTime = logClearTime;
            }
            else
            {
                _currentLogClearTime = null;
            }
        }

        public void SetCurrentFreeResource(string freeResource)
        {
            // Generate writes FREERESOURCE_AUTO only when this equals the name of SwitchState.ON;
            // OFF or any other text omits the element. This must be set before Generate, because a
            // null makes Generate return false.
            _currentFreeResource = freeResource;
        }

        public void SetCurrentConfirmOperation(string confirmOperation)
        {
            // Follows the same rule as the free-resource switch: CONFIRM_OPERATION appears only
            // for the ON name.
            _currentConfirmOperation = confirmOperation;
        }

        public void SetCurrentSend3ACK(string send3Ack)
        {
            // Follows the same rule: TRIPLEACK appears only for the ON name.
            _currentSend3Ack = send3Ack;
        }

        public void SetCurrentConnectionsType(string connectionsType)
        {
            // The COM enum name maps to itself and the Ethernet enum name maps to ethernetName
            // ("IP"), which Generate tests before writing IPADDR. Any other text passes through
            // unchanged, so a raw "IP" also takes the Ethernet branch. The argument must not be
            // null, since Equals is called on it.
            if (connectionsType.Equals(ConnectionType.COM.ToString()))
            {
                _currentConnectionsType = ConnectionType.COM.ToString();
            }
            else if (connectionsType.Equals(ConnectionType.Ethernet.ToString()))
            {
                _currentConnectionsType = ethernetName;
            }
            else
            {
                _currentConnectionsType = connectionsType;
            }
        }

        public void SetCurrentPortNumber(string portNumber)
        {
            // Written to PORT for every connection type, Ethernet included.
            _currentPortNumber = portNumber;
        }

        public void SetCurrentPortBaudrate(string portBaudrate)
        {
            _currentPortBaudrate = portBaudrate;
        }

        public void SetCurrentIPAddress(string address)
        {
            // Used only when the connection type resolved to "IP"; the address and the port are
            // then joined as address:port inside IPADDR.
            _currentIpAddress = address;
        }

        public void SetCurrentIPPort(string port)
        {
            _currentIpPort = port;
        }

        public void SetCurrentSSLState(string state)
        {
            // Must be set before Generate: it is always written to SSL, and it also decides
            // whether SSLTYPE is considered.
            _currentSslState = state;
        }

        public void SetCurrentSSLType(string sslType)
        {
            _currentSslType = sslType;
        }


        //Обобщенный метод инициализации класса
        public void Initialize()
        {
            // Must run before GetPortBaudrateList or GetSslTypeList, which return null until then.
            // Calling it again rebuilds every list from scratch.
            InitializeLogTypeList();
            InitializeSwitchList();
            InitializeConnectionsTypeList();
            InitializePortNumberList();
            InitializePortBaudrateList();
            InitializeSslTypeList();
        }

        //Заполнить список типов Лога
        private void InitializeLogTypeList()
        {
            _logTypeList = new List<string>();
            var enumVals = System.Enum.GetValues(typeof(LogType));
            foreach (LogType val in enumVals)
            {
                // Enum names are stored exactly as ToString gives them, so the entries match the
                // strings the setters and Generate compare against.
                _logTypeList.Add(val.ToString());
            }
        }

        //Заполнить список ВКл - ВЫкл
        private void InitializeSwitchList()
        {
            _switchList = new List<string>();
            var enumVals = System.Enum.GetValues(typeof(SwitchState));
            foreach (SwitchState val in enumVals)
            {
                _switchList.Add(val.ToString());
            }
        }

        //Заполнить список подключений
        private void InitializeConnectionsTypeList()
        {
            _connectionsTypeList = new List<string>();
            var enumVals = System.Enum.GetValues(typeof(ConnectionType));
            foreach (ConnectionType val in enumVals)
            {
                _connectionsTypeList.Add(val.ToString());
            }
        }

        //Заполнить список номеров портов
        private void InitializePortNumberList()
        {
            _portNumberList = new List<string>();
            // Produces COM1 through COM20: i runs from 1 while i < 21, giving twenty entries.
            int countPortNumbers = 20;
            for (int i = 1; i < (countPortNumbers + 1); i++)
            {
                _portNumberList.Add(ConnectionType.COM.ToString() + i);
            }
        }

        //Заполнить список скоростей портов
        private void InitializePortBaudrateList()
        {
            _portBaudrateList = new List<string>();
            var enumVals = System.Enum.GetValues(typeof(PortBaudrate));
            foreach (PortBaudrate val in enumVals)
            {
                // Drops the first three characters of each enum name, so Br115200 becomes
                // "115200". Every PortBaudrate name must be at least three characters long, or
                // Substring throws.
                _portBaudrateList.Add(val.ToString().Substring(3));
            }
        }

        public List<string> GetPortBaudrateList()
        {
            // Returns the list field itself, so changes a caller makes are seen by later callers.
            return _portBaudrateList;
        }

        //Заполнить список типов SSL
        private void InitializeSslTypeList()
        {
            _sslTypeList = new List<string>();
            var enumVals = System.Enum.GetValues(typeof(SslType));
            foreach (SslType val in enumVals)
            {
                _sslTypeList.Add(val.ToString());
            }
        }

        public List<string> GetSslTypeList()
        {
            return _sslTypeList;
        }


        //Метод генерации конфигурации
        public bool Generate()
        {
            // The file always goes to the executable's folder, and an existing file there is
            // overwritten.
            string filePath = Path.Combine(Application.StartupPath, _configFileName);

            try
            {
                // The log path is XML-escaped; the other values are names and numbers.
                string contentToWrite = templateConfigHeader;

                // LOG always contains TYPE; PATH and CLEARTIME appear only when their setters
                // accepted the input.
                contentToWrite += templateConfigLogStart;

                contentToWrite += string.Format(templateConfigLogType, _currentLogType);

                if (!string.IsNullOrEmpty(_currentLogPath))
                {
                    contentToWrite += string.Format(templateConfigLogPath, System.Security.SecurityElement.Escape(_currentLogPath));
                }

                if (!string.IsNullOrEmpty(_currentLogClearTime))
                {
                    contentToWrite += string.Format(templateConfigLogClear, _currentLogClearTime);
                }

                contentToWrite += templateConfigLogEnd;

                
                // The three switches are written only when ON, so OFF is expressed by leaving the
                // element out. A null in any of them throws here, and the method returns false.
                if (_currentFreeResource.Equals(SwitchState.ON.ToString()))
                {
                    contentToWrite += string.Format(templateConfigFreeRes, _currentFreeResource);
                }

                if (_currentConfirmOperation.Equals(SwitchState.ON.ToString()))
                {
                    contentToWrite += string.Format(templateConfigConfOper, _currentConfirmOperation);
                }

                if (_currentSend3Ack.Equals(SwitchState.ON.ToString()))
                {
                    contentToWrite += string.Format(templateConfigSend3ACK, _currentSend3Ack);
                }

                contentToWrite += templateConfigDeviceStart;
                // TYPE, PORT and BAUDRATE are written unconditionally, so a COM port and a
                // baudrate appear even for an Ethernet connection.
                contentToWrite += string.Format(templateConfigConnectionType, _currentConnectionsType);
                contentToWrite += string.Format(templateConfigPortNumber, _currentPortNumber);
                contentToWrite += string.Format(templateConfigPortBaudrate, _currentPortBaudrate);

                // ethernetName is the receiver, so a null connection type does not throw here. For
                // example, address A and port 2000 give <IPADDR>A:2000</IPADDR>.
                if (ethernetName.Equals(_currentConnectionsType))
                {
                    contentToWrite += string.Format(templateConfigEthernet, _currentIpAddress, _currentIpPort);
                }

                contentToWrite += templateConfigPreTail;
                // SSL itself is always written, even when it is OFF.
                contentToWrite += string.Format(templateConfigSSL, _currentSslState);

                if (_currentSslState.Equals(SwitchState.ON.ToString()))
                {
                    // SSLTYPE is added only when SSL is ON and the chosen type equals the name of
                    // SslType.SSL3; with any other type the element is omitted.
                    if (_currentSslType.Equals(SslType.SSL3.ToString()))
                        contentToWrite += string.Format(templateConfigSSLType, _currentSslType);
                }

                contentToWrite += templateConfigTail;

                // The whole document is built in memory first, so a failure while assembling it
                // leaves any existing file untouched.
                File.WriteAllText(filePath, contentToWrite);
                return true;

            }
            catch 
            {
                // Every exception, from a null setting to an I/O error, is swallowed and reported
                // only as false.
                return false;
            }
        }


        // Текст шаблона для формирования файла конфигурации
        private string ethernetName = "IP";

        /// <summary>
        /// Each fragment carries its own tabs and newlines. Joined in Generate's order, the
        /// fragments nest into one indented ROOT element.
        /// </summary>
        private string templateConfigHeader = "<ROOT>\n";
        private string templateConfigLogStart = "\t<LOG>\n";
        private string templateConfigLogType = "\t\t<TYPE>{0}</TYPE>\n";
        private string templateConfigLogPath = "\t\t<PATH>{0}</PATH>\n";
        private string templateConfigLogClear = "\t\t<CLEARTIME>{0}</CLEARTIME>\n";
        private string templateConfigLogEnd = "\t</LOG>\n";
        private string templateConfigFreeRes = "\t<FREERESOURCE_AUTO>{0}</FREERESOURCE_AUTO>\n";
        private string templateConfigConfOper = "\t<CONFIRM_OPERATION>{0}</CONFIRM_OPERATION>\n";
        private string templateConfigSend3ACK = "\t<TRIPLEACK>{0}</TRIPLEACK>\n";
        /// <summary>
        /// Opens DEVICES with a single fixed TERMINAL device and leaves CONNECTION open for the
        /// connection elements.
        /// </summary>
        private string templateConfigDeviceStart = "\t<DEVICES>\n\t\t<DEVICE>\n\t\t\t<TYPE>TERMINAL</TYPE>\n\t\t\t<CONNECTION>\n";

        private string templateConfigConnectionType = "\t\t\t\t<TYPE>{0}</TYPE>\n";
        private string templateConfigPortNumber = "\t\t\t\t<PORT>{0}</PORT>\n";
        private string templateConfigPortBaudrate = "\t\t\t\t<BAUDRATE>{0}</BAUDRATE>\n";
        private string templateConfigEthernet = "\t\t\t\t<IPADDR>{0}:{1}</IPADDR>\n";


        /// <summary>
        /// Closes CONNECTION, adds an SA block with fixed WAITACK and WAITPACKET values, closes
        /// DEVICE and DEVICES, and opens OUTPUT for the SSL elements.
        /// </summary>
        private string templateConfigPreTail = "\t\t\t</CONNECTION>\n\t\t\t<SA>\n\t\t\t\t<WAITACK>6</WAITACK>\n\t\t\t\t<WAITPACKET>45</WAITPACKET>\n\t\t\t</SA>\n\t\t</DEVICE>\n\t</DEVICES>\n\t<OUTPUT>\n";
        private string templateConfigSSL = "\t\t<SSL>{0}</SSL>\n";
        private string templateConfigSSLType = "\t\t<SSLTYPE>{0}</SSLTYPE>\n";
        /// <summary>
        /// CHECKNAME and CERTNAME are constant text; after them OUTPUT and ROOT are closed.
        /// </summary>
        private string templateConfigTail = "\t\t<CHECKNAME>OFF</CHECKNAME>\n\t\t<CERTNAME>No name</CERTNAME>\n\t</OUTPUT>\n</ROOT>\n";
    }
}
