using System;

namespace OpenSSL.SSL
{
    /// <summary>
    /// SSL Peer Verification Mode
    /// </summary>
    [Flags]
    enum VerifyMode
    {
        /// <summary>
        /// Do not verify Remote Peer
        /// </summary>
        SSL_VERIFY_NONE = 0x00,

        /// <summary>
        /// Verify remote peer against list of supplied CA's
        /// </summary>
        SSL_VERIFY_PEER = 0x01,

        /// <summary>
        /// Fail if no remote certificate is supplied
        /// </summary>
        SSL_VERIFY_FAIL_IF_NO_PEER_CERT = 0x02,

        /// <summary>
        /// OpenSSL requests the client certificate only on the initial handshake, and only together
        /// with SSL_VERIFY_PEER.
        /// </summary>
        SSL_VERIFY_CLIENT_ONCE = 0x04
    }
}
