namespace DC.Control.Enums
{
    /// <summary>
    /// Тип SSL протокола. 
    /// </summary>
    public enum SslType
    {
        /// <summary>
        /// Transport Layer Security v1.0(D-TLS). 
        /// </summary>
        TLS,

        /// <summary>
        /// Secure Sockets Layer v3.0.
        /// </summary>
        SSL3,
    }
}
