using System;

namespace OpenSSL.SSL
{
	/// <summary>
	/// Specifies allowed SSL or TLS protocols
	/// </summary>
	[Flags]
	public enum SslProtocols
	{
		/// <summary>
		/// No protocols selected
		/// </summary>
		None = 0x00,
		/// <summary>
        /// OpenSSL SSLv2 Protocol
		/// </summary>
		Ssl2 = 0x01,
		/// <summary>
		/// OpenSSL SSLv3 Protocol
		/// </summary>
		Ssl3 = 0x02,
		/// <summary>
		/// OpenSSL TLSv1 Protocol
		/// </summary>
		Tls = 0x04,
		/// <summary>
		/// OpenSSL TLSv1 Protocol Version 1.1
		/// </summary>
		Tls11 = 0x08,
		/// <summary>
		/// OpenSSL TLSv1 Protocol Version 1.2
		/// </summary>
		Tls12 = 0x10,
		/// <summary>
		/// Default 'Less Secure' Protocols
		/// </summary>
		Default = 0x20
	}
}
