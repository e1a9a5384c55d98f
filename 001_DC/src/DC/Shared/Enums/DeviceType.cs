namespace DC.Shared.Enums
{
	/// <summary>
	/// типы устройств
	/// </summary>
	public enum DeviceType
	{
		/// <summary>
		/// Sole value, and ServiceConfig's defaults set it.
		/// </summary>
		TERMINAL
	}
}
