/*
 * A reusable popup form that shows one message, list or masked-entry prompt at a time, counts down
 * a timeout, and reports whether a button, the Esc key or the timeout ended it. A caller first
 * calls a ShowSetting overload; the overloads are layered, so each resets the form and starts the
 * countdown, and the longer ones add an icon and buttons. The caller can then call ShowListSetting
 * or ShowEditSetting, and finally shows the form with NeedShow. Public methods marshal themselves
 * onto the UI thread with Invoke when called from another thread. The outcome is kept in
 * DialogReturn, is readable through GetResult, and is announced through OnFinish. When the form
 * hides or closes, the list selection or typed text is copied into UserEnter.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using Timer = System.Timers.Timer;

namespace RALNEZO.ServiceGUI
{
    public partial class DialogMessageBox : Form
    {
        /// <summary>
        /// Records which content the form shows. LocationChanged ignores moves while it is NONE,
        /// and VisibleChanged uses LIST and EDIT to decide what to copy into UserEnter.
        /// </summary>
        enum MODE
        {
            NONE,
            INFO,
            MESSAGE,
            EDIT,
            LIST
        };

        /// <summary>
        /// результат
        /// </summary>
        public enum Results
        {
            /// <summary>
            /// Ok, Cancel, Yes and No share the numeric values of the WinForms DialogResult members
            /// of the same names; the 300-range values are states of this form rather than buttons.
            /// </summary>
            Ok = 1,
            Cancel = 2,
            Yes = 6,
            No = 7,
            /// <summary>
            /// Stored when the countdown reaches zero.
            /// </summary>
            Timeout = 300,
            /// <summary>
            /// Stored by Esc, or when an edit prompt with an incomplete mask is hidden or closed.
            /// </summary>
            None = 301,
            /// <summary>
            /// Stored on every timer tick while the countdown runs.
            /// </summary>
            InProcess = 302,
            /// <summary>
            /// InitInternal stores NoInit; ShowSetting replaces it with Init once the countdown has
            /// started.
            /// </summary>
            NoInit = 303,
            Init = 304,
            Error = 305
        }


        private MODE modeWindow;
        /// <summary>
        /// внутренний таймер
        /// </summary>
        private volatile int _timeouts;
        /// <summary>
        /// объект таймера
        /// </summary>
        private readonly Timer _oTimer;
        /// <summary>
        /// результат - кнопка 
        /// </summary>
        public Results DialogReturn;
        /// <summary>
        /// когда мы используем поля ввода - возвращаемое строковое значение
        /// </summary>
        public string UserEnter;

        /// <summary>
        /// первая кнопка
        /// </summary>
        private Results _button1;
        /// <summary>
        /// вторая кнопка
        /// </summary>
        private Results _button2;
        /// <summary>
        /// третья кнопка
        /// </summary>
        private Results _button3;

        /// <summary>
        /// Becomes true on the first move after configuration and is never reset in this class;
        /// Core.getDlgLocation reads it.
        /// </summary>
        public bool isMoved;

        /// <summary>
        /// Win32 call that brings the given window to the foreground.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// объявляем событие - закончен диалог - ответ пользоватлея
        /// </summary>
        public delegate void OnFinishHandler(Results dlgResult);

        /// <summary>
        /// Raised from the timer thread on a timeout and from the UI thread for buttons, Esc and
        /// incomplete edit prompts, so handlers cannot assume a particular thread.
        /// </summary>
        public event OnFinishHandler OnFinish;

        /// <summary>
        /// конструктор формы
        /// </summary>
        public DialogMessageBox()
        {
            modeWindow = MODE.NONE;
            isMoved = false;
            InitializeComponent();
            // гнилой микрософт не даёт активировать форму, если она была неактивна и находилась за активным окном.
            SetForegroundWindow(Handle);
            // The timer must exist before InitInternal, which stops it and sets its 1000 ms
            // interval.
            _oTimer = new Timer();
            _oTimer.Elapsed += OnTimedEvent;

            InitInternal();
        }

        /// <summary>
        /// Resets everything a previous dialog left behind, the buttons an edit disabled included;
        /// every ShowSetting call starts here.
        /// </summary>
        private void InitInternal()
        {
            modeWindow = MODE.NONE;
            Visible = false;
            DialogReturn = Results.NoInit;
            _button1 = Results.None;
            _button2 = Results.None;
            _button3 = Results.None;
            // Re-enables buttons that an earlier edit prompt disabled.
            button1.Enabled = button2.Enabled = button3.Enabled = true;
            listBox1.Visible = false;
            listBox1.Items.Clear();
            maskedTextBox1.Visible = false;
            maskedTextBox1.Mask = "";
            maskedTextBox1.Text = "";
            // The default countdown is 10 ticks, or 10 seconds at the 1000 ms interval, until
            // ShowSetting sets the caller's value.
            _timeouts = 10;
            _oTimer.Stop();
            _oTimer.Interval = 1000;
            TopMost = true;

            UserEnter = null;
        }

        /// <summary>
        /// вызвать окно поверх родительского
        /// </summary>
        public void NeedShow(IWin32Window own)
        {
            if (InvokeRequired && !IsDisposed)
            {
                // Re-enters on the UI thread and returns, so Show runs on the thread that owns the
                // form.
                Invoke((MethodInvoker)(() => NeedShow(own)));
                return;
            }
            Visible = false;
            Show(own);
        }

        /// <summary>
        /// настройка окна
        /// </summary>
        public void ShowSetting(string text, string caption, int timeout)
        {

            // When called off the UI thread on a disposed form, the call does nothing.
            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    Invoke((MethodInvoker)(() => ShowSetting(text, caption, timeout)));
                    return;
                }
            }
            //слазим со своего потока
            else
            {
                // Starts from a full reset, so a request sees none of the previous request's
                // buttons, list or text.
                InitInternal();

                //отображение текста
                label1.Text = text;

                Text = caption;

                // timeout is counted in one-second ticks. For example, 90 shows 01:29 after the
                // first tick, and the tick after it reaches 00:00 ends the dialog with Timeout.
                _timeouts = timeout;

                // All buttons start hidden; the button overload reveals the ones it uses, so the
                // icon-only overload shows none.
                button1.Visible = false;
                button2.Visible = false;
                button3.Visible = false;

                // Init marks the form as configured; the first tick a second later changes it to
                // InProcess.
                DialogReturn = Results.Init;

                //запускаем таймер отсчёта времени
                _oTimer.Start();
            }

        }

        /// <summary>
        /// настройка окна
        /// </summary>
        public void ShowSetting(string text, string caption, MessageBoxIcon icon, int timeout)
        {
            if (InvokeRequired && !IsDisposed)
            {
                Invoke((MethodInvoker)(() => ShowSetting(text, caption, icon, timeout)));
                return;
            }

            // Runs the reset and starts the countdown before choosing the icon.
            ShowSetting(text, caption, timeout);

            switch (icon)
            {
                case MessageBoxIcon.Information:
                    pictureBox1.Image = Properties.Resources._122;
                    break;

                case MessageBoxIcon.Question:
                    pictureBox1.Image = Properties.Resources._121;
                    break;

                case MessageBoxIcon.Warning:
                    pictureBox1.Image = Properties.Resources._129;
                    break;

                case MessageBoxIcon.Error:
                    pictureBox1.Image = Properties.Resources._53;
                    break;
            }

            // The button overload overwrites INFO with MESSAGE after this returns.
            modeWindow = MODE.INFO;
        }

        /// <summary>
        /// настройка окна для диалога
        /// </summary>
        public void ShowSetting(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout)
        {

            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    Invoke((MethodInvoker)(() => ShowSetting(text, caption, buttons, icon, timeout)));
                }
            }
            else
            {
                ShowSetting(text, caption, icon, timeout);

                // button3 is the rightmost button and is always shown; two-button layouts add
                // button2, and three-button layouts add button1. For example, YesNoCancel maps
                // buttons 1, 2 and 3 to Yes, No and Cancel.
                switch (buttons)
                {
                    case MessageBoxButtons.OK:
                        button3.Visible = true;
                        _button3 = Results.Ok;
                        button3.Text = "&ОК";
                        break;

                    case MessageBoxButtons.OKCancel:
                        button2.Visible = true;
                        button3.Visible = true;
                        _button2 = Results.Ok;
                        _button3 = Results.Cancel;
                        button2.Text = "&ОК";
                        button3.Text = "О&тмена";
                        break;

                    case MessageBoxButtons.YesNo:
                        button2.Visible = true;
                        button3.Visible = true;
                        _button2 = Results.Yes;
                        _button3 = Results.No;
                        button2.Text = "&Да";
                        button3.Text = "&Нет";
                        break;

                    case MessageBoxButtons.YesNoCancel:
                        button1.Visible = true;
                        button2.Visible = true;
                        button3.Visible = true;
                        _button1 = Results.Yes;
                        _button2 = Results.No;
                        _button3 = Results.Cancel;
                        button1.Text = "&Да";
                        button2.Text = "&Нет";
                        button3.Text = "О&тмена";
                        break;

                    // Other layouts, such as AbortRetryIgnore, fall back to a single OK button.
                    default:
                        button3.Visible = true;
                        _button3 = Results.Ok;
                        button3.Text = "&ОК";
                        break;
                }

                modeWindow = MODE.MESSAGE;
            }
        }

        /// <summary>
        /// настройка для показа данных списка
        /// </summary>
        public void ShowListSetting(string queries)
        {

            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    Invoke((MethodInvoker)(() => ShowListSetting(queries)));
                    return;
                }
            }
            else
            {
                // Makes one item per line and drops empty lines; for example, "a\n\nb" gives two
                // items.
                string[] arr = queries.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                listBox1.Items.Clear();
                foreach (string s in arr)
                {
                    listBox1.Items.Add(s);
                }

                // Re-enables the buttons a list uses, in case an edit prompt disabled them.
                button2.Enabled = true;
                button3.Enabled = true;

                //отображать будем список
                listBox1.Visible = true;
                // An empty list keeps no selection.
                if (listBox1.Items.Count > 0)
                    listBox1.SelectedIndex = 0;

                modeWindow = MODE.LIST;
            }
        }
        /// <summary>
        /// настройка для ввода данных
        /// </summary>
        /// <param name="mask"> маска для ввода данных</param>
        private delegate int ShowEditSettingCallback(string mask);
        public int ShowEditSetting(string mask)
        {
            if (InvokeRequired && !IsDisposed)
            {
                // Invoke returns the inner call's result as object, hence the cast.
                return (int)Invoke(new ShowEditSettingCallback(ShowEditSetting), new object[] { mask });
            }

            // The buttons stay disabled until MaskedTextBox1KeyUp finds the mask complete, so the
            // user cannot confirm partial input.
            button1.Enabled = false;
            button2.Enabled = false;
            button3.Enabled = false;
            try
            {
                // An invalid mask throws, and the method then returns 1 before the text box is
                // shown or the mode becomes EDIT.
                maskedTextBox1.Mask = mask;
            }
            catch
            {
                return 1;
            }
            maskedTextBox1.Visible = true;
            maskedTextBox1.Focus();

            modeWindow = MODE.EDIT;

            return 0;
        }

        /// <summary>
        /// таймер
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread once a second, not on the UI thread.
            var timer = source as System.Timers.Timer;
            if (timer != null)
            {
                if (_timeouts > 0)
                {
                    DialogReturn = Results.InProcess;
                    --_timeouts;
                    try
                    {
                        // The label update is posted to the UI thread only while the form is shown
                        // and the timer runs; for example, 125 seconds left shows 02:05.
                        if (InvokeRequired && !Disposing && timer.Enabled && Visible)
                        {
                            Invoke((MethodInvoker)(() =>
                                {
                                    label2.Text = string.Format("{0:D2}:{1:D2}", _timeouts / 60, _timeouts % 60);
                                }));
                        }
                    }
                    catch
                    {
                        //бывает что форму закрыли а таймер не остановили.
                    }
                }
                else
                {
                    // Timeout is stored before the form hides, so VisibleChanged sees it and does
                    // not report None in its place.
                    timer.Stop();
                    DialogReturn = Results.Timeout;
                    if (OnFinish!=null) OnFinish(DialogReturn);
                    MakeVisible(false);
                }
            }
        }

        /// <summary>
        /// сделать видимым окно, независимо от потока
        /// </summary>
        private void MakeVisible(bool isVisible)
        {
            if (InvokeRequired && !IsDisposed)
            {
                Invoke((MethodInvoker)(() => MakeVisible(isVisible)));
                return;
            }

            Visible = isVisible;
        }

        /// <summary>
        /// кнопка 1 
        /// </summary>
        private void Button1Click(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a tick from turning the result into Timeout after the
            // click.
            _oTimer.Stop();
            // The button's result is stored before hiding, so VisibleChanged keeps it.
            DialogReturn = _button1;
            // закрываем окно - результатом является кнопка - выбранная пользователем
            MakeVisible(false);
            // Unlike the timeout path, OnFinish is raised after the form hides.
            if (OnFinish != null) OnFinish(DialogReturn);
        }

        /// <summary>
        /// кнопка 2
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            // Same sequence as Button1Click, with button2's result.
            _oTimer.Stop();
            DialogReturn = _button2;
            // закрываем окно - результатом является кнопка - выбранная пользователем
            MakeVisible(false);
            if (OnFinish != null) OnFinish(DialogReturn);
        }

        /// <summary>
        /// кнопка 3
        /// </summary>
        private void Button3Click(object sender, EventArgs e)
        {
            // Same sequence as Button1Click, with button3's result.
            _oTimer.Stop();
            DialogReturn = _button3;
            // закрываем окно - результатом является кнопка - выбранная пользователем
            MakeVisible(false);
            if (OnFinish != null) OnFinish(DialogReturn);
        }

        /// <summary>
        /// получить результат нажатия, независимо от потока
        /// </summary>
        private delegate Results getresultCallback();
        public Results GetResult()
        {
            if (InvokeRequired && !IsDisposed)
            {
                // Reads DialogReturn on the UI thread, so a caller on another thread gets the
                // value the form last stored.
                return (Results)Invoke(new getresultCallback(GetResult));
            }

            return DialogReturn;
        }
        /// <summary>
        /// нажатие клавиши или комбинации
        /// </summary>
        private void DialogMessageBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // 27 is the Escape character; the designer's KeyPreview lets the form see it even when
            // a child control has focus.
            if (e.KeyChar == 27)
            {
                //нажали Esc - отмена
                _oTimer.Stop();
                DialogReturn = Results.None;
                if (OnFinish != null) OnFinish(DialogReturn);
                MakeVisible(false);
            }
        }

        // обработка закрытия окна
        private void DialogMessageBoxFormClosing(object sender, FormClosingEventArgs e)
        {

            // Closing, not only hiding, captures the entry as well; this check uses the list's
            // visibility rather than modeWindow.
            if (listBox1.Visible)
            {
                // Encodes the selection as a single bit, 2 to the power of the index; for example,
                // index 3 gives "8". With no selection the index is -1, and 0.5 truncates to "0".
                UserEnter = ((int)Math.Pow(2, listBox1.SelectedIndex)).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                if (maskedTextBox1.Visible)
                {
                    UserEnter = maskedTextBox1.Text;
                    if (!maskedTextBox1.MaskCompleted)
                    {
                        // An incomplete entry at close reports None unless the countdown has
                        // already ended the dialog.
                        if (DialogReturn != Results.Timeout)
                        {
                            DialogReturn = Results.None;
                            if (OnFinish != null) OnFinish(DialogReturn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Отмечается когда вводимые данные корректны
        /// </summary>
        private void MaskedTextBox1KeyUp(object sender, KeyEventArgs e)
        {
            // Runs after every key release, so the buttons follow the mask state as the user types
            // or deletes.
            if (maskedTextBox1.MaskCompleted)
            {
                button1.Enabled = true;
                button2.Enabled = true;
                button3.Enabled = true;
            }
            else
            {
                button1.Enabled = false;
                button2.Enabled = false;
                button3.Enabled = false;
            }
        }

        /// <summary>
        /// событие изменения видимости формы, хотим получить результат ввода данных
        /// </summary>
        private void DialogMessageBox_VisibleChanged(object sender, EventArgs e)
        {
            // Only hiding matters here; showing the form changes nothing.
            if (!Visible)
            {

                if (modeWindow == MODE.LIST)
                {
                    // Uses the same bit encoding as DialogMessageBoxFormClosing.
                    UserEnter = ((int)Math.Pow(2, listBox1.SelectedIndex)).ToString(CultureInfo.InvariantCulture);
                }
                else if (modeWindow == MODE.EDIT)
                {
                    // The text is taken even when incomplete, so callers get partial input
                    // together with None.
                    UserEnter = maskedTextBox1.Text;
                    if (!maskedTextBox1.MaskCompleted)
                    {
                        // Timeout and None have already been reported by the path that hides.
                        if (DialogReturn != Results.Timeout && DialogReturn != Results.None)
                        {
                            DialogReturn = Results.None;
                            if (OnFinish != null) OnFinish(DialogReturn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// событие перемещения формы
        /// </summary>
        private void DialogMessageBox_LocationChanged(object sender, EventArgs e)
        {
            //при первом отображении положение формы будет отличаться от той что запомнили
            //поэтому - игнорируем
            if (modeWindow != MODE.NONE)
            {
                // Any location change after configuration marks the form as moved.
                isMoved = true;
            }

            // Keeps the form on screen by clamping the left and top edges to 0 and the right and
            // bottom edges to the working area. For example, with a working area ending at 1920
            // and a width of 302, Left 1700 becomes 1618.
            if (Left < 0)
            {
                Left = 0;
            }

            if (Top < 0)
            {
                Top = 0;
            }

            if (SystemInformation.WorkingArea.Right < (Left + Width))
            {
                Left = SystemInformation.WorkingArea.Right - Width;
            }

            // WorkingArea.Top plus Height is the bottom edge of the working area, which excludes
            // the taskbar.
            if ((SystemInformation.WorkingArea.Top + SystemInformation.WorkingArea.Height) < (Top + Height))
            {
                Top = (SystemInformation.WorkingArea.Top + SystemInformation.WorkingArea.Height) - Height;
            }
        }

    }
}
