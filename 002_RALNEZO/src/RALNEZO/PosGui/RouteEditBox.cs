/*
 * Shows an edit dialog on a worker thread and blocks the caller until the dialog reports a final
 * result. Process starts the worker with a MessageData and polls DlgResult every 30 ms while it is
 * NoInit, Init or InProcess. The worker configures the dialog, shows it, and then spins until the
 * OnFinish handler sets needFinish. Dispose closes the dialog and aborts the worker.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using RALNEZO.PosGui;

namespace RALNEZO.PosGui
{
    internal class RouteEditBox : IDisposable
    {
        private readonly Thread _thread;

        private DialogMessageBox _dlg;
        private readonly IWin32Window _owner;

        public volatile DialogMessageBox.Results DlgResult;
        public string UserData;

        /// <summary>
        /// Keeps the worker thread alive after NeedShow until the dialog's finish event fires.
        /// </summary>
        private volatile bool needFinish;

        public RouteEditBox(DialogMessageBox dlg) : this()
        {
            _dlg = dlg;
        }

        public RouteEditBox(IWin32Window owner) : this()
        {
            _owner = owner;
        }

        public RouteEditBox()
        {
            _dlg = null;
            _owner = null;
            _thread = new Thread(IdleThread);
            DlgResult = DialogMessageBox.Results.NoInit;
            needFinish = false;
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
                // A nonzero return from the edit setup sets Error, which ends the caller's wait
                // without showing anything.
                if (_dlg.ShowEditSetting(mesData.Queries) != 0)
                {
                    DlgResult = DialogMessageBox.Results.Error;
                    return;
                }

                DlgResult = _dlg.GetResult();
                // The worker stays in the wait loop that follows, so NeedShow is expected to
                // return while the dialog is still open.
                _dlg.NeedShow(_owner);
                while (!needFinish)
                    Thread.Sleep(30);
            }
        }

        private void _dlg_OnFinish(DialogMessageBox.Results dlgResult)
        {
            // UserData is written before the volatile DlgResult, so a caller released from Process
            // sees the entered text.
            UserData = _dlg.UserEnter;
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
