/*
 * Declares COM-visible callback delegates and a dispatch event interface for two events: an
 * exchange result code, and a window request carrying request and response packets.
 */
using System;
using System.Runtime.InteropServices;

namespace DualConnector
{
    [ComVisible(true)]
    [Guid("DFDD7413-C7AD-31DF-B9E3-FABC7F155F62")]
    public delegate void OnExchangeHandler(int result);

    [ComVisible(true)]
    [Guid("43A7F27C-BCEF-409B-9A08-3D40783F7091")]
    public delegate void OnShowWindowHandler(ISAPacket request, ref ISAPacket response);

    [Guid("3FEFBF77-A6B6-48A9-A340-816E3464D2A0"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DualConnectorEvents
    {

        [DispId(0x1)]
        void OnExchange(int result);

        /// <summary>
        /// Unlike OnShowWindowHandler, response is not passed by ref here, so a handler cannot
        /// replace the caller's response object.
        /// </summary>
        [DispId(0x2)]
        void OnShowWindow(ISAPacket request, ISAPacket response);
    }
}
