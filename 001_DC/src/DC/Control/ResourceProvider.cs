namespace DC.Control
{
	using System.Windows;


	/// <summary>
	/// Class for access to the string resources of the application.
	/// </summary>
	public static class ResourceProvider
	{
		/// <summary>
		/// Resource dictionary in use.
		/// </summary>
		private static ResourceDictionary _resourceDictionary;

		/// <summary>
		/// Returns the string resource by key.
		/// </summary>
		/// <param name="Key">Resource key.</param>
		public static string GetResources(string Key)
		{
			// Initialize must have been called first. A missing key yields null; a non-string
			// resource makes the cast throw.
			return (string)_resourceDictionary[Key];
		}

		/// <summary>
		/// Sets the string resource by key.
		/// </summary>
		/// <param name="key">Resource key.</param>
		/// <param name="value">String value in the dictionary.</param>
		public static void SetResources(string key, string value)
		{
			// Writes into the dictionary passed to Initialize, so the owning window sees the new
			// value.
			_resourceDictionary[key] = value;
		}

		/// <summary>
		/// Initial resource loader dictionaries
		/// </summary>
		/// <param name="dictionary">Resource dictionary to use.</param>
		public static void Initialize(ResourceDictionary dictionary)
		{
			// Keeps a reference, not a copy; a later call replaces the dictionary for all callers.
			ResourceProvider._resourceDictionary = dictionary;
		}
	}
}
