using System;

namespace OpenSSL.SSL
{
    /// <summary>
    /// Specifies the cipher strengths for stream ciphers.
    /// </summary>
	[Flags]
	public enum SslStrength
	{
		High            = 0x04,
		Medium          = 0x02,
		Low             = 0x01,
		/// <summary>
		/// All is 0x07, the OR of High, Medium and Low.
		/// </summary>
		All             = 0x07
	}
}
