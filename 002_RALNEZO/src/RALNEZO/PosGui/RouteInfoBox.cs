/*
 * Shows an informational dialog on a worker thread, with no buttons and no finish callback.
 * Process starts the worker and waits only until DlgResult leaves NoInit. It therefore returns
 * once the worker stores the first GetResult value, or Error if setup throws. The worker then
 * shows the dialog if it is not already visible and stores its result again.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using RALNEZO.PosGui;

namespace RALNEZO.PosGui
{
    internal class RouteInfoBox : IDisposable
    {
        private readonly Thread _thread;

        private DialogMessageBox _dlg;
        private readonly IWin32Window _owner;

        public volatile DialogMessageBox.Results DlgResult;

        public RouteInfoBox(DialogMessageBox dlg) : this()
        {
            _dlg = dlg;
        }

        public RouteInfoBox(IWin32Window owner) : this()
        {
            _owner = owner;
        }

        public RouteInfoBox()
        {
            _dlg = null;
            _owner = null;
            _thread = new Thread(IdleThread);
            DlgResult = DialogMessageBox.Results.NoInit;
        }

        public void Process(object mesData)
        {
            _thread.Start(mesData);
            while (DlgResult == DialogMessageBox.Results.NoInit) Thread.Sleep(30);
        }

        private void IdleThread(object oMesData)
        {
            if (oMesData is MessageData mesData)
            {
                try
                {
                    if (_dlg == null)
                    {
                        _dlg = new DialogMessageBox();
                    }

                    // This overload takes no buttons, unlike the other route classes.
                    _dlg.ShowSetting(mesData.Message, mesData.Caption, mesData.Icon, mesData.TimeoutSec);
                    DlgResult = _dlg.GetResult();
                    // A dialog passed in through the constructor may already be on screen, in
                    // which case it is only reconfigured.
                    if (!_dlg.Visible) _dlg.NeedShow(_owner);
                    DlgResult = _dlg.GetResult();
                }
                catch (Exception e)
                {
                    // An exception at any step sets Error, which is what releases Process if no
                    // result was stored before the failure.
                    Trace.TraceError(@"Error show dialog: {0}", e.Message);
                    DlgResult = DialogMessageBox.Results.Error;
                }
            }
        }

        public void Dispose()
        {
            _dlg?.Close();
            _thread.Abort();
        }
    }
}
