/*
 * Shows an information DialogMessageBox on a worker thread. Process waits only until DlgResult
 * leaves NoInit, not for the user to close the box. The worker configures the dialog and records
 * its result. It calls NeedShow only if the dialog is not already visible, then reads the result
 * again. Any exception in that path is traced and becomes Error. There is no OnFinish handler, so
 * this class does not update the result after the user closes the box.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace DC.ServiceGUI
{
    internal class RouteInfoBox : IDisposable
    {
        private readonly Thread _thread;
        private DialogMessageBox _dlg;
        private readonly IWin32Window _owner;
        public volatile DialogMessageBox.Results DlgResult; 
        public RouteInfoBox(DialogMessageBox dlg)
            : this()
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
        private void IdleThread(Object oMesData)
        {
            var mesData = oMesData as MessageData;
            if (mesData == null)
            {
                return;
            }
 
            try
            {
                if (_dlg == null) _dlg = new DialogMessageBox();
                // This overload takes no buttons; only the text, caption, icon and timeout are
                // passed.
                _dlg.ShowSetting(mesData.Message, mesData.Caption, mesData.Icon, mesData.TimeoutSec);
                // The first result read is what releases Process, before NeedShow runs.
                DlgResult = _dlg.GetResult();
                if (!_dlg.Visible)
                {
                	_dlg.NeedShow(_owner);
                }
                // Read again so DlgResult reflects the dialog after NeedShow returns.
                DlgResult = _dlg.GetResult();
            }
            catch (Exception e)
            {
                Trace.TraceError("Error show dialog: {0}",e.Message);
                DlgResult = DialogMessageBox.Results.Error;
            }
        }

        public void Process(Object mesData)
        {
            _thread.Start(mesData);
            // Only NoInit keeps the caller waiting; Init or InProcess is enough to return.
            while (DlgResult == DialogMessageBox.Results.NoInit)
            {
                Thread.Sleep(30);
            }
        }

        public void Dispose()
        {
            if (_dlg != null) _dlg.Close();
            _thread.Abort();
        }
    }
}
