namespace DC.XmlGenerator.Enums
{
    /// <summary>
    /// Состояние выключателя (ВКЛ/ВЫКЛ)
    /// </summary>
    public enum SwitchState
    {
        /// <summary>
        /// OFF is 0, the default value of an unset field.
        /// </summary>
        OFF,
        ON
    }
}
