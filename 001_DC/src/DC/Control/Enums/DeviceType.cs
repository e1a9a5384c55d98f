namespace DC.Control.Enums
{
    /// <summary>
    /// Тип подчиненного устройства. 
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Терминал. 
        /// </summary>
        TERMINAL,
    }
}
