namespace DC.Shared.Enums
{
    using System.ComponentModel;

    /// <summary>
	/// Перечислитель состояния драйвера
	/// </summary>
	public enum DriverState
    {
        /// <summary>
		/// Неизвестно
		/// </summary>
        [Description("Неизвестно")]
        Unknown,
		
        /// <summary>
		/// Установлен
		/// </summary>
        [Description("Установлен")]
        Installed,
		
        /// <summary>
		/// Не установлен
		/// </summary>
        [Description("Не установлен")]
        NotInstalled
    }
}
