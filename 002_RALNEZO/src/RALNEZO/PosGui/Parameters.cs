/*
 * Holds the listen endpoint, text code page, read timeout and dialog layout settings, starting
 * from fixed defaults that an XML file may override. Parse loads the file without resolving
 * external resources and looks for each setting as a direct child of <root>. Each setting is
 * handled on its own: a missing, empty or unparsable node leaves that field at its current value.
 * A missing root also returns Ok with all defaults. ConfigFile is returned only when loading or a
 * later unexpected exception fails.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Xml;
using RALNEZO.PosGui;

namespace RALNEZO.PosGui
{
    internal class Parameters
    {
        public IPEndPoint ListenAddress;
        public int CodePage;
        public int ReadTimeoutms;

        public int DialogTop;
        public int DialogLeft;
        public int FontSize;
        public bool Closeable;
        public int Width;
        public int Height;

        public Parameters()
        {
            // The default endpoint is loopback port 5500, with code page 1251 and a 500 ms read
            // timeout. Position, font size and dimensions stay -1 unless the file supplies them.
            ListenAddress = new IPEndPoint(IPAddress.Loopback, 5500);
            CodePage = 1251;
            ReadTimeoutms = 500;
            DialogTop = -1;
            DialogLeft = -1;
            FontSize = -1;
            Closeable = false;
            Width = -1;
            Height = -1;
        }

        public Errors.Err Parse(string fileName)
        {
            try
            {
                var doc = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities named
                // in the file.
                doc.XmlResolver = null;
                doc.Load(fileName);
                // A path relative to the document matches only a document element named "root".
                // Any other top-level name leaves every default in place.
                var root = doc.SelectSingleNode("root");
                if (root != null)
                {
                    var nodeListen = root.SelectSingleNode("listen");
                    if (nodeListen != null && !string.IsNullOrEmpty(nodeListen.InnerText))
                    {
                        var listen = nodeListen.InnerText.Split(new[] { ':' });
                        if (IPAddress.TryParse(listen[0], out var address))
                        {
                            try
                            {
                                // A missing port (index out of range), non-numeric text or an
                                // out-of-range port throws here. The exception is swallowed, so
                                // the previous endpoint stays.
                                ListenAddress = new IPEndPoint(address, Convert.ToInt32(listen[1]));
                            }
                            catch
                            {
                                // ignored
                            }

                            if (ListenAddress == null)
                            {
                                Trace.TraceError("Error config listen data!");
                                return Errors.Err.ConfigFile;
                            }
                        }
                    }
                    var nodeCodePage = root.SelectSingleNode("codepage");
                    if (nodeCodePage != null && !string.IsNullOrEmpty(nodeCodePage.InnerText) &&
                        int.TryParse(nodeCodePage.InnerText, out int codePage))
                    {
                        CodePage = codePage;
                    }

                    var nodeReadTimeoutms = root.SelectSingleNode("readtimeoutms");
                    if (nodeReadTimeoutms != null && !string.IsNullOrEmpty(nodeReadTimeoutms.InnerText) &&
                        int.TryParse(nodeReadTimeoutms.InnerText, out int readTimeoutms))
                    {
                        ReadTimeoutms = readTimeoutms;
                    }

                    var nodeCloseable = root.SelectSingleNode("closeable");
                    if (nodeCloseable != null && !string.IsNullOrEmpty(nodeCloseable.InnerText))
                    {
                        try
                        {
                            // XmlConvert accepts only "true", "false", "1" and "0" (surrounding
                            // whitespace allowed). Any other text throws and leaves Closeable
                            // false.
                            Closeable = XmlConvert.ToBoolean(nodeCloseable.InnerText);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    var nodeFontSize = root.SelectSingleNode("fontsize");
                    if (nodeFontSize != null && !string.IsNullOrEmpty(nodeFontSize.InnerText) &&
                        int.TryParse(nodeFontSize.InnerText, out int fontSize))
                    {
                        FontSize = fontSize;
                    }

                    var nodeWidth = root.SelectSingleNode("width");
                    if (nodeWidth != null && !string.IsNullOrEmpty(nodeWidth.InnerText) &&
                        int.TryParse(nodeWidth.InnerText, out int width))
                    {
                        Width = width;
                    }

                    var nodeHeight = root.SelectSingleNode("height");
                    if (nodeHeight != null && !string.IsNullOrEmpty(nodeHeight.InnerText) &&
                        int.TryParse(nodeHeight.InnerText, out int height))
                    {
                        Height = height;
                    }
                }
            }
            catch (Exception e)
            {
                // A missing file or malformed XML lands here and is reported as a config error.
                Trace.TraceError(e.Message);
                return Errors.Err.ConfigFile;
            }

            return Errors.Err.Ok;
        }
    }
    
}
