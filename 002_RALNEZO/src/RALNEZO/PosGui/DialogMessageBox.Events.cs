/*
 * Event side of the reusable dialog. Public calls made off the UI thread are rerun through Invoke.
 * A System.Timers tick counts `_timeouts` down and shows it in label2. Each way of ending turns
 * into a `Results` value in `DialogReturn`, is reported through `OnFinish`, and hides the form
 * instead of closing it: a button, Escape, the close box, `Stop` or the countdown reaching zero.
 * When the form is hidden, `DialogMessageBox_VisibleChanged` fills `UserEnter` according to
 * `modeWindow`. When it is shown, the same handler re-lays out the controls if `SetSettings`
 * enabled `_editControl`.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace RALNEZO.PosGui
{
    /// <summary>
    /// Вид модального окна
    /// </summary>
    public partial class DialogMessageBox : Form
    {
        // представляет метод для вызова в основном потоке UI
        private delegate int ShowEditSettingCallback(String mask);

        /// <summary>
        /// Показать поле ввода по маске
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public int ShowEditSetting(String mask)
        {
            // Off the UI thread the same method is rerun through Invoke, which waits for it, and
            // its int result is returned to the caller.
            if (this.InvokeRequired  && !this.IsDisposed)
            {
                return (int)Invoke(new ShowEditSettingCallback(ShowEditSetting), mask);

            }

            // The buttons stay disabled until `MaskedTextBox1KeyUp` sees a completed mask.
            // `InitInternal` enables them again for the next use.
            this.button1.Enabled = false;
            this.button2.Enabled = false;
            this.button3.Enabled = false;
            
          
            try
            {

                // Assigning `Mask` can throw for a mask the control rejects.
                maskedTextBox1.Mask = mask;


            }
            catch
            {
                // A return of 1 means the mask was refused and the box was not shown. A return of
                // 0 means it is shown and focused.
                return 1;
            }

            maskedTextBox1.Visible = true;
            maskedTextBox1.Focus();
            // `MODE.EDIT` makes the hide handler copy `maskedTextBox1.Text` into `UserEnter`.
            this.modeWindow = MODE.EDIT;
            return 0;
        }

        /// <summary>
        /// Runs on a timer thread once per Interval, which `InitInternal` sets to 1000 ms. For
        /// example, a remaining 75 becomes 74, and label2 shows "01:14".
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            var s = source as System.Timers.Timer;
            if (s != null)
            {
                if (_timeouts > 0)
                {
                    DialogReturn = Results.InProcess;
                    _timeouts--;
                    try
                    {
                        // The label is touched only through Invoke, and only while the timer is
                        // enabled and the form is visible. An exception thrown by Invoke on a form
                        // being torn down is dropped.
                        if (this.InvokeRequired && !this.Disposing && s.Enabled && this.Visible)
                        {
                            Invoke((MethodInvoker)(() => label2.Text = string.Format("{0:D2}:{1:D2}", _timeouts / 60, _timeouts % 60)));
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // At zero the timer stops, Timeout is reported and the form is hidden. The
                    // hide handler then skips reporting again, because the result is already
                    // Timeout.
                    s.Stop();
                    DialogReturn = Results.Timeout;
                    if(OnFinish != null)
                        OnFinish(DialogReturn);

                    MakeVisible(false);
                }
            }
            
        }

        private delegate Results getresultCallback();
        /// <summary>
        /// Возвращает реультат диалога, мультипоточно
        /// </summary>
        /// <returns></returns>
        public Results GetResult()
        {
            // `DialogReturn` is read on the UI thread when called from elsewhere.
            if (this.InvokeRequired && !this.IsDisposed)
            {
                return (Results)Invoke(new getresultCallback(GetResult));
            }

            return DialogReturn;
        }

        /// <summary>
        /// Показать или скрыть окно
        /// </summary>
        private void MakeVisible(bool isVisible)
        {
            if (this.InvokeRequired && !this.IsDisposed)
            {
                // Invoke waits, so the visibility change and its `VisibleChanged` handler have
                // finished before `MakeVisible` returns.
                Invoke((MethodInvoker) (() => MakeVisible(isVisible)));
            }
            else
            {
                Visible = isVisible;
            }
        }

        /// <summary>
        /// Событие на первой кнопке
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button1Click(object sender, EventArgs e)
        {
            // The timer is stopped first, so a later tick cannot overwrite the result with
            // InProcess or Timeout. The value comes from the mapping made in `ShowSetting`. A
            // button that was never mapped gives None.
            _oTimer.Stop();
            DialogReturn = _button1;
            MakeVisible(false);
            if(OnFinish != null)
                OnFinish(DialogReturn);
        }

        /// <summary>
        /// Событие на второй кнопке
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button2Click(object sender, EventArgs e)
        {
            _oTimer.Stop();
            DialogReturn = _button2;
            MakeVisible(false);
            if(OnFinish != null)
                OnFinish(DialogReturn);
        }

        private void Button3Click(object sender, EventArgs e)
        {
            _oTimer.Stop();
            DialogReturn = _button3;
            MakeVisible(false);

            if(OnFinish != null)
                OnFinish(DialogReturn);
        }

        private void DialogMessageBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 27 is Escape. Because the designer sets `KeyPreview`, the form sees it
            // even while a child control has focus.
            if (e.KeyChar == 27)
            {
                _oTimer.Stop();
                DialogReturn = Results.None;
                if(OnFinish != null)
                    OnFinish(DialogReturn);
                MakeVisible(false);
            }
        }

        private void DialogMessageBoxFormClosing(object sender, FormClosingEventArgs e)
        {
            if (listBox1.Visible)
            {
                // The selected index is encoded as a power of two: index 2 gives "4". With no
                // selection, -1 gives 0.5, which is cast to 0 and gives "0".
                UserEnter =  ((int)Math.Pow(2, listBox1.SelectedIndex)).ToString(CultureInfo.InvariantCulture);
            }
            else if (maskedTextBox1.Visible)
            {
                UserEnter = maskedTextBox1.Text;
                // A user close reports once, below.
                if (!maskedTextBox1.MaskCompleted && DialogReturn != Results.Timeout && e.CloseReason != CloseReason.UserClosing)
                {
                    DialogReturn = Results.None;
                    if(OnFinish != null)
                        OnFinish(DialogReturn);

                }

            }

            // The close box, shown when `SetParameters`'s `Closeable` flag is set, is turned into
            // a hide with None. Setting `e.Cancel` keeps the form alive so it can be reused.
            if (e.CloseReason == CloseReason.UserClosing )
            {
                _oTimer.Stop();
                DialogReturn = Results.None;
                if(OnFinish != null)
                    OnFinish(DialogReturn);
                MakeVisible(false);

                e.Cancel = true;
            }

        }

        /// <summary>
        /// All three buttons are enabled or disabled together, including hidden ones.
        /// </summary>
        private void MaskedTextBox1KeyUp(object sender, KeyEventArgs e)
        {
            if (maskedTextBox1.MaskCompleted)
            {
                this.button1.Enabled = true;
                this.button2.Enabled = true;
                this.button3.Enabled = true;
            }
            else
            {
                this.button1.Enabled = false;
                this.button2.Enabled = false;
                this.button3.Enabled = false;
            }

            
        }

        private void DialogMessageBox_VisibleChanged(object sender, EventArgs e)
        {
            // On hide, `UserEnter` is captured according to the mode. An incomplete mask reports
            // None only when no hiding path has reported a result already.
            if (!Visible)
            {
                if (modeWindow == MODE.LIST)
                {
                    UserEnter =
                        ((int) Math.Pow(2, listBox1.SelectedIndex)).ToString(CultureInfo.InvariantCulture);
                }
                else if (modeWindow == MODE.EDIT)
                {
                    UserEnter = maskedTextBox1.Text;
                    // Timeout, Close and None have already been reported by the path that hides.
                    if (!maskedTextBox1.MaskCompleted && DialogReturn != Results.Timeout && DialogReturn != Results.Close && DialogReturn != Results.None)
                    {
                        DialogReturn = Results.None;
                        if (OnFinish != null)
                            OnFinish(DialogReturn);

                    }

                }
                return;
            }

            // `_editControl` is set by `SetSettings` when a font size, height or width is
            // configured.
            if (_editControl)
            {
                
                // Content starts 10 px right of label2, and input boxes start one font size below
                // label1.
                var xstart = label2.Location.X + label2.Size.Width +  10 ;
                var ystart = label1.Location.Y + label1.Height + (int)label1.Font.Size;

                //Корректирую выравнивание в зависимости от фиксированной горизонтальнй длинны
                if (label1.Width + label2.Location.X + label2.Size.Width + 10 > this.Width)
                {
                    // Example: Width 400, with label2 at X 9 and width 34, gives a label limit of
                    // 400 - 43 - 30 = 327. The list and the mask box then get 317.
                    label1.MaximumSize = new System.Drawing.Size(this.Width - label2.Location.X - label2.Size.Width - 30, 0);
                    this.listBox1.Width =  label1.MaximumSize.Width - 10;
                    this.maskedTextBox1.Width = label1.MaximumSize.Width - 10;
                }

                //коррегируем положение    
                label1.Location = new System.Drawing.Point(xstart, label1.Location.Y);
                // `ystart` moves to 10 px below whichever input box is visible, so the buttons sit
                // under it.
                if (maskedTextBox1.Visible)
                {
                    maskedTextBox1.Location = new System.Drawing.Point(xstart, label1.Location.Y + (int)label1.Font.Size + label1.Height);
                    ystart = maskedTextBox1.Location.Y  + maskedTextBox1.Height + 10;
                    
                }
                if (listBox1.Visible)
                {
                    listBox1.Location = new System.Drawing.Point(xstart, label1.Location.Y + (int)label1.Font.Size + label1.Height);
                    ystart = listBox1.Location.Y  + listBox1.Height + 10;
                }

                int buttonsW = 0;
                int istart = 0;
                int ibutton = 0;
                bool changedSide = false;

                var lstButtons = new[]{this.button1, this.button2, this.button3};


               // The width sum counts every button plus a 5 px gap, whether the button is visible
               // or not.
               Array.ForEach(lstButtons,b=> buttonsW += b.Width + 5);

               // When the buttons are too wide they run left to right. They start at `xstart` if
               // label2's bottom plus 10 lies below `ystart`, otherwise at label2's X.
               if (buttonsW > this.Width - 25)
               {
                   ibutton = label2.Location.Y + label2.Height + 10 > ystart ? xstart : label2.Location.X;
               }
               else
               {
                   // Otherwise the buttons are right-aligned in reverse order. Each visible button
                   // is shifted left by its width + 5 before it is placed. Example: Width 296 with
                   // three 75 px buttons puts button3 at 191, button2 at 111 and button1 at 31.
                   changedSide = true;
                   Array.Reverse(lstButtons);
                   ibutton =  this.Width - 25;
               }

               foreach (var x in lstButtons)
               {
                    if (x.Visible)
                    {
                        if (changedSide)
                        {
                            istart -= x.Width + 5;
                        }

                        x.Location = new System.Drawing.Point(ibutton + istart, ystart);

                        if (!changedSide)
                        {
                            istart += x.Width + 5;
                        }
                    }
                }
            }
        }

        private void DialogMessageBox_LocationChanged(object sender, EventArgs e)
        {
            // `isMoved` is also set by the clamping moves below, once any mode is active.
            if (modeWindow != MODE.NONE)
            {
                isMoved = true;
                
            }
            // Left and top are clamped to 0. Right and bottom are clamped to the working area's
            // edges.
            if (this.Left < 0)
                this.Left = 0;
            if (this.Top < 0)
                this.Top = 0;
            if (SystemInformation.WorkingArea.Right < this.Left + this.Width)
                this.Left = SystemInformation.WorkingArea.Right - this.Width;
            if (SystemInformation.WorkingArea.Top + SystemInformation.WorkingArea.Height < this.Top + this.Height)
                this.Top = SystemInformation.WorkingArea.Top + SystemInformation.WorkingArea.Height - this.Height;
        }

        /// <summary>
        /// Forced end: the result is Close and is reported before the form is hidden. The hide
        /// handler skips reporting Close again.
        /// </summary>
        public void Stop()
        {
            _oTimer.Stop();
            DialogReturn = Results.Close;
            if (OnFinish != null)
                OnFinish(DialogReturn);
            MakeVisible(false);
        }
    }
}
