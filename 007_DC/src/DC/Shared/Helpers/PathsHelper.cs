/*
 * Finds the install directory from an environment variable and falls back to the directory of the
 * executing assembly. Also joins path parts while skipping empty ones.
 */
using System.IO;
using System.Reflection;

namespace DC.Shared.Helpers
{
    public static class PathsHelper
    {
        /// <summary>
        /// An environment variable may hold several entries split by this character. Only the last
        /// entry is used.
        /// </summary>
        private const char _pathSplitter = ';';
        private const string DC_SEVICE_INSTALL_DIR = "CSINSTALL";
        private const string DC_INSTALL_DIR = "DCINSTALL";

        /// <summary>
        /// For example, "C:\a;D:\b" gives "D:\b". A value with a trailing ';' leaves an empty last
        /// entry, which causes the fallback. If the chosen entry is not an existing directory, the
        /// assembly's directory is used and written back to the variable for this process, so later
        /// calls in the process take the first branch.
        /// </summary>
        public static string GetInstallFolder()
        {
            string path = System.Environment.GetEnvironmentVariable(DC_SEVICE_INSTALL_DIR);
            if(!string.IsNullOrEmpty(path))
            {    
                 string[] single = path.Split(_pathSplitter);
                 path = single[single.Length - 1];
            }

            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                System.Environment.SetEnvironmentVariable(DC_SEVICE_INSTALL_DIR, path);
            }

            return path;
        }
        
        /// <summary>
        /// Works like GetInstallFolder but reads DCINSTALL and never writes the fallback back to
        /// the environment.
        /// </summary>
        public static string GetInstallFolderDC()
        {
            string path = System.Environment.GetEnvironmentVariable(DC_INSTALL_DIR);
            if(!string.IsNullOrEmpty(path))
            {    
                 string[] single = path.Split(_pathSplitter);
                 path = single[single.Length - 1];
            }

            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            return path;
        }

        /// <summary>
        /// Null or empty parts are skipped, so {"C:\x", null, "cfg"} gives "C:\x\cfg". An empty
        /// array gives an empty string. Path.Combine drops the parts before any part that is
        /// rooted.
        /// </summary>
        public static string Combine(string[] paths)
        {
            string path = string.Empty;
            foreach (string node in paths)
            {
                if (!string.IsNullOrEmpty(node))
                {
                    path = Path.Combine(path, node);
                }
            }
            return path;
        }

        public static string Combine(string path1, string path2, string path3)
        {
            return Combine(new string[] { path1, path2, path3 });
        }
    }
}
