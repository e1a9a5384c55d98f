/*
 * Resolves the install folder from the DCINSTALL environment variable, or else from the executing
 * assembly's folder, which is then written back into that variable for this process.
 */
namespace DC.Control.Helpers
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Вспомогательный класс для работы с путями. 
    /// </summary>
    public static class PathsHelper
    {
        /// <summary>
        /// Разделитель директорий. 
        /// </summary>
        private const char _pathSplitter = ';';

        /// <summary>
        /// Получить путь установки Dual Connector. 
        /// </summary>
        public static string GetInstallFolder()
        {
            var installFolder = Environment.GetEnvironmentVariable("DCINSTALL");

            if (!string.IsNullOrEmpty(installFolder))
            {
                var pathsFolders = installFolder.Split(_pathSplitter);

                // With several semicolon-separated paths only the last is used, e.g. "C:\a;C:\b"
                // gives "C:\b".
                installFolder = pathsFolders[pathsFolders.Length - 1];
            }

            // An unset variable and a folder that does not exist both lead to the fallback.
            if (string.IsNullOrEmpty(installFolder) || !Directory.Exists(installFolder))
            {
                installFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                Environment.SetEnvironmentVariable("DCINSTALL", installFolder);
            }

            return installFolder;
        }
    }
}
