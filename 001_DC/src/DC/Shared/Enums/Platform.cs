namespace DC.Shared.Enums
{
    /// <summary>
    /// Перечислитель платформ
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// Х86 платформа
        /// </summary>
        X86,
        /// <summary>
        /// Х64 платформа
        /// </summary>
        X64,
        /// <summary>
        /// Неопределенный тип
        /// </summary>
        Unknown
    }
}
