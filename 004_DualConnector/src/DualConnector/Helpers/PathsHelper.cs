/*
 * Resolves the install folder from the last semicolon-separated entry of DCINSTALL, falling back
 * to the executing assembly's directory when that entry is empty or not an existing directory.
 */
using System;
using System.IO;
using System.Reflection;

namespace DualConnector.Helpers
{
	public static class PathsHelper
	{
		private const char _pathSplitter = ';';
		
		/// <summary>
		/// Gets application installation folder path
		/// </summary>
		public static string GetInstallFolder()
		{
			string folder = Environment.GetEnvironmentVariable("DCINSTALL");
			if (!string.IsNullOrEmpty(folder))
			{
				string[] ps = folder.Split(_pathSplitter);
				// Only the last entry counts: "C:\a;D:\b" yields "D:\b", while a trailing
				// semicolon yields an empty string and so the fallback.
				folder = ps[ps.Length - 1];
			}
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}
			return folder;
		}
	}
}
