/*
 * Entry point that allows only one running copy per named mutex. If another process already
 * created the mutex, it shows a warning box and exits. Otherwise it runs the tray form's message
 * loop and releases the mutex when that loop ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RALNEZO.PosGui
{
    static class Program
    {
        /// <summary>
        /// Точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createNew;
            // The mutex is requested already owned. createNew is false when it already exists, and
            // then ownership is not granted.
            Mutex mutex = new Mutex(true, "TestGUI DualConnector Mutex", out createNew);
            if (!createNew)
            {
                MessageBox.Show(@"Приложение уже запущено!" + "\n" +
            		@"Смотрите иконку в Tray!", @"Внимание!!!",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new TrayForm());
            }
            finally
            {
                // Released in finally, so the mutex is freed even if the message loop throws.
                mutex.ReleaseMutex();
            }
        }
    }
}
