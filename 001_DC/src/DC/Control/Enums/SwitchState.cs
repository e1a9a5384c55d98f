namespace DC.Control.Enums
{
    /// <summary>
    /// Состояние переключателя программы. 
    /// </summary>
    public enum SwitchState
    {
        /// <summary>
        /// Выключен. 
        /// </summary>
        OFF,

        /// <summary>
        /// Включен. 
        /// </summary>
        ON,
    }
}
