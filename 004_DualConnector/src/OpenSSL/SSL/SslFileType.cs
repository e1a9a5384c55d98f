namespace OpenSSL.SSL
{
	/// <summary>
	/// Defines file types (PEM or ASN1)
	/// </summary>
	public enum SslFileType
	{
		/// <summary>
		/// PEM encoded
		/// </summary>
		PEM = 1,
		/// <summary>
		/// ASN.1/DER encoded
		/// </summary>
		ASN1 = 2
	}
}
