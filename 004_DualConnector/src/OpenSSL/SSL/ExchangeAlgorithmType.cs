namespace OpenSSL.SSL
{
    /// <summary>
    /// Represent known exchange algorithms.
    /// </summary>
	public enum ExchangeAlgorithmType
	{
		None = 0,
		/// <summary>
		/// RSA appears twice, as signing (1) and as key exchange (2).
		/// </summary>
		RsaSign = 1,
		RsaKeyX = 2,
		DiffieHellman = 3,
		Kerberos = 4,
		Fortezza = 5,
		ECDiffieHellman = 6
	}
}
