/*
 * COM-visible connector contract: resource setup and release, packet exchange with a millisecond
 * timeout, error code and text, callbacks and serial-channel parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace DualConnector
{
    [ComVisible(true)]
    [Guid("7EC82459-39CA-467b-9FD2-0ABEDED2F433")]
    public interface DualConnectorInterface : IDisposable
    {
        int InitResources();
        /// <summary>
        /// Both packets are passed by ref, so an implementation may hand back different objects
        /// rather than only fill the given ones.
        /// </summary>
        int Exchange(ref ISAPacket request, ref ISAPacket response, int msTimeout);
        void FreeResources();

        int ErrorCode { get; }
        string ErrorDescription { get; }

        void SetCallback(IntPtr callback);
        int SetChannelTerminalParam(long nCOM, long BaudRate, long ByteSize, long Parity,
            long StopBits, long FlowCtrl);
        void SetShowWindowCallback(IntPtr callback);
    }
}
