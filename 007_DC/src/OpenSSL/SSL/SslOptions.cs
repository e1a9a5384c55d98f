/*
 * Enumerations for the SSL layer: mode bits, option flags, peer-verification flags, handshake
 * stages and key file encodings. The option and verify values are single bits or masks meant to be
 * combined with bitwise OR, and some names deliberately share a value. HandshakeState is a plain
 * sequence starting at None, which is also its default. The numeric values are fixed here and none
 * are computed at run time.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace OpenSSL.SSL
{
	/// <summary>
	/// Not yet implemented
	/// </summary>
	internal enum SslMode
	{
		/// <summary>
		/// Each mode is a distinct power of two, so modes can be combined by OR even though the
		/// enum lacks the Flags attribute.
		/// </summary>
		SSL_MODE_ENABLE_PARTIAL_WRITE = 0x00000001,
		SSL_MODE_ACCEPT_MOVING_WRITE_BUFFER = 0x00000002,
		SSL_MODE_AUTO_RETRY = 0x00000004,
		SSL_MODE_NO_AUTO_CHAIN = 0x00000008
	}

	/// http://github.com/openssl/openssl/blob/OpenSSL_1_0_2h/ssl/ssl.h
	//  ( REOGANIZED MANUALLLY BASED ON TYPE )
	///
	/// Indicates available options in OpenSSL.  Must remain synchronized!
	///
	[Flags]
	internal enum SslOptions
	{
		SSL_OP_MICROSOFT_SESS_ID_BUG = 0x00000001,
		SSL_OP_NETSCAPE_CHALLENGE_BUG = 0x00000002,
		SSL_OP_NETSCAPE_REUSE_CIPHER_CHANGE_BUG = 0x00000008,
		SSL_OP_SSLREF2_REUSE_CERT_TYPE_BUG = 0x00000010,
		SSL_OP_MICROSOFT_BIG_SSLV3_BUFFER = 0x00000020,
		SSL_OP_MSIE_SSLV2_RSA_PADDING = 0x00000040,
		SSL_OP_SSLEAY_080_CLIENT_DH_BUG = 0x00000080,
		SSL_OP_TLS_D5_BUG = 0x00000100,
		SSL_OP_TLS_BLOCK_PADDING_BUG = 0x00000200,
		SSL_OP_DONT_INSERT_EMPTY_FRAGMENTS = 0x00000800,
		/// <summary>
		/// A mask, not a single bit: in binary 0xFF7 covers every bug-workaround bit listed above
		/// except 0x00000008.
		/// </summary>
		SSL_OP_ALL = 0x00000FF7,
		SSL_OP_NO_SESSION_RESUMPTION_ON_RENEGOTIATION = 0x00010000,
		SSL_OP_SINGLE_DH_USE = 0x00100000,
		SSL_OP_EPHEMERAL_RSA = 0x00200000,
		SSL_OP_CIPHER_SERVER_PREFERENCE = 0x00400000,
		SSL_OP_TLS_ROLLBACK_BUG = 0x00800000,
		SSL_OP_NO_SSLv2 = 0x01000000,
		SSL_OP_NO_SSLv3 = 0x02000000,
		SSL_OP_NO_TLSv1 = 0x04000000,
		SSL_OP_NO_TLSv1_2 = 0x08000000,
		SSL_OP_NO_TLSv1_1 = 0x10000000,
		/// <summary>
		/// Aliases: the DTLS names reuse the TLS bits, so setting either name sets the same bit.
		/// </summary>
		SSL_OP_NO_DTLSv1 = SSL_OP_NO_TLSv1,
		SSL_OP_NO_DTLSv1_2 = SSL_OP_NO_TLSv1_2,
		SSL_OP_PKCS1_CHECK_1 = 0x08000000,
		SSL_OP_PKCS1_CHECK_2 = 0x10000000,
		SSL_OP_NETSCAPE_CA_DN_BUG = 0x20000000,
		SSL_OP_NETSCAPE_DEMO_CIPHER_CHANGE_BUG = 0x40000000
	}

	[Flags]
	internal enum VerifyMode
	{
		/// <summary>
		/// Being zero, SSL_VERIFY_NONE means no bit is set. HasFlag(SSL_VERIFY_NONE) is true for
		/// any value, so test it with equality.
		/// </summary>
		SSL_VERIFY_NONE = 0x00,
		SSL_VERIFY_PEER = 0x01,
		SSL_VERIFY_FAIL_IF_NO_PEER_CERT = 0x02,
		SSL_VERIFY_CLIENT_ONCE = 0x04
	}

	internal enum HandshakeState
	{
		None,
		Renegotiate,
		InProcess,
		RenegotiateInProcess,
		Complete
	}

	/// <summary>
	/// SSL File types
	/// </summary>
	public enum SslFileType
	{
		/// <summary>
		/// PEM - Privacy Enhanced Mail
		/// </summary>
		PEM = 1,
		/// <summary>
		/// ASN.1 -ABstract Syntax Notation 1
		/// </summary>
		ASN1 = 2
	}
}
