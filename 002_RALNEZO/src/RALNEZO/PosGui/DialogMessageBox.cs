using System;
using System.Windows.Forms;
using System.Timers;

namespace RALNEZO.PosGui
{
	/// <summary>
	/// Вид модального окна
	/// </summary>
	public partial class DialogMessageBox: Form
	{
		/// <summary>
		/// Records what the dialog was last set up for. VisibleChanged reads it to decide what goes
		/// into UserEnter on hide, and LocationChanged sets isMoved only when it is not NONE.
		/// </summary>
		private enum MODE
		{
			NONE    = 0,
			INFO    = 1,
			MESSAGE = 2,
			EDIT    = 3,
			LIST    = 4
		}

		private MODE modeWindow = MODE.NONE;

		/// <summary>
		/// Состояния окна
		/// </summary>
		public enum Results
		{
			/// <summary>
			/// Нажата кнопка
			///  Ok
			/// </summary>
			Ok = 1,
			/// <summary>
			/// Нажата кнопка
			///  Cancel
			/// </summary>
			Cancel = 2,
			/// <summary>
			/// Нажата кнопка
			///  Yes
			/// </summary>
			Yes = 6,
			/// <summary>
			/// Нажата кнопка
			///  No
			/// </summary>
			No = 7,
			/// <summary>
			/// Закончилось время для принятия ответа
			/// </summary>
			Timeout = 300,
			/// <summary>
			/// Не определено
			/// </summary>
			None = 301,
			/// <summary>
			/// В работе
			/// </summary>
			InProcess = 302,
			/// <summary>
			/// Не инициализировано
			/// </summary>
			NoInit = 303,
			/// <summary>
			/// Инциализировано, но не показывалось
			/// </summary>
			Init = 304,
			/// <summary>
			/// Ошибка
			/// </summary>
			Error = 305,
			/// <summary>
			/// Закрыто принудительно
			/// </summary>
			Close = 306
		}

		/// <summary>
		/// Коды результата в ответе клиенту (MessageData.Ebuttons), Close - ответ не отправляется
		/// </summary>
		public enum DlgRetVal
		{
			Ok = 1,
			Yes = 2,
			Cancel = 4,
			No = 8,
			Timeout = 0x10,
			None = 0x20,
			Error = 0x40,
			Close = 306
		}

		#region variables
		/// <summary>
		/// Таймер
		/// </summary>
		private readonly System.Timers.Timer _oTimer;

		/// <summary>
		/// Часы
		/// </summary>
		private volatile int _timeouts;

		/// <summary>
		/// Кнопки
		/// </summary>
		private Results _button1;
		private Results _button2;
		private Results _button3;

        private Boolean _editControl ;

        public Results DialogReturn;

		public string UserEnter;

		public bool isMoved;
		
		public delegate void OnFinishHandler(Results dlgResult);
		
		public event OnFinishHandler OnFinish;
		#endregion
		#region winapi
		/// <summary>
		/// Отрисовка окен с мульти-дисплеями
		/// </summary>
		/// <param name="hWnd"></param>
		/// <returns></returns>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		#endregion

		/// <summary>
		/// Конструктор
		/// </summary>
		public DialogMessageBox()
		{
            this.isMoved = false;
			InitializeComponent();

			// Reading Handle creates the native window here, so InvokeRequired gives the right
			// answer for calls that later arrive from the timer thread.
			try
			{
				SetForegroundWindow(Handle);
			}
			catch (EntryPointNotFoundException)
			{
				// user32 is absent outside Windows (Mono); the window is still created above.
			}
			
			_oTimer = new System.Timers.Timer();
			// Elapsed runs on a thread-pool thread, since no SynchronizingObject is set, so
			// OnTimedEvent reaches the controls only through Invoke.
			_oTimer.Elapsed += OnTimedEvent;
			InitInternal();
        }

        internal void SetSettings(Parameters _cnf) 
        {
            // Any positive FontSize, Height or Width turns on the custom layout in VisibleChanged.
            this._editControl = _cnf.FontSize > 0;
            if (_cnf.Height > 0)
            {
                this.Height = _cnf.Height;
                this.Height = _cnf.Height;
                this._editControl = true;
            }
            if (_cnf.Width > 0) {
                this.Width = _cnf.Width;
                this._editControl = true;
            }
            this.ControlBox = _cnf.Closeable;
            foreach (Control c in this.Controls) {
                Type t = c.GetType();
                if (t == typeof(MaskedTextBox)) {
                    if (_cnf.FontSize > 0)
                        c.Font = new System.Drawing.Font("Courier New", _cnf.FontSize, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
                }
                else{
                    if (_cnf.FontSize > 0)
                        c.Font  = new System.Drawing.Font("Microsoft Sans Serif", _cnf.FontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));

                }
            }

            if (this._editControl)
            {
                this.label1.AutoSize = true;
                // A zero in either dimension of MaximumSize leaves that dimension without a limit.
                this.MaximumSize = new System.Drawing.Size(_cnf.Width,_cnf.Height);
            }
        }

        /// <summary>
        /// Начальная инициализация панели
        /// </summary>
        internal void InitInternal()
		{
			if (InvokeRequired)
			{
				if (!IsDisposed)
                {
                    Invoke((MethodInvoker)delegate{ InitInternal(); });
				}
			}
			else
			{
				// Resets a reused instance: no result, no buttons mapped (enabled again after an
				// edit), an empty list and mask, and a 10-tick countdown at 1000 ms.
				modeWindow = MODE.NONE;
				Visible = false;
				DialogReturn = Results.NoInit;
				_button1 = Results.None;
				_button2 = Results.None;
				_button3 = Results.None;
				button1.Enabled = button2.Enabled = button3.Enabled = true;
				listBox1.Visible = false;
				listBox1.Items.Clear();
                this.maskedTextBox1.Visible = false;
                this.maskedTextBox1.Mask = "";
                this.maskedTextBox1.Text = "";
				_timeouts = 10;
				_oTimer.Stop();
				_oTimer.Interval = 1000;
				TopMost = true;
                this.UserEnter = null;

			}
		}

		/// <summary>
		/// Показать формы, если она уже отображается
		/// </summary>
		/// <param name="own"></param>
		public void NeedShow(IWin32Window own)
		{
			if (InvokeRequired && !IsDisposed)
			{
                Invoke((MethodInvoker)delegate { NeedShow(own); });
				
			}
			else if (!IsDisposed)
			{
				// If the form is already shown, this hide raises VisibleChanged. In EDIT mode with
				// an incomplete mask, that reports None through OnFinish before the form is shown
				// again.
				Visible = false;
				Show(own);
			}
		}

		public void ShowSetting(String text, String caption, int timeout)
		{
			if (InvokeRequired)
			{
				if (!IsDisposed)
				{
					Invoke((MethodInvoker)delegate { ShowSetting(text, caption, timeout); });
				}
			}else
			{
				InitInternal();
				label1.Text = text;
                Text = caption;
                // Counted in one-second ticks. The timer starts here, before the form is shown, so
                // time spent hidden still counts down.
                _timeouts = timeout;
				button1.Visible = false;
				button2.Visible = false;
				button3.Visible = false;
				// Stays Init until the first tick sets InProcess.
				DialogReturn = Results.Init;
				_oTimer.Start();
			}

		}

		public void ShowSetting(String text, String caption, MessageBoxIcon icon, int timeout)
		{
			if (InvokeRequired && !IsDisposed)
			{
				Invoke((MethodInvoker)delegate { ShowSetting(text, caption, icon, timeout); });
			}else
			{
				ShowSetting(text, caption, timeout);

				// Any other icon value keeps the previous image, because InitInternal does not
				// clear pictureBox1.
				switch (icon)
				{
					case MessageBoxIcon.Information:
						pictureBox1.Image =  Properties.Resources._122;
						break;
					case MessageBoxIcon.Question:
						pictureBox1.Image =  Properties.Resources._121;
						break;
					case MessageBoxIcon.Warning:
						pictureBox1.Image =  Properties.Resources._129;
						break;
					case MessageBoxIcon.Error:
						pictureBox1.Image =  Properties.Resources._53;
						break;
				}
				
				modeWindow = MODE.INFO;
				
			}
		}

		public void ShowSetting(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout)
		{
			if (InvokeRequired)
			{
				if (!IsDisposed)
				{
					Invoke((MethodInvoker)delegate { ShowSetting(text, caption, buttons, icon, timeout); });
				}
			}else
			{
				ShowSetting(text, caption, icon, timeout);

				switch (buttons)
				{
					// Unlisted button sets, such as RetryCancel, fall through to a single OK on
					// button3.
					case MessageBoxButtons.OK :
					default:
						button3.Visible = true;
						_button3 = Results.Ok;
						button3.Text = @"&ОК";
						break;
					case MessageBoxButtons.OKCancel :
						button2.Visible = true;
						button3.Visible = true;
						_button2 = Results.Ok;
						_button3 = Results.Cancel;
						button2.Text = @"&ОК";
						button3.Text = @"О&тмена";
						break;
					case MessageBoxButtons.YesNo :
						button2.Visible = true;
						button3.Visible = true;
						_button2 = Results.Yes;
						_button3 = Results.No;
						button2.Text = @"&Да";
						button3.Text = @"&Нет";
						break;
					case MessageBoxButtons.YesNoCancel:
						button1.Visible = true;
						button2.Visible = true;
						button3.Visible = true;
						_button1 = Results.Yes;
						_button2 = Results.No;
						_button3 = Results.Cancel;
						button1.Text = @"&Да";
						button2.Text = @"&Нет";
						button3.Text = @"О&тмена";
						break;
				}
				modeWindow = MODE.MESSAGE;

			}
		}

		public void ShowListSetting(String queries)
		{
			if (InvokeRequired)
			{
				if (!IsDisposed)
                {
                    Invoke((MethodInvoker)delegate{ ShowListSetting(queries); });
				}
			}else
			{
				// An empty list keeps no selection (SelectedIndex -1 gives UserEnter "0"). Lines
				// split from "\r\n" keep their trailing '\r'.
				String[] aa = queries.Split(new[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
				listBox1.Items.Clear();

				// Item order is kept, because the item's index becomes the bit reported in
				// UserEnter.
				foreach (string z in aa)	listBox1.Items.Add(z); 

				// Turns back on buttons that ShowEditSetting may have disabled.
				button2.Enabled = true;
				button3.Enabled = true;

                
                listBox1.Visible = true;
                if (listBox1.Items.Count > 0)
                    listBox1.SelectedIndex = 0;
				modeWindow = MODE.LIST;

			}
		}

    }
}
