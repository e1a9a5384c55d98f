namespace EmailPlugIn.Enums
{
    /// <summary>
    /// Событие на котором данная настройка сработает
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// The form maps combo item 0 to CONNECTION and all other items to this.
        /// </summary>
        RECONCILIATION,
        CONNECTION
    }
}
