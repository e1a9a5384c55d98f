namespace DC.XmlGenerator.Enums
{
    /// <summary>
    /// Тип устройства
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Sole member; XmlSerializer would write the name as is.
        /// </summary>
        TERMINAL
    }
}
