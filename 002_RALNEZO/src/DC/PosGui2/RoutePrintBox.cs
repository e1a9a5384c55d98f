/*
 * Shows a FormPrint dialog with given text on its own thread so the caller is not held until the
 * dialog closes. Process starts the thread and spins until the thread reports that the dialog is
 * about to open or that it failed. DlgResult is the shared state between the two threads. When an
 * owner form is given, closing it also closes the dialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DC.PosGui2.Enums;

namespace DC.PosGui2
{
    internal class RoutePrintBox : IDisposable
    {
        #region Private Data Member

        private readonly Thread _thread;
        private FormPrint _dlg;

        #endregion

        /// <summary>
        /// Volatile because the dialog thread writes it while Process polls it from the calling
        /// thread.
        /// </summary>
        public volatile DialogResults DlgResult;
        private readonly Form _owner;

        public RoutePrintBox(Form owner) : this()
        {
            _owner = owner;
            // Unsubscribed again in DlgFormClosing once the dialog closes by itself.
            _owner.FormClosed += OwnerOnFormClosed;//для закрытия дочернего окна
        }

        private void OwnerOnFormClosed(object sender, FormClosedEventArgs formClosedEventArgs)
        {
            if (_dlg != null && !_dlg.Disposing)
            {
                _dlg.Invoke((MethodInvoker)(_dlg.Close));
            }
        }

        public RoutePrintBox()
        {
            _dlg = null;
            _owner = null;
            _thread = new Thread(IdleThread);
            DlgResult = DialogResults.NoInit;
        }

        /// <summary>
        /// Can run only once per instance, because a thread can be started only once. It returns
        /// when DlgResult leaves NoInit, which is before the dialog is closed.
        /// </summary>
        public void Process(object mesData)
        {
            _thread.Start(mesData);
            while (DlgResult == DialogResults.NoInit)
            {
                Thread.Sleep(30);
            }
        }

        private void IdleThread(object oMesData)
        {
            // Non-string data sets Error at once, which also ends the wait in Process.
            var strMesData = oMesData as string;
            if (strMesData != null)
                try
                {
                    _dlg = new FormPrint();
                    _dlg.FormClosing += DlgFormClosing;
                    _dlg.TextPrint = strMesData;
                    // Set before ShowDialog because ShowDialog blocks this thread until the dialog
                    // closes.
                    DlgResult = DialogResults.Init;
                    _dlg.ShowDialog();
                    DlgResult = DialogResults.Ok;
                }
                catch (Exception e)
                {
                    var s = e.Message;
                    DlgResult = DialogResults.Error;
                }
            else
                DlgResult = DialogResults.Error;
            return;
        }

        private void DlgFormClosing(object sender, FormClosingEventArgs e)
        {
            if (_owner != null) _owner.FormClosed -= OwnerOnFormClosed;
        }

        /// <summary>
        /// Closes the dialog through Invoke, since the form belongs to the dialog thread.
        /// </summary>
        public void Dispose()
        {
            if (_dlg != null && _dlg.IsHandleCreated) _dlg.Invoke((MethodInvoker)(_dlg.Close));
            _thread.Abort();
        }
    }
}
