/*
 * Serial-port implementation of INetwork that returns integer status codes and keeps the last
 * failure for GetError. Init chooses the port, falling back to a WMI device search, and builds the
 * SerialPort. Open must follow Init and first takes exclusive access: either a mutex helper keyed
 * by the port number or, when mutexes are off, a Monitor lock held until Close. Read and Write act
 * only while the port is open. Close drains output, closes the port and releases whichever access
 * Open took, and Dispose calls Close before disposing the port.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;

namespace DualConnector {
    class RS232 : INetwork, IDisposable {
        private int number;
        private MutexAccess mutex;

        /// <summary>
        /// Cast to int these are the return codes: OK 0, NO_INIT 1, ERR_INIT_PARAMS 2, NO_OPEN 3,
        /// ERR_OPEN 4, ERR_READ 5, ERR_WRITE 6, ERR_CLOSE 7.
        /// </summary>
        private enum ERR { OK = 0, NO_INIT = 1, ERR_INIT_PARAMS, NO_OPEN, ERR_OPEN, ERR_READ, ERR_WRITE, ERR_CLOSE };

        private ERR _error;
        /// <summary>
        /// Extra detail for the last error, appended once by GetError and then cleared.
        /// </summary>
        private string addErrDescription;
        private SerialPort serial;
        private bool isInit;
        private bool isOpen;
        private string strNumber = "0";
        private bool useMutex = true;
        /// <summary>
        /// Used instead of the mutex when useMutex is off. Monitor requires the Exit in Close to
        /// run on the thread that entered in Open.
        /// </summary>
        private readonly object lockObj = new object();

        public string Name { get; private set; }

        public RS232(bool? useMutex = true) {
            // A null argument counts as true. On runtime version 5.0 or later, mutex use is turned
            // off with a warning and the Monitor lock is used.
            this.useMutex = useMutex ?? true;
            if (this.useMutex && Environment.Version.CompareTo(new Version("5.0")) >= 0) {
                Helpers.LogHelper.GetTrace.TraceWarning("Mutex not supported on .Net " + Environment.Version);
                this.useMutex = false;
            }
            _error = ERR.NO_INIT;
            isInit = false;
            isOpen = false;
            serial = null;
        }

        public int Init(object param) {
            DeviceParameters p = param as DeviceParameters;
            if (p == null) {
                _error = ERR.ERR_INIT_PARAMS;
            } else {
                try {
                    // A configured port that currently exists is used directly. Otherwise the WMI
                    // search runs, and it falls back to the configured name when nothing matches.
                    if (SerialPort.GetPortNames().Contains(p.ComPort))
                        Name = p.ComPort;
                    else {
                        Name = getAvailableComPort(p.ComPort);
                    }

                    // Takes the first run of digits in the name, so "COM7" gives "7" and number 7.
                    // A name without digits gives an empty string and number 0.
                    strNumber = System.Text.RegularExpressions.Regex.Match(Name, @"\d+").Value;
                    Int32.TryParse(strNumber, out number);

                    if (useMutex) {
                        mutex = new MutexAccess(number, strNumber);
                        mutex.SynchronizeAccess();
                    }

                    // The port is only created here, not opened, with the configured baud rate and
                    // read timeout and a 64 KiB read buffer.
                    serial = new SerialPort(Name, p.bauderate) {
                        ReadTimeout = p.readTimeout,
                        ReadBufferSize = 65536
                    };
                    isInit = true;
                    _error = ERR.OK;
                } catch (Exception ex) {
                    _error = ERR.ERR_INIT_PARAMS;
                    addErrDescription = ex.Message;
                }
            }
            return (int)_error;
        }

        private string getAvailableComPort(string defaultPort) {
            // Lists Plug and Play devices whose caption contains "(COM", the usual form for serial
            // port captions.
            const string wmiQueryString = "SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'";
            using (var searcher = new ManagementObjectSearcher(wmiQueryString)) {
                var portNames = SerialPort.GetPortNames();
                var ports = searcher.Get();

                foreach (var port in ports) {
                    var caption = (string)port.GetPropertyValue("Caption");
                    var manufacturer = (string)port.GetPropertyValue("Manufacturer");
                    // Devices without a manufacturer are skipped. Only manufacturers containing
                    // one of the two substrings below, ignoring case, qualify.
                    if (manufacturer == null)
                        continue;
                    if (manufacturer.IndexOf("pax", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        manufacturer.IndexOf("verifone", StringComparison.OrdinalIgnoreCase) >= 0) {
                        // Picks the greatest existing port name found in the caption. A caption
                        // with COM12 also contains "COM1", and Max chooses "COM12". With no match
                        // Max returns null, and the loop moves on.
                        var possibleName = portNames.Where(n => caption.Contains(n)).Max();
                        if (!string.IsNullOrEmpty(possibleName))
                            return possibleName;
                    }
                }
            }
            return defaultPort;
        }

        public int Open(object param) {
            if (!isInit) {
                _error = ERR.NO_INIT;
                return (int)_error;
            }
            // A second Open on an open port reports OK without taking the access again.
            if (isOpen) {
                Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Open() already open");
                _error = ERR.OK;
                return (int)_error;
            }
            if (useMutex) {
                // A mutex helper in an error state fails the open. The description says whether
                // the mutex is missing or not authorized.
                if (mutex.checkError()) {
                    _error = ERR.ERR_OPEN;
                    addErrDescription = !mutex.getExist()
                            ? "Mutex doesn't exist" : "Mutex isn't authorized";
                    return (int)_error;
                }

                try {
                    Helpers.LogHelper.GetTrace.TraceWarning("Wait for the mutex.");
                    mutex.WaitMutex();
                    Helpers.LogHelper.GetTrace.TraceWarning("Entered the mutex.");

                } catch (UnauthorizedAccessException ea) {
                    Helpers.LogHelper.GetTrace.TraceWarning("Unauthorized access: {0}", ea.Message);
                    _error = ERR.ERR_OPEN;
                    addErrDescription = ea.Message;
                    return (int)_error;
                } catch (AbandonedMutexException) {
                    Helpers.LogHelper.GetTrace.TraceWarning("Abandoned mutex, still acquired");
                }
            } else {
                // The lock stays held after Open returns. Only Close or a failed serial.Open below
                // releases it.
                Monitor.Enter(lockObj);
            }

            try {
                Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Open() trying to open");
                serial.Open();
                isOpen = true;
                _error = ERR.OK;
            } catch (Exception ex) {
                Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Open() could not open, releasing mutex");
                // A failed open gives back the access taken above, so a later Open can take it
                // again.
                if (useMutex) {
                    mutex.ReleaseMutex();
                } else {
                    Monitor.Exit(lockObj);
                }
                _error = ERR.ERR_OPEN;
                addErrDescription = ex.Message;
            }
            return (int)_error;
        }

        public int Read(int maxBytes, out byte[] readed) {
            readed = null;
            if (isOpen) {
                try {
                    // maxBytes 0 reads everything buffered. Otherwise at most maxBytes are read,
                    // so maxBytes 10 with 4 bytes waiting reads 4.
                    int count = maxBytes == 0 ? serial.BytesToRead : Math.Min(maxBytes, serial.BytesToRead);
                    if (count > 0) {
                        readed = new byte[count];
                        int readBytes = serial.Read(readed, 0, count);
                        // A short read still returns the buffer of the requested size but reports
                        // ERR_READ.
                        _error = readBytes == count ? ERR.OK : ERR.ERR_READ;
                    } else {
                        // With nothing waiting the result is OK and readed stays null.
                        _error = ERR.OK;
                    }
                } catch (Exception ex) {
                    _error = ERR.ERR_READ;
                    addErrDescription = ex.Message;
                }
            }
            // On a closed port nothing above changes _error, so the previous status is returned
            // and logged as before.
            if (_error == ERR.OK && readed != null) {
                Helpers.LogHelper.GetTrace.TraceWarning("{0}: Receive {1} bytes:", Name, readed.Length);
                Helpers.LogHelper.GetTrace.TraceVerbose(readed);
            }
            return (int)_error;
        }

        public int Write(byte[] wrData) {
            if (isOpen) {
                try {
                    Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Write() trying to write");
                    serial.Write(wrData, 0, wrData.Length);
                    _error = ERR.OK;
                } catch (Exception ex) {
                    _error = ERR.ERR_WRITE;
                    addErrDescription = ex.Message;
                }
            }
            // When the port is closed the previous status is returned, and data is logged only if
            // that status is OK.
            if (_error == ERR.OK && wrData != null) {
                Helpers.LogHelper.GetTrace.TraceWarning("{0}: Written {1} bytes:", Name, wrData.Length);
                Helpers.LogHelper.GetTrace.TraceInformation(wrData);
            }
            return (int)_error;
        }

        public int Close() {
            if (serial != null) {
                try {
                    Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Close() serial != null");
                    
                    if (isOpen) {
                        Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Close() serial is open");
                        
                        // After the flush, waits up to 50 × 20 ms, about one second, for the
                        // output buffer to drain before closing.
                        serial.BaseStream.Flush();
                        for (var i = 0; i < 50 && serial.BytesToWrite > 0; i++) {
                            Helpers.LogHelper.GetTrace.TraceWarning("{0}: Wait write {1} bytes before close. Attempt №{2}", Name, serial.BytesToWrite, i);
                            Thread.Sleep(20);
                        }
                        serial.Close();
                        Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Close() finished");
                    }
                } catch (Exception ex) {
                    _error = ERR.ERR_CLOSE;
                    addErrDescription = ex.Message;
                }
                // Access is released whenever the port was open, even if flushing or closing threw
                // above.
                if (isOpen) {
                    isOpen = false;
                    if (useMutex) {
                        mutex.ReleaseMutex();
                        Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Close() mutex released");
                    } else {
                        Monitor.Exit(lockObj);
                        Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Close() lock released");
                    }
                }
                isOpen = false;
            }
            // Always returns 0. A close failure shows only through GetError.
            return 0;
        }

        public int GetError(out string description) {
            // Gives the enum name, and when detail is present adds ". " and that detail, so a
            // failed open reads "ERR_OPEN. " followed by the exception message.
            description = _error.ToString();
            if (!string.IsNullOrEmpty(addErrDescription)) {
                description += ". ";
                description += addErrDescription;
                addErrDescription = null;
            }
            return (int)_error;
        }

        public void Dispose() {
            Helpers.LogHelper.GetTrace.TraceWarning("Serial Dispose() called");
            // An open port is closed first, so its mutex or lock is released.
            Close();
            if (serial != null) {
                Helpers.LogHelper.GetTrace.TraceWarning("In Serial :: Dispose() serial != null");
                try {
                    serial.Dispose();
                    Helpers.LogHelper.GetTrace.TraceWarning("Serial :: Dispose() succeeded");
                } catch (Exception) {
                    Helpers.LogHelper.GetTrace.TraceWarning("Dispose() serial failed");
                }
            }
        }
    }
}
