/*
 * Shows an edit-style DialogMessageBox on its own thread and blocks the caller until the dialog
 * reports a final result. Process starts the worker, then polls DlgResult every 30 ms while it is
 * NoInit, Init or InProcess. The worker sets up the dialog, stores its first result and calls
 * NeedShow. It then waits until the OnFinish handler stores the typed input and the final result
 * and sets needFinish. A Thread can be started only once, so each instance handles one request.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace DC.ServiceGUI
{
    class RouteEditBox : IDisposable
    {
        private readonly Thread _thread;
        private DialogMessageBox _dlg;
        private readonly IWin32Window _owner;
        /// <summary>
        /// Volatile because it is written by the worker and the dialog callback and read by the
        /// polling caller.
        /// </summary>
        public volatile DialogMessageBox.Results DlgResult; 
        public String UserData;
        private volatile bool needFinish;

        public RouteEditBox(DialogMessageBox dlg)
            : this()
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


        public void Process(Object mesData)
        {
            _thread.Start(mesData);
            while (DlgResult == DialogMessageBox.Results.InProcess || 
                   DlgResult == DialogMessageBox.Results.Init ||
                   DlgResult == DialogMessageBox.Results.NoInit)
            {
                Thread.Sleep(30);
            }
        }

        private void IdleThread(Object oMesData)
        {
            var mesData = oMesData as MessageData;
            if (mesData == null) return;
            if (_dlg == null) _dlg = new DialogMessageBox();
            _dlg.OnFinish   += _dlg_OnFinish;
            _dlg.ShowSetting(mesData.Message, mesData.Caption, mesData.Buttons, mesData.Icon, mesData.TimeoutSec);
            // A nonzero return sets Error, which ends the caller's wait loop at once.
            if (_dlg.ShowEditSetting(mesData.Queries) != 0)
            {
                DlgResult = DialogMessageBox.Results.Error;
                return;
            }
            // If GetResult already returns a final state here, Process returns before the user
            // answers.
            DlgResult = _dlg.GetResult();
            _dlg.NeedShow(_owner);
            while (!needFinish)
            {
                Thread.Sleep(30);
            }

        }

        void _dlg_OnFinish(DialogMessageBox.Results dlgResult)
        {
            // UserData is stored before the volatile DlgResult write, so a caller that sees the
            // final result also sees the input.
            UserData  = _dlg.UserEnter;
            DlgResult = dlgResult;
            needFinish = true;
        }



        /// <summary>
        /// Closes the dialog, then aborts the worker, which may still be sleeping in its wait loop.
        /// </summary>
        public void Dispose()
        {
            if (_dlg != null) _dlg.Close();
            _thread.Abort();
        }
    }
}
