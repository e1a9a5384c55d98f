/*
 * Resolves the program's install folder and joins path pieces while skipping empty ones.
 * GetInstallFolder tries the current user's registry key first, then an environment variable, then
 * the running assembly's folder. ServiceConfig resolves its file names against that result.
 * GetInstallFolderDC skips the registry and reads a different variable.
 */
namespace DC.Shared.Helpers
{
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;
    
    public static class PathsHelper
    {
        
        /// <summary>
        /// A variable may hold several folders separated by this character, and only the last one
        /// is used; for example, "a;b" gives "b".
        /// </summary>
        private const char _pathSplitter = ';';
        

        /// <summary>
        ///  Environment параменная для службы
        /// </summary>
        private const string DC_SEVICE_INSTALL_DIR = "CSINSTALL";
        
        private const string DC_INSTALL_DIR = "DCINSTALL";
        
        /// <summary>
        /// Имя  ключа реестра
        /// </summary>
        private const string DC_REG_PATH =  @"SOFTWARE\LANLARA\DualConnector 2.0";

        /// <summary>
        /// Метод получения пути к папке установки
        /// </summary>
        /// <returns></returns>
        public static string GetInstallFolder()
        {
            string result = "";

            try
            {
                // OpenSubKey returns null when the key is absent, and the exception that follows
                // is swallowed, leaving the empty result. The value read is the key's default,
                // unnamed value.
                result = Registry.CurrentUser.OpenSubKey(DC_REG_PATH).GetValue(string.Empty) as string;
            }
            catch (System.Exception)
            {                
            }

            // Each source is accepted only if it names an existing directory.
            if (string.IsNullOrEmpty(result) || !Directory.Exists(result))
            {
                result = System.Environment.GetEnvironmentVariable(DC_SEVICE_INSTALL_DIR);
                if (!string.IsNullOrEmpty(result))
                {
                    string[] paths = result.Split(_pathSplitter);
                    result = paths[paths.Length - 1];
                }
                if (string.IsNullOrEmpty(result) || !Directory.Exists(result))
                {
                    result = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // The fallback is stored in the variable for this process only, so later calls
                    // that miss the registry find it there.
                    System.Environment.SetEnvironmentVariable(DC_SEVICE_INSTALL_DIR, result);
                }
            }
            return result;
        }

	    /// <summary>
        /// Метод получения пути к папке установки
        /// </summary>
        /// <returns></returns>
        public static string GetInstallFolderDC()
        {
			// Uses the same variable-then-assembly fallback as above, but without the registry and
			// without storing the result.
			string result = System.Environment.GetEnvironmentVariable(DC_INSTALL_DIR);
			if (!string.IsNullOrEmpty(result))
			{
				string[] paths = result.Split(_pathSplitter);
				result = paths[paths.Length - 1];
			}
			if (string.IsNullOrEmpty(result) || !Directory.Exists(result))
			{
				result = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}
			return result;
        }
        
        /// <summary>
        /// Null or empty pieces are skipped, so Combine("base", "", "logs") gives base\logs, and an
        /// empty array gives an empty string. As with Path.Combine, a rooted piece discards
        /// everything before it.
        /// </summary>
        public static string Combine(string[] paths)
        {
            string result = string.Empty;
            foreach (string currPath in paths)
            {
                if (!string.IsNullOrEmpty(currPath))
                {
                    result = Path.Combine(result, currPath);
                }
            }
            return result;
        }
        
        public static string Combine(string path1, string path2, string path3)
        {
            return Combine(new[] { path1, path2, path3 });
        }
    }
}
