namespace OpenSSL.SSL
{
    /// <summary>
    /// Represents the hash function types.
    /// </summary>
	public enum HashAlgorithmType
	{
		/// <summary>
		/// None is 0, so an unset field reads as None.
		/// </summary>
		None = 0,
		Md5 = 1,
		Sha1 = 2
	}
}
