/*
 * Shows FormPrint with the given text as a modal window on its own thread. Process returns once
 * DlgResult leaves NoInit: either Init, set just before the window opens, or Error. If the owner
 * form closes first, its FormClosed handler closes the print window through Invoke, because the
 * window belongs to the worker thread. When the print window starts closing, it unsubscribes from
 * the owner. Ok is set after ShowDialog returns.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace DC.ServiceGUI
{
    internal class RoutePrintBox : IDisposable
    {
        private readonly Thread _thread;
        private FormPrint _dlg;
        private readonly Form _owner;
        public volatile DialogMessageBox.Results DlgResult;
        public RoutePrintBox(Form owner)
            : this()
        {
            _owner = owner;
            // Subscribing here ties the print window's lifetime to the owner's closing.
            _owner.FormClosed += OwnerOnFormClosed;
        }

        void OwnerOnFormClosed(object sender, FormClosedEventArgs formClosedEventArgs)
        {
            // Invoke runs Close on the worker thread that owns the window's message loop.
            if (_dlg != null && !_dlg.Disposing)
                _dlg.Invoke((MethodInvoker)_dlg.Close);
        }

        public RoutePrintBox()
        {
            _dlg = null;
            _owner = null;
            _thread = new Thread(IdleThread);
            DlgResult = DialogMessageBox.Results.NoInit;
        }
        private void IdleThread(Object oMesData)
        {
            // The argument must be a string; anything else sets Error so Process returns.
            var mesData = oMesData as String;
            if (mesData == null)
            {
                DlgResult = DialogMessageBox.Results.Error;
                return;
            }
            try
            {
                _dlg = new FormPrint();
                _dlg.FormClosing += DlgFormClosing;
                _dlg.TextPrint = mesData;
                // Set before ShowDialog, which blocks, so the caller is released while the window
                // is still open.
                DlgResult = DialogMessageBox.Results.Init;
                // ShowDialog runs a message loop on this worker thread until the window closes.
                _dlg.ShowDialog();
                DlgResult = DialogMessageBox.Results.Ok;
            }
            catch(Exception)
            {
                DlgResult = DialogMessageBox.Results.Error;
            }
        }

        /// <summary>
        /// Removes the owner subscription so a later owner close does not target this window.
        /// </summary>
        void DlgFormClosing(object sender, FormClosingEventArgs e)
        {
            if (_owner != null) _owner.FormClosed -= OwnerOnFormClosed;
        }

        public void Process(Object mesData)
        {
            _thread.Start(mesData);
            while (DlgResult == DialogMessageBox.Results.NoInit) 
            {
                Thread.Sleep(30);
            }
        }

        public void Dispose()
        {
            // Invoke needs a window handle, so Close is marshalled only once the handle exists.
            if (_dlg != null && _dlg.IsHandleCreated) _dlg.Invoke(new MethodInvoker(_dlg.Close));
            _thread.Abort();
        }
    }
}
