namespace OpenSSL.SSL
{
	/// <summary>
	/// Represents the current SSL handshake status
	/// </summary>
	enum HandshakeState
	{
		None = 0,
		Renegotiate = 1,
		InProcess = 2,
		RenegotiateInProcess = 3,
		/// <summary>
		/// These are not flags; compare them for equality, not by bit tests.
		/// </summary>
		Complete = 4
	}
}
