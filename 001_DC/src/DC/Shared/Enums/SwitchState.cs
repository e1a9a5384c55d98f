namespace DC.Shared.Enums
{
	/// <summary>
	/// Перечислитель состояний выключателей
	/// </summary>
	public enum SwitchState
	{
        /// <summary>
		/// ВЫКЛ
		/// </summary>
		OFF,

        /// <summary>
		/// ВКЛ
		/// </summary>
		ON
	}
}
