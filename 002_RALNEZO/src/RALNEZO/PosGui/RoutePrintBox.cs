/*
 * Shows a form displaying a text on its own worker thread, modally for that thread. Process waits
 * only until DlgResult leaves NoInit. The worker sets Init just before ShowDialog, so Process
 * returns while the form is open. DlgResult becomes Ok after the form closes, or Error on an
 * exception or non-string input. When an owner form is given, closing it closes this form, and
 * that link is removed as soon as this form starts closing.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RALNEZO.PosGui
{
    internal class RoutePrintBox : IDisposable
    {
        private readonly Thread _thread;

        private FormPrint _dlg;
        private readonly Form _owner;

        public volatile DialogMessageBox.Results DlgResult;

        public RoutePrintBox(Form owner) : this()
        {
            _owner = owner;
            // This subscription is why the owner constructor needs a non-null form.
            _owner.FormClosed += OwnerOnFormClosed;
        }

        private void OwnerOnFormClosed(object sender, FormClosedEventArgs formClosedEventArgs)
        {
            if (_dlg != null && !_dlg.Disposing)
            {
                // The form belongs to the worker thread, so Close is sent through Invoke rather
                // than called directly.
                _dlg.Invoke(new MethodInvoker(_dlg.Close));
            }
        }

        public RoutePrintBox()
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
            if (oMesData is string strPrint)
            {
                try
                {
                    _dlg = new FormPrint();
                    _dlg.FormClosing += DlgFormClosing;
                    _dlg.TextPrint = strPrint;
                    DlgResult = DialogMessageBox.Results.Init;
                    // ShowDialog runs the form's message loop on this worker thread and returns
                    // only when the form closes.
                    _dlg.ShowDialog();
                    DlgResult = DialogMessageBox.Results.Ok;
                }
                catch (Exception e)
                {
                    // The message is discarded; only the Error state is reported.
                    _ = e.Message;
                    DlgResult = DialogMessageBox.Results.Error;
                }
            }
            else
                DlgResult = DialogMessageBox.Results.Error;
        }

        private void DlgFormClosing(object sender, FormClosingEventArgs e)
        {
            // Unhooking here stops a later owner close from invoking on this form after it has
            // closed.
            if (_owner != null) _owner.FormClosed -= OwnerOnFormClosed;
        }

        public void Dispose()
        {
            // Invoke requires a window handle, so the form is closed only if its handle was
            // created.
            if (_dlg != null && _dlg.IsHandleCreated) _dlg.Invoke(new MethodInvoker(_dlg.Close));
            _thread.Abort();
        }
    }
}
