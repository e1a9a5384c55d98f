/*
 * Starts the WinForms application with the lite form when the first argument is "-lite" in any
 * letter case; otherwise it starts the full form.
 */
using System;
using System.Windows.Forms;

namespace DC.XmlGenerator
{
    static class Program
    {
        private const string _liteFlag = "-lite";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Both calls must come before the first window is created, so they run before either
            // form is constructed.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length > 0)
            {
                string parameter = args[0].ToLower();
                if (parameter == _liteFlag)
                {
                    Application.Run(new Forms.LiteConfig.LiteConfigForm());
                    return;
                }
            }
            Application.Run(new Forms.FullConfig.FullConfigForm());
        }
    }
}
