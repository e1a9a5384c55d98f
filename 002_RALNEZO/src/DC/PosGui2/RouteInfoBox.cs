using System;
using System.Threading;
using System.Diagnostics;

using DC.PosGui2.Enums;
using DC.PosGui2.Models;
using DC.PosGui2.ViewModels;

namespace DC.PosGui2
{
    /// <summary>
    /// Shows an informational dialog. Process does not wait for the user and returns as soon as the
    /// result leaves NoInit.
    /// </summary>
    class RouteInfoBox : RouteBox, IDisposable
	{
        private readonly Thread _thread;

        public RouteInfoBox()
        {
            _thread = new Thread(IdleThread);
            DlgResult = DialogResults.NoInit;
        }

        public void Process(Object mesData)
        {
            _thread.Start(mesData);
            // Unlike the other boxes, Init and InProcess also release the caller here.
            while (DlgResult == DialogResults.NoInit)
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
                    dialogModel.ShowSetting(mesData.Message, mesData.Caption,
                                                        mesData.Icon,
                                                        mesData.TimeoutSec);

                    DlgResult = dialogModel.GetResult();
                    if (!dialogModel.Visible)
                    {
                        dialogModel.Visible = true;
                    }
                    DlgResult = dialogModel.GetResult();
                }
                catch (Exception e)
                {
                    Trace.TraceError("Error show dialog: {0}", e.Message);
                    DlgResult = DialogResults.Error;
                }
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (dialogModel != null)
            {
                dialogModel.Close();
            }
            // Aborts the worker in case it is still inside the dialog calls.
            _thread.Abort();
        }
        #endregion
    }
}
