/*
 * Shows a plain message dialog with buttons on a worker thread and blocks the caller until the
 * user or a timeout finishes it. Process starts the worker and polls DlgResult every 30 ms while
 * it is NoInit, Init or InProcess. The worker configures the dialog from the MessageData, shows
 * it, and spins until the finish handler sets needFinish. The finish handler stores the final
 * result, and Dispose closes the dialog and aborts the worker.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RALNEZO.PosGui
{
    internal class RouteMessageBox : IDisposable
    {
        private readonly Thread _thread;

        private DialogMessageBox _dlg;
        private readonly IWin32Window _owner;

        public volatile DialogMessageBox.Results DlgResult;

        private volatile bool needFinish;

        public RouteMessageBox(DialogMessageBox dlg) : this()
        {
            _dlg = dlg;
        }

        public RouteMessageBox(IWin32Window owner) : this()
        {
            _owner = owner;
        }

        public RouteMessageBox()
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
                // If GetResult already returns a final state here, Process returns before the
                // dialog is shown.
                DlgResult = _dlg.GetResult();
                _dlg.NeedShow(_owner);
                // The worker must outlive the shown dialog, so it waits here for the finish event.
                while (!needFinish)
                    Thread.Sleep(30);
            }
        }

        private void _dlg_OnFinish(DialogMessageBox.Results dlgResult)
        {
            // The result is published before needFinish, so the caller can return while the worker
            // is still finishing.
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
