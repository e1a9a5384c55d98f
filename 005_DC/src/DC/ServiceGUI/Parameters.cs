/*
 * Holds listener and dialog settings with built-in defaults, and overwrites some of them from an
 * XML file whose top element is "root". The "listen" element is read as "address:port", and
 * "codepage" and "readtimeoutms" are read as integers. A missing, empty or unparsable element
 * keeps its default. An exception while loading the file is traced and returned as ConfigFile.
 * DialogTop and DialogLeft are not read by Parse.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Xml;

namespace DC.ServiceGUI
{
    internal class Parameters
    {
        public IPEndPoint ListenAddress;
        public Int32 CodePage;
        public Int32 ReadTimeoutms;
        public Int32 DialogTop;
        public Int32 DialogLeft;
        

        public Parameters()
        {
            // Default listen address: loopback, port 5500.
            ListenAddress = new IPEndPoint(IPAddress.Loopback, 5500);
            CodePage      = 1251;
            ReadTimeoutms = 500;
            // -1 for both dialog coordinates unless other code sets them.
            DialogTop     = -1;
            DialogLeft    = -1;
        }

        public Errors.Err Parse(string fileName)
        {
            try
            {
                var document  = new XmlDocument();
                // With no resolver, the document loads without fetching external resources such as
                // DTDs.
                document.XmlResolver = null;
                document.Load(fileName);

                XmlNode root = document.SelectSingleNode("root");
                if (root != null)
                {
                    XmlNode node4 = root.SelectSingleNode("listen");
                    if (node4 != null && !String.IsNullOrEmpty(node4.InnerText))
                    {
                        string[] node4Parts = node4.InnerText.Split(':');
                        IPAddress fIp;
    
                        // An address that does not parse causes the whole listen element to be
                        // ignored, with no error.
                        if (IPAddress.TryParse(node4Parts[0],out fIp))
                        {
    
                            try
                            {
                                ListenAddress = new IPEndPoint(fIp, Convert.ToInt32(node4Parts[1]));
                            }
                            catch { }
                            
                            
                            if (ListenAddress == null)
                            {
                                Trace.TraceError("Error config listen data!");
                                return Errors.Err.ConfigFile;
                            }
                        }
                    }
                    XmlNode codePage = root.SelectSingleNode("codepage");
                    Int32 a;
                    if (codePage != null && !String.IsNullOrEmpty(codePage.InnerText))
                    {
                        // A non-numeric value is ignored and the default stays.
                        if (Int32.TryParse(codePage.InnerText,out a))
                            CodePage = a;
                    }
                    XmlNode readTime = root.SelectSingleNode("readtimeoutms");
                    Int32 b;
                    if (readTime != null && !String.IsNullOrEmpty(readTime.InnerText))
                    {
                        if (Int32.TryParse(readTime.InnerText,out b))
                            ReadTimeoutms = b;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                return Errors.Err.ConfigFile;
            }
            return Errors.Err.Ok;
        }
    }
}
