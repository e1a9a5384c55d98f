/*
 * Remembers the terminal's response status and slip number per device connection, keyed by a
 * string built from the connection parameters, and mirrors the entries into a text file in the
 * temp folder. The static constructor loads that file once, SetTransactionData updates an entry
 * and by default rewrites the file, and GetTransactionData reads from memory only. Each file line
 * has the form key,status,slip.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DualConnector
{

    /// <summary>
    /// Static class to store transaction parameters (virtual slip number, match responseNumber code and connect parameters for transaction confirmation).
    /// </summary>
    public static class ConfirmOperationParameters
    {
        /// <summary>
        /// In-memory copy of the file's entries, and the only source GetTransactionData consults.
        /// </summary>
        private static readonly Dictionary<string, ConfirmOperationData> confirmDictionary;
        private const string tempFileName = "DualConnectorData.txt";
        /// <summary>
        /// Built with Destroy, which writes the dictionary back to the file.
        /// </summary>
        private static readonly Destructor _destructor = new Destructor(Destroy);

        /// <summary>
        /// ConfirmOperationParameters class constructor.
        /// </summary>
        static ConfirmOperationParameters()
        {
            confirmDictionary = new Dictionary<string, ConfirmOperationData>();
            readDictionaryFromFile();
        }

        /// <summary>
        /// Remembering the parameters of the transaction.
        /// </summary>
        /// <param name="param">Connect parameters.</param>
        /// <param name="termResponseStatus">Response code from the terminal.</param>
        /// <param name="slipNumber">Number of the virtual slip from the terminal.</param>
        public static void SetTransactionData(DeviceParameters param, string termResponseStatus, string slipNumber, bool isWriteToFile = true)
        {
            // A repeated id overwrites the earlier entry instead of adding a second one.
            string id = makeIdFromParams(param);
            confirmDictionary[id] = new ConfirmOperationData
            {
                TermResponseStatus = termResponseStatus,
                SlipNumber = slipNumber,
            };
            // Passing false changes only memory until the file is next written.
            if (isWriteToFile)
                writeDictionaryToFile();
        }

        /// <summary>
        /// Getting stored parameters of the operation by connect parameters.
        /// </summary>
        /// <param name="param">Connect parameters.</param>
        /// <returns>ConfirmOperationData object or null, if no data for these parameters.</returns>
        public static ConfirmOperationData GetTransactionData(DeviceParameters param)
        {
            ConfirmOperationData data;
            string key = makeIdFromParams(param);
            if (confirmDictionary.TryGetValue(key, out data))
                return data;
            return null;
        }

        //collect data from connect parameters for uniqueness id
        private static string makeIdFromParams(DeviceParameters param)
        {
            // Concatenates device type, connection kind and either the COM port or the IP address
            // with no separator, so a COM device on port COM3 yields type text, then connection
            // text, then COM3. A null param gives an empty key, which is still a valid dictionary
            // key.
            string id = "";
            if (param != null)
            {
                id += param.TypeDevice;
                id += param.Connect;

                if (param.Connect == DeviceParameters.Connection.COM)
                {
                    if (param.ComPort != null)
                        id += param.ComPort;
                }

                if (param.Connect == DeviceParameters.Connection.IP)
                {
                    if (param.ipAddress != null)
                        id += param.ipAddress;
                }
            }
            return id;
        }
        
        private static void readDictionaryFromFile()
        {
            try
            {
                // OpenOrCreate creates the file when missing, so the later File.ReadAllLines in
                // writeDictionaryToFile finds it.
                using (FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), tempFileName), FileMode.OpenOrCreate, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        string line;
                        while((line = reader.ReadLine()) != null)
                        {
                            string[] splittedString = line.Split(',');
                            // Lines that don't split into exactly three fields are skipped.
                            if (splittedString.Length.Equals(3))
                            {
                                string key = splittedString[0];
                                string termResponseStatus = splittedString[1];
                                string slipNumber = splittedString[2];
                                int termResponseStatusValue, slipNumberValue;
                                // Both values must parse as integers, yet they are stored as the
                                // original strings. A key already in the dictionary makes Add
                                // throw, and the empty catch then ends loading with only the
                                // entries read so far.
                                if (int.TryParse(termResponseStatus, out termResponseStatusValue) && int.TryParse(slipNumber, out slipNumberValue))
                                    confirmDictionary.Add(key, new ConfirmOperationData
                                    {
                                        TermResponseStatus = termResponseStatus,
                                        SlipNumber = slipNumber,
                                    });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        private static void writeDictionaryToFile()
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), tempFileName);
                // Existing lines are read first so that keys the dictionary no longer holds stay
                // in the file; if reading fails, the catch skips the whole write.
                var filelines = new List<string>(File.ReadAllLines(path));
                foreach (var element in confirmDictionary)
                {
                    string newLine = string.Format("{0},{1},{2}", element.Key, element.Value.TermResponseStatus, element.Value.SlipNumber);
                    bool isFound = false;
                    foreach(string line in filelines)
                    {
                        // Matching on the key plus a comma keeps one key from matching a longer
                        // key that starts with it.
                        if(line.StartsWith(element.Key + ","))
                        {
                            int index = filelines.IndexOf(line);
                            if (index != -1)
                                filelines[index] = newLine;
                            isFound = true;
                            break;
                        }
                    }
                    if(!isFound)
                        filelines.Add(newLine);
                }

                // Create truncates the file, so the merged list replaces its whole content.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        foreach (string data in filelines)
                            writer.WriteLine(data);
                    }
                }
            }
            catch (Exception)
            { }
        }

        private static void Destroy()
        {
            writeDictionaryToFile();
        }
    }

    /// <summary>
    /// Storage facility operation parameters for confirmation.
    /// </summary>
    public class ConfirmOperationData
    {
        public string TermResponseStatus;
        public string SlipNumber;

        public override string ToString()
        {
            return string.Format("Response: {0} | Slip: {1}", TermResponseStatus, SlipNumber);
        }
    }
}
