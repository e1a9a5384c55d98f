/*
 * The hidden main form, which lives only as a tray icon. On construction it registers a daily log
 * file listener under LOG in the install folder, loads the saved dialog position and creates Core.
 * It runs Core only if Init returns Ok. ModifyIcon switches the tray icon and tooltip, and
 * marshals onto the UI thread when called from another thread. On closing, it takes the dialog
 * location from Core, stops Core and saves the location. The tray menu either starts an executable
 * named after its item text or closes the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace RALNEZO.PosGui
{
    public partial class TrayForm : Form
    {
        /// <summary>
        /// Иконки пиктограммы в TrayIcon
        /// </summary>
        public enum Icons
        {
            /// <summary>
            /// NoSetting is 0, the default of _currentIcon, so the constructor's ModifyIcon(Off)
            /// call always sets an icon.
            /// </summary>
            NoSetting=0,
            Off,
            Listen,
            ShowMessage,
            ShowList,
            ShowEdit,
            Count
        }
        /// Current icon
        Icons _currentIcon;
        private Core _coreproc;

        #region var
        /// <summary>
        /// Used to build the Listen tooltip. This class only sets it to an empty string.
        /// </summary>
        public string strListenAddress;
        /// <summary>
        /// Loaded from settings in the constructor and saved back when the form closes.
        /// </summary>
        public Point dlgLoc;
        #endregion


        private const char _pathSplitter = ';';
        private DC.PosGui2.Properties.Settings sets = new DC.PosGui2.Properties.Settings();

        public static string GetInstallFolder()
        {
            // The variable may hold several folders separated by ';'; the last one is used. For
            // example, "C:\a;D:\b" gives "D:\b".
            string s = Environment.GetEnvironmentVariable("CSINSTALL");
            if (!string.IsNullOrEmpty(s))
            {
                String[] ss = s.Split(_pathSplitter);
                s = ss[ss.Length - 1];
            }
            // If the variable is empty or its folder does not exist, the folder of the running
            // assembly is used instead.
            if (String.IsNullOrEmpty(s) || !Directory.Exists(s))
            {
                // if folder not found - set in current folder
                s = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            return s;
        }

        #region Form behavior methods
        public TrayForm()
        {
            // The form is hidden before its controls are built; only the tray icon is meant to be
            // seen.
            Visible = false;
            strListenAddress = "";
            dlgLoc = new Point(-1, -1);
            InitializeComponent();
            // Must follow InitializeComponent, which creates notifyIcon.
            ModifyIcon(Icons.Off);
            notifyIcon.Visible = true;
            FileTracer fileTrace
            = new FileTracer(GetInstallFolder() + "\\LOG\\TestGUI", ".log", true);
            // The listener is added before Core starts, so Init errors reach the log file.
            Trace.Listeners.Add(fileTrace);

            sets.Reload();
            dlgLoc.X  = sets.LeftDialog;
            dlgLoc.Y  = sets.TopDialog;
            _coreproc = new Core(this);
            // Init Core and start 
            Errors.Err res = _coreproc.Init();
            if (res != Errors.Err.Ok)
            {
                Trace.TraceError("Error {0} Init core process", res.ToString());
                // On init failure Run is skipped and the icon stays Off.
                return;
            }
            _coreproc.Run();
        }

        private delegate void ModifyIconCallback(Icons icon);

        public void ModifyIcon(Icons iconType)
        {
            // Invoke blocks until the UI thread has run the call. The IsDisposed check skips the
            // call on a disposed form, where Invoke would throw.
            if (InvokeRequired)
            { // We're not in the UI thread, so we need to call Invoke
                if (!IsDisposed)
                    Invoke(new ModifyIconCallback(ModifyIcon), new object[] { iconType });
                return;
            }
            // Must be on the UI thread due to UI access
            if (_currentIcon != iconType)
            {
                // The previous icon is disposed before a new one is assigned.
                if (notifyIcon.Icon != null) notifyIcon.Icon.Dispose();
                switch (iconType)
                {
                    case Icons.Off:
                        notifyIcon.Icon = Properties.Resources.gear_forbidden;
                        notifyIcon.Text = "Не работаем...";
                        break;
                    case Icons.Listen:
                        notifyIcon.Icon = Properties.Resources.user_headphones;
                        notifyIcon.Text = String.Format("Слушаю порт {0}", strListenAddress);
                        break;

                    case Icons.ShowMessage:
                        notifyIcon.Icon = Properties.Resources.hand_point2;
                        notifyIcon.Text = "Читай сообщение!";
                        break;

                    case Icons.ShowList:
                        notifyIcon.Icon = Properties.Resources.hand_point_find;
                        notifyIcon.Text = "Выбирай! Я подожду...";
                        break;

                    case Icons.ShowEdit:
                        notifyIcon.Icon = Properties.Resources.hand_point;
                        notifyIcon.Text = "Вводи! Я читаю...";
                        break;

                }
                _currentIcon = iconType;
            }
        }

        private void TrayFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (_coreproc != null)
            {
                // The location is read from Core before Stop, then written to settings and saved.
                dlgLoc = _coreproc.getDlgLocation();
                _coreproc.Stop();
                sets.LeftDialog = dlgLoc.X;
                sets.TopDialog = dlgLoc.Y;
                sets.Save();
            }
        }
        #endregion
        private void TrayMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Equals(dcControlMenuItem))
            { // running console service 
                ProcessStartInfo oInfo = new ProcessStartInfo();
                oInfo.CreateNoWindow = false;
                oInfo.UseShellExecute = false;
                // The program file name is the menu item's text plus ".exe", looked up with the
                // install folder as working directory.
                oInfo.FileName = dcControlMenuItem.Text + ".exe";
                oInfo.WindowStyle = ProcessWindowStyle.Normal;
                oInfo.WorkingDirectory
                    = GetInstallFolder();
                try
                {
                    // The using block only releases the Process object; the started program keeps
                    // running.
                    using (Process.Start(oInfo))
                    { }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error {0} Init core process", ex.ToString());
                }
            }
            else if (e.ClickedItem.Equals(exitMenuItem))
            { // Выход
                Close();
            }
        }

        private void TrayFormActivated(object sender, EventArgs e)
        {
            // The form hides again every time it is activated, so only the tray icon stays
            // visible.
            Visible = false;
        }
    }

}
