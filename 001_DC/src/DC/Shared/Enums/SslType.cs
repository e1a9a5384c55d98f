using System;
namespace DC.Shared.Enums
{
	/// <summary>
	/// Type of ssl authentication
	/// </summary>
	public enum SslType
	{
		/// <summary>
		/// Declaration order sets the values, with TLS as 0 and SSL3 as 1.
		/// </summary>
		TLS,
		SSL3
	}
}
