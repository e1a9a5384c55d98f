namespace OpenSSL.SSL
{
    /// <summary>
    /// Тип алгоритма авторизации
    /// </summary>
    internal enum AuthenticationMethod
    {
        /// <summary>
        /// No authentication method. Declaration order sets the numeric values, so new members go
        /// at the end.
        /// </summary>
        None,

        /// <summary>
        /// Для цифровой подписи и шифрования
        /// </summary>
        Rsa,

        /// <summary>
        /// Только для цифровой подписи
        /// </summary>
        Dss,

        /// <summary>
        /// Для открытых ключей
        /// </summary>
        DiffieHellman,

        /// <summary>
        /// Для потоков и датаграм
        /// </summary>
        Kerberos,

        /// <summary>
        /// Эллиптические кривые (ключи меньшего формата)
        /// </summary>
        ECDsa
    }

    /// <summary>
    /// Тип алгоритма шифрования
    /// </summary>
    public enum CipherAlgorithmType
    {
        /// <summary>
        /// Values follow declaration order. Inserting a member renumbers every algorithm after it.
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
    /// Алгоритм обмена
    /// </summary>
    public enum ExchangeAlgorithmType
    {
        None,

        /// <summary>
        /// Только для цифровой подписи
        /// </summary>
        RsaSign,

        /// <summary>
        /// Для цифровой подписи и шифрования
        /// </summary>
        RsaKeyX,

        /// <summary>
        /// Для открытых ключей
        /// </summary>
        DiffieHellman,

        /// <summary>
        /// Для потоков и датаграм
        /// </summary>
        Kerberos,

        /// <summary>
        /// Механизм шифрования
        /// </summary>
        Fortezza,

        /// <summary>
        /// Эллиптические кривые, меньший формат ключей 
        /// </summary>
        ECDiffieHellman
    }

    /// <summary>
    /// Тип состояния хэндшейка механизма SSL
    /// </summary>
    internal enum HandshakeState
    {
        /// <summary>
        /// Никакой хэндшейка ничего не происходит
        /// </summary>
        None,

        /// <summary>
        /// Требуется сторона для переговоров 
        /// </summary>
        Renegotiate,

        /// <summary>
        /// Хэндшейк происходит
        /// </summary>
        InProcess,

        /// <summary>
        /// Хэндшейк происходит на переговорном процессе
        /// </summary>
        RenegotiateInProcess,

        /// <summary>
        /// Хэндшейк заключен
        /// </summary>
        Complete
    }

    /// <summary>
    /// Тип алгоритма хеширования
    /// </summary>
    public enum HashAlgorithmType
    {
        /// <summary>
        /// Values follow declaration order, with None as 0.
        /// </summary>
        None,
        Md5,
        Sha1
    }

    /// <summary>
    /// Тип ключа в хранилище
    /// </summary>
    public enum SslFileType
    {
        /// <summary>
        /// Для сертификатов
        /// </summary>
        PEM = 1,

        /// <summary>
        /// Для ключей и параметров
        /// </summary>
        ASN1
    }

    /// <summary>
    /// SSL mode value - part of openssl mode
    /// </summary>
    internal enum SslMode
    {
        /// <summary>
		/// Allow busy retries.
		/// By default, Openssl returns busy error when writing to (en/de)crypto buffers,
		/// but you should call SSL_write again with the same write buffer (no buffer updatings).
		/// This value removes this requirement.
		/// </summary>
		SSL_MODE_ENABLE_PARTIAL_WRITE = 0x00000001,

        /// <summary>
		/// Make it possible to retry SSL_write() operations with 
		/// a different buffer: the same initially supplied buffer
		/// does not need to be used.
		/// </summary>
		SSL_MODE_ACCEPT_MOVING_WRITE_BUFFER = 0x00000002,

        /// <summary>
		/// Enable use of auto retries for SSL_read and SSL_write
		/// This behaviour is necessary for programs linked with MIT's Kerberos 5 SSL support, 
		/// which cUmmunicates with the Kerberos key distribution center to retrieve session keys.
		/// </summary>
		SSL_MODE_AUTO_RETRY = 0x00000004,

        /// <summary>
		/// Disable automatic (sent it's own) chains adding
		/// </summary>
		SSL_MODE_NO_AUTO_CHAIN = 0x00000008
    }
}
