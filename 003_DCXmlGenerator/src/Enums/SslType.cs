namespace DC.XmlGenerator.Enums
{
    /// <summary>
    /// Тип шифрации
    /// </summary>
    public enum SslType
    {
        /// <summary>
        /// No XmlEnum attributes; XmlSerializer writes the names unchanged.
        /// </summary>
        TLS,
        SSL3
    }
}
