using System;
using System.Security.Cryptography.X509Certificates;

namespace OpenSSL.SSL
{
	/// <summary>
	/// Specifies an SSL/TLS protocol to use during authentication.
	/// </summary>
	[Flags]
	public enum SslProtocols
	{
		/// <summary>
		/// Single bits that can be combined, for example Tls11 | Tls12 = 24. Default is a separate
		/// bit, not a union of the others.
		/// </summary>
		None = 0,
		Ssl2 = 1,
		Ssl3 = 2,
		Tls = 4,
		Tls11 = 8,
		Tls12 = 16,
		Default = 32
	}

	/// <summary>
	/// Specifies the strength of a cipher algorithm
	/// </summary>
	[Flags]
	public enum SslStrength
	{
		/// <summary>
		/// High = 128 bits and higher
		/// </summary>
		High = 4,
		/// <summary>
		/// Medium = 56-128 bits
		/// </summary>
		Medium = 2,
		/// <summary>
		/// Low == 1-55 bits (IMA cipher)
		/// </summary>
		Low = 1,
		/// <summary>
		/// All strengths
		/// </summary>
		All = 7
	}

	/// <summary>
	/// Specifies the type of cipher algorithm
	/// </summary>
	public enum CipherAlgorithmType
	{
		/// <summary>
		/// None is zero, so an unset field reads as None. The same holds for the hash and exchange
		/// enums below.
		/// </summary>
		None,
		Rc2,
		Rc4,
		Des,
		Idea,
		Fortezza,
		Camellia128,
		Camellia256,
		Seed,
		TripleDes,
		Aes,
		Aes128,
		Aes192,
		Aes256
	}

	/// <summary>
	/// Specifies the type of hash algorithm
	/// </summary>
	public enum HashAlgorithmType
	{
		None,
		Md5,
		Sha1
	}

	/// <summary>
	/// Specifies the type of exchange algorithm
	/// </summary>
	public enum ExchangeAlgorithmType
	{
		None,
		RsaSign,
		RsaKeyX,
		DiffieHellman,
		Kerberos,
		Fortezza,
		ECDiffieHellman
	}

	/// <summary>
	/// Internal, not part of the public surface.
	/// </summary>
	internal enum AuthenticationMethod
	{
		None,
		Rsa,
		Dss,
		DiffieHellman,
		Kerberos,
		ECDsa
	}
}
