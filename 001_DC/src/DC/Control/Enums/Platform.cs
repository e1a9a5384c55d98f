namespace DC.Control.Enums
{
    /// <summary>
    /// Архитектура исполнения программы. 
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// 32-битная архитектура. 
        /// </summary>
        X86,

        /// <summary>
        /// 64-битная архитектура. 
        /// </summary>
        X64,

        /// <summary>
        /// Неизвестная архитектура. 
        /// </summary>
        Unknown
    }
}
