namespace OpenSSL.SSL
{
	/// <summary>
	/// Represents known authentication methods
	/// </summary>
	enum AuthenticationMethod
	{
		/// <summary>
		/// None is 0, so default(AuthenticationMethod) means no method.
		/// </summary>
		None = 0,
		Rsa = 1,
		Dss = 2,
		DiffieHellman = 3,
		Kerberos = 4,
        ECDsa = 5
	}
}
