namespace EmailPlugIn.Enums
{
    /// <summary>
    /// Состояние переключателя
    /// </summary>
    public enum SwitchState
    {
        /// <summary>
        /// SetPlugin treats any value other than ON as OFF.
        /// </summary>
        OFF,
        ON
    }
}
