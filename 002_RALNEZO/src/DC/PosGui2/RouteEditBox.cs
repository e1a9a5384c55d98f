using System;
using System.Threading;
using System.Diagnostics;

using DC.PosGui2.Enums;
using DC.PosGui2.Models;
using DC.PosGui2.ViewModels;

namespace DC.PosGui2
{
    /// <summary>
    /// Shows an edit dialog from a worker thread. Each instance serves one Process call, because
    /// starting the same thread twice throws.
    /// </summary>
    class RouteEditBox : RouteBox, IDisposable
	{
        private readonly Thread _thread;

        public string UserData;
        private volatile bool needFinish;

        public RouteEditBox()
        {
            _thread = new Thread(IdleThread);
            DlgResult = DialogResults.NoInit;
            needFinish = false;
        }

        public void Process(Object mesData)
        {
            _thread.Start(mesData);
            // NoInit, Init and InProcess mean the dialog is not done. Any other value, set by the
            // worker or the finish handler, releases the caller.
            while (DlgResult == DialogResults.InProcess ||
                   DlgResult == DialogResults.Init ||
                   DlgResult == DialogResults.NoInit)
            {
                Thread.Sleep(30);
            }
        }

        private void IdleThread(Object oMesData)
        {
            var mesData = oMesData as MessageData;
            if (mesData != null)
            {
                try
                {
                    dialogModel.OnFinish += _dlg_OnFinish;
                    dialogModel.ShowSetting(mesData.Message, mesData.Caption,
                                                        mesData.Buttons,
                                                        mesData.Icon,
                                                        mesData.TimeoutSec);
                    // настройка полей ввода
                    if (dialogModel.ShowEditSetting(mesData.Queries) != 0)
                    {
                        // A non-zero code from the field setup ends the worker with Error, which
                        // also releases Process.
                        DlgResult = DialogResults.Error;
                        return;
                    }

                    DlgResult = dialogModel.GetResult();
                    dialogModel.Visible = true;
                    while (!needFinish)
                    {
                        Thread.Sleep(30);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("Error show dialog: {0}", e.Message);
                    DlgResult = DialogResults.Error;
                }
            }
        }

        void _dlg_OnFinish(DialogResults dlgResult)
        {
            // Assigned before DlgResult so a caller released by the new result already sees the
            // entry.
            UserData = dialogModel.UserEnter;
            DlgResult = dlgResult;
            needFinish = true;
            dialogModel.OnFinish -= _dlg_OnFinish;
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (dialogModel != null)
            {
                dialogModel.Close();
            }
            _thread.Abort();
        }

        #endregion
    }
}
