namespace OpenSSL.SSL
{
	/// <summary>
	/// Describes the mode of an SSL object
	/// </summary>
	enum SslMode
	{
		/// <summary>
		/// Each member is a single bit, so modes combine with bitwise OR.
		/// </summary>
		SSL_MODE_ENABLE_PARTIAL_WRITE = 0x00000001,
		SSL_MODE_ACCEPT_MOVING_WRITE_BUFFER = 0x00000002,
		SSL_MODE_AUTO_RETRY = 0x00000004,
		SSL_MODE_NO_AUTO_CHAIN = 0x00000008,
	}
}
