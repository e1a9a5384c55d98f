/*
 * Shows a plain button DialogMessageBox on its own thread and blocks the caller until it reports a
 * final result. Process starts the worker and polls DlgResult every 30 ms while it is NoInit, Init
 * or InProcess. The worker configures the dialog with the request's text, caption, buttons, icon
 * and timeout, and stores the first result. It calls NeedShow, then sleeps until OnFinish delivers
 * the final result and sets needFinish. No user text is collected.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace DC.ServiceGUI
{
    class RouteMessageBox : IDisposable
    {
        private readonly Thread _thread;
        private DialogMessageBox _dlg;
        /// <summary>
        /// Volatile because the worker and the dialog callback write it while the caller polls it.
        /// </summary>
        public volatile DialogMessageBox.Results DlgResult;
        private readonly IWin32Window _owner;
        private volatile bool needFinish;

        public RouteMessageBox(DialogMessageBox dlg)
            : this()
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
            _dlg.OnFinish += _dlg_OnFinish;
            _dlg.ShowSetting(mesData.Message, mesData.Caption, mesData.Buttons, mesData.Icon, mesData.TimeoutSec);
            // Process may return here already if GetResult gives a final state.
            DlgResult = _dlg.GetResult();
            _dlg.NeedShow(_owner);
            // Keeps the worker alive until OnFinish fires.
            while (!needFinish)
            {
                Thread.Sleep(30);
            }

        }

        void _dlg_OnFinish(DialogMessageBox.Results dlgResult)
        {
            DlgResult = dlgResult;
            // The result is written before needFinish, so the worker exits only after the caller
            // can see the final value.
            needFinish = true;
        }



        /// <summary>
        /// Closes the dialog, then aborts the worker.
        /// </summary>
        public void Dispose()
        {
            if (_dlg != null) _dlg.Close();
            _thread.Abort();
        }


    }
}
