/*
 * Runs the tray side of the GUI. The constructor sets up file tracing, restores the saved dialog
 * position from user settings and creates the tray icon with its menu. init creates and starts
 * Core, and Stop saves the position Core reports and removes the icon. Window behaviour is
 * delegated to the four Action properties, which do nothing while unset. Icon changes may come
 * from other threads and are sent to the creating thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DC.PosGui2.Enums;
using DC.PosGui2.Properties;
using DC.PosGui2.Resources;
using Err = DC.PosGui2.Enums.Errors.Err;

namespace DC.PosGui2.ViewModels
{
    /// <summary>
    /// Model of the hidden main window: the tray icon and its menu, the saved dialog position and
    /// the Core that serves the requests (as TrayForm does for PosGui).
    /// </summary>
    public class MainViewModel : VisibleModel
    {
        private readonly NotifyIcon _notifyIcon;
        // Core's threads change the icon; the change is sent to the thread that made the model.
        private readonly SynchronizationContext _ui = SynchronizationContext.Current;
        /// <summary>
        /// ModifyIcon compares this with the calling thread to decide whether to switch threads.
        /// </summary>
        private readonly Thread _uiThread = Thread.CurrentThread;
        private Core _core;
        private IconsType _currentIcon = IconsType.NoSetting;
        private string _listenAddress;

        public Action CloseAction { get; set; }
        public Action ShowAction { get; set; }
        public Action HideAction { get; set; }
        public Action WindowStateAction { get; set; }

        /// <summary>
        /// Saved dialog position; -1 means none.
        /// </summary>
        public Point dlgLoc;

        public string ListenAddress
        {
            get { return _listenAddress; }
            set { Set(ref _listenAddress, value, "ListenAddress"); }
        }

        public IconsType CurrentIcon
        {
            get { return _currentIcon; }
            set { ModifyIcon(value); }
        }

        public MainViewModel()
        {
            // Trace output goes to a FileTracer under the LOG folder of the install folder.
            Trace.Listeners.Add(new FileTracer(Path.Combine(GetInstallFolder(), "LOG", "TestGUI"), ".log", true));
            // Reload rereads the stored user settings before the saved dialog position is taken
            // from them.
            Settings.Default.Reload();
            dlgLoc = new Point(Settings.Default.LeftDialog, Settings.Default.TopDialog);

            var menu = new ContextMenuStrip();
            // The first item starts DC Control.exe from the install folder; the second asks the
            // owner to close through CloseAction.
            menu.Items.Add("DC Control", null, (s, e) => StartControl());
            menu.Items.Add("Выход", null, (s, e) => CloseAction?.Invoke());
            _notifyIcon = new NotifyIcon { ContextMenuStrip = menu, Visible = true };
            // A double click brings the main window back by calling ShowAction and then
            // WindowStateAction.
            _notifyIcon.DoubleClick += (s, e) =>
            {
                ShowAction?.Invoke();
                WindowStateAction?.Invoke();
            };
        }

        private static string GetInstallFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Loads the config and starts listening; false when either fails.
        /// </summary>
        public bool init()
        {
            _core = new Core(this);
            // A failed Init is traced with Core's error code; a failed Run just returns false.
            if (!_core.Init())
            {
                Trace.TraceError("Error {0} Init core process", _core.Error);
                return false;
            }
            return _core.Run() == Err.Ok;
        }

        /// <summary>
        /// Saves the dialog position, stops Core and removes the tray icon.
        /// </summary>
        public void Stop()
        {
            if (_core != null)
            {
                // The position is read before Core stops and is then saved as LeftDialog and
                // TopDialog for the next start.
                dlgLoc = _core.getDlgLocation();
                _core.Stop();
                // Clearing _core makes a second Stop skip the save.
                _core = null;
                Settings.Default.LeftDialog = dlgLoc.X;
                Settings.Default.TopDialog = dlgLoc.Y;
                Settings.Default.Save();
            }
            // The icon is hidden even when no Core was started, so it does not stay in the tray
            // after exit.
            _notifyIcon.Visible = false;
        }

        public void ModifyIcon(IconsType iconType)
        {
            // Off the creating thread, Send runs the same call on the UI thread and waits for it.
            // If no SynchronizationContext existed at construction, the change runs on the calling
            // thread.
            if (_ui != null && Thread.CurrentThread != _uiThread)
            {
                _ui.Send(_ => ModifyIcon(iconType), null);
                return;
            }
            // An unchanged type returns early, so the Listen tooltip keeps the ListenAddress it
            // had when that icon was set.
            if (_currentIcon == iconType)
                return;
            // A type not listed here changes nothing on the icon but is still stored as current.
            switch (iconType)
            {
                case IconsType.Off:
                    _notifyIcon.Icon = Resource.gear_forbidden;
                    _notifyIcon.Text = "Не работаем...";
                    break;
                case IconsType.Listen:
                    _notifyIcon.Icon = Resource.user_headphones;
                    _notifyIcon.Text = string.Format("Слушаю порт {0}", ListenAddress);
                    break;
                case IconsType.ShowMessage:
                    _notifyIcon.Icon = Resource.hand_point2;
                    _notifyIcon.Text = "Читай сообщение!";
                    break;
                case IconsType.ShowList:
                    _notifyIcon.Icon = Resource.hand_point_find;
                    _notifyIcon.Text = "Выбирай! Я подожду...";
                    break;
                case IconsType.ShowEdit:
                    _notifyIcon.Icon = Resource.hand_point;
                    _notifyIcon.Text = "Вводи! Я читаю...";
                    break;
            }
            _currentIcon = iconType;
        }

        private static void StartControl()
        {
            try
            {
                // The process is not waited on, and using only releases its handle. A failure to
                // start is traced, not thrown.
                using (Process.Start(new ProcessStartInfo(Path.Combine(GetInstallFolder(), "DC Control.exe")) { UseShellExecute = false, WorkingDirectory = GetInstallFolder() }))
                {
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error {0} start DC Control", ex.Message);
            }
        }
    }
}
