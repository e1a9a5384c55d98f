/*
 * Shows a list-selection dialog on a worker thread and blocks the caller until a final result
 * arrives. Process polls DlgResult every 30 ms while it is NoInit, Init or InProcess. The worker
 * sets up the message, buttons and list items from the MessageData, shows the dialog, and waits
 * for needFinish. The finish handler copies the chosen entry into UserData before publishing the
 * result, and Dispose closes the dialog and aborts the worker.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using RALNEZO.PosGui;

namespace RALNEZO.PosGui
{
    internal class RouteListBox : IDisposable
    {
        private readonly Thread _thread;

        private DialogMessageBox _dlg;
        private readonly IWin32Window _owner;

        public volatile DialogMessageBox.Results DlgResult;
        public string UserData;

        /// <summary>
        /// It starts false as the field default, and only the finish handler sets it true.
        /// </summary>
        private volatile bool needFinish;

        public RouteListBox(DialogMessageBox dlg) : this()
        {
            _dlg = dlg;
        }

        public RouteListBox(IWin32Window owner) : this()
        {
            _owner = owner;
        }

        public RouteListBox()
        {
            _dlg = null;
            _owner = null;
            _thread = new Thread(IdleThread);
            DlgResult = DialogMessageBox.Results.NoInit;
        }

        public void Process(object mesData)
        {
            _thread.Start(mesData);
            while (DlgResult == DialogMessageBox.Results.InProcess ||
                   DlgResult == DialogMessageBox.Results.NoInit ||
                   DlgResult == DialogMessageBox.Results.Init)
                Thread.Sleep(30);
        }

        private void IdleThread(object oMesData)
        {
            if (oMesData is MessageData mesData)
            {
                if (_dlg == null)
                    _dlg = new DialogMessageBox();
                _dlg.OnFinish += _dlg_OnFinish;
                _dlg.ShowSetting(mesData.Message, mesData.Caption, mesData.Buttons, mesData.Icon, mesData.TimeoutSec);
                // Queries holds the newline-separated items built by MessageData.ParseList.
                _dlg.ShowListSetting(mesData.Queries);
                DlgResult = _dlg.GetResult();
                _dlg.NeedShow(_owner);
                // Spinning here keeps the worker thread alive while the dialog is shown from it,
                // until the finish event arrives.
                while (!needFinish)
                    Thread.Sleep(30);
            }
        }

        private void _dlg_OnFinish(DialogMessageBox.Results dlgResult)
        {
            UserData = _dlg.UserEnter;
            // Setting DlgResult after UserData means the caller never reads a final result without
            // the selection.
            DlgResult = dlgResult;
            needFinish = true;
        }

        public void Dispose()
        {
            _dlg?.Close();
            _thread.Abort();
        }
    }
}
