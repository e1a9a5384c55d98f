/*
 * Holds the state of one reusable cashier dialog (a message, a list choice or a masked entry) and
 * turns its end into a DialogResults value. A ShowSetting overload resets and fills the dialog,
 * ShowListSetting or ShowEditSetting may add to it, and Visible then shows it. A one-second timer
 * counts the timeout down. The dialog ends through a button, Escape, Stop or the timer; each of
 * these stops the timer, hides the dialog and raises OnFinish. GetResult can be polled from any
 * thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DC.PosGui2.Enums;
using DC.PosGui2.Models;
using DC.PosGui2.Resources;

namespace DC.PosGui2.ViewModels
{
    /// <summary>
    /// Model of the cashier dialog (DialogWindow), with the rules of PosGui's DialogMessageBox. The
    /// route threads call it, so every change runs on the dispatcher of the thread that made it.
    /// </summary>
    public class DialogViewModel : VisibleModel
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Volatile because GetResult reads it without the dispatcher while the UI thread writes
        /// it.
        /// </summary>
        private volatile DialogResults _result;
        private WindowsMode _mode;
        private int _timeouts;
        private MaskedTextProvider _mask;
        private string _text, _caption, _timeText, _editText;
        private ImageSource _icon;
        private PosGUIModel _settings = new PosGUIModel();

        public delegate void OnFinishHandler(DialogResults dlgResult);

        public event OnFinishHandler OnFinish;

        /// <summary>
        /// Asks the window to close for good.
        /// </summary>
        public event Action CloseRequested;

        /// <summary>
        /// The cashier's answer: the bit of the chosen list item, or the edit text.
        /// </summary>
        public string UserEnter;

        /// <summary>
        /// The routes show the dialog from their own threads.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible; }
            // A route thread that sets Visible waits until the UI thread has applied it. The
            // PropertyChanged event that DialogWindow handles is therefore raised on the UI
            // thread.
            set { OnUi(() => base.Visible = value); }
        }

        public int LeftPos { get; set; } = -1;
        public int TopPos { get; set; } = -1;

        /// <summary>
        /// Left to right; the buttons are filled from the right, as in PosGui.
        /// </summary>
        public ButtonModel[] Buttons { get; } = { new ButtonModel(), new ButtonModel(), new ButtonModel() };
        public ListBoxModel List { get; } = new ListBoxModel();
        public BaseModel Edit { get; } = new BaseModel();

        public PosGUIModel Settings { get { return _settings; } private set { Set(ref _settings, value, "Settings"); } }
        public string Text { get { return _text; } private set { Set(ref _text, value, "Text"); } }
        public string Caption { get { return _caption; } private set { Set(ref _caption, value, "Caption"); } }
        public string TimeText { get { return _timeText; } private set { Set(ref _timeText, value, "TimeText"); } }
        public ImageSource Icon { get { return _icon; } private set { Set(ref _icon, value, "Icon"); } }

        /// <summary>
        /// Typed against the mask, if there is one; the buttons are enabled once the mask is complete.
        /// </summary>
        public string EditText
        {
            get { return _editText; }
            set
            {
                Set(ref _editText, value, "EditText");
                _mask?.Clear();
                // On each change the mask is cleared and retyped from the whole text. Set fails on
                // characters the mask rejects, and MaskCompleted needs every required position
                // filled. With mask 000, the text 12 enables no button and 123 enables all three.
                // Without a mask, every change enables them.
                var complete = _mask == null || _mask.Set(value ?? string.Empty) && _mask.MaskCompleted;
                foreach (var button in Buttons)
                    button.Enabled = complete;
            }
        }

        public DialogViewModel()
        {
            _timer.Tick += OnTimedEvent;
            InitInternal();
        }

        private void OnUi(Action action)
        {
            // On the UI thread the action runs at once, so the nested OnUi calls in ShowSetting
            // and InitInternal run in place. From another thread, Invoke blocks until the action
            // is done.
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        public void SetSettings(PosGUIModel config)
        {
            OnUi(() => Settings = config);
        }

        /// <summary>
        /// Resets a reused dialog: no result, no buttons, an empty list and edit, a 10-tick countdown.
        /// </summary>
        internal void InitInternal()
        {
            OnUi(() =>
            {
                _timer.Stop();
                _mode = WindowsMode.NONE;
                Visible = false;
                _result = DialogResults.NoInit;
                foreach (var button in Buttons)
                {
                    button.Visible = false;
                    button.Enabled = true;
                    button.Result = DialogResults.None;
                }
                List.Visible = false;
                List.Items = new System.Collections.Generic.List<ListBoxItemModel>();
                Edit.Visible = false;
                _mask = null;
                EditText = string.Empty;
                // This is only the default; ShowSetting replaces it with the caller's timeout.
                _timeouts = 10;
                UserEnter = null;
            });
        }

        public void ShowSetting(string text, string caption, int timeout)
        {
            OnUi(() =>
            {
                // Each ShowSetting begins with a full reset, and the wider overloads call down to
                // this one and add to it.
                InitInternal();
                Text = text;
                Caption = caption;
                _timeouts = timeout;
                TimeText = FormatTime(timeout);
                // Init lasts until the first tick, which turns it into InProcess.
                _result = DialogResults.Init;
                _timer.Start();
            });
        }

        public void ShowSetting(string text, string caption, MessageBoxImage icon, int timeout)
        {
            OnUi(() =>
            {
                ShowSetting(text, caption, timeout);
                // Any other value sets no icon.
                switch (icon)
                {
                    case MessageBoxImage.Information:
                        Icon = ToImage(Resource._122);
                        break;
                    case MessageBoxImage.Question:
                        Icon = ToImage(Resource._121);
                        break;
                    case MessageBoxImage.Warning:
                        Icon = ToImage(Resource._129);
                        break;
                    case MessageBoxImage.Error:
                        Icon = ToImage(Resource._53);
                        break;
                }
                _mode = WindowsMode.INFO;
            });
        }

        public void ShowSetting(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, int timeout)
        {
            OnUi(() =>
            {
                ShowSetting(text, caption, icon, timeout);
                // Buttons fill from the right. Two buttons take slots 1 and 2, three take all
                // slots, and OK or any other value puts a single OK in slot 2. The underscore
                // marks each label's access key.
                switch (buttons)
                {
                    case MessageBoxButton.OKCancel:
                        SetButton(1, "_ОК", DialogResults.Ok);
                        SetButton(2, "О_тмена", DialogResults.Cancel);
                        break;
                    case MessageBoxButton.YesNo:
                        SetButton(1, "_Да", DialogResults.Yes);
                        SetButton(2, "_Нет", DialogResults.No);
                        break;
                    case MessageBoxButton.YesNoCancel:
                        SetButton(0, "_Да", DialogResults.Yes);
                        SetButton(1, "_Нет", DialogResults.No);
                        SetButton(2, "О_тмена", DialogResults.Cancel);
                        break;
                    default:
                        SetButton(2, "_ОК", DialogResults.Ok);
                        break;
                }
                _mode = WindowsMode.MESSAGE;
            });
        }

        /// <summary>
        /// One item a line; the first is selected when there is one.
        /// </summary>
        public void ShowListSetting(string queries)
        {
            OnUi(() =>
            {
                // Lines are split on line feeds and empty ones are dropped, so a, empty, b gives
                // two items with a selected.
                List.Items = queries.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(q => new ListBoxItemModel(q, List.FontSize)).ToList();
                // -1 marks no selection when the list is empty.
                List.SelectedItemId = List.Items.Count > 0 ? 0 : -1;
                List.Visible = true;
                _mode = WindowsMode.LIST;
            });
        }

        public int ShowEditSetting(string mask)
        {
            // Returns 0 on success and 1 when MaskedTextProvider rejects the mask. Invoke is
            // synchronous, so result is set before it is returned.
            var result = 0;
            OnUi(() =>
            {
                try
                {
                    _mask = string.IsNullOrEmpty(mask) ? null : new MaskedTextProvider(mask);
                }
                catch (ArgumentException)
                {
                    result = 1;
                    // A rejected mask leaves the dialog as it was: no edit field is shown and the
                    // mode is unchanged.
                    return;
                }
                foreach (var button in Buttons)
                    button.Enabled = false;
                Edit.Visible = true;
                _mode = WindowsMode.EDIT;
            });
            return result;
        }

        public DialogResults GetResult()
        {
            // The result is NoInit after a reset, Init after ShowSetting, InProcess after the
            // first tick, and then the final result.
            return _result;
        }

        /// <summary>
        /// A button of the window was pressed.
        /// </summary>
        public void Press(ButtonModel button)
        {
            Finish(button.Result);
        }

        /// <summary>
        /// Escape, or a close of a closeable window.
        /// </summary>
        public void Escape()
        {
            Finish(DialogResults.None);
        }

        /// <summary>
        /// Reports Close and hides the dialog.
        /// </summary>
        internal void Stop()
        {
            OnUi(() =>
            {
                _timer.Stop();
                _result = DialogResults.Close;
                // Unlike Finish, Stop and the timeout raise OnFinish before the dialog is hidden.
                OnFinish?.Invoke(_result);
                Visible = false;
            });
        }

        public void Close()
        {
            OnUi(() => CloseRequested?.Invoke());
        }

        private void Finish(DialogResults result)
        {
            // The timer is stopped first, so a tick cannot report Timeout after the answer. Press
            // and Escape come from DialogWindow on the UI thread, so this runs without OnUi.
            _timer.Stop();
            if (_mode == WindowsMode.LIST)
                UserEnter = ((int)Math.Pow(2, List.SelectedItemId)).ToString(CultureInfo.InvariantCulture);
            else if (_mode == WindowsMode.EDIT)
                UserEnter = _mask != null ? _mask.ToString() : EditText;
            _result = result;
            Visible = false;
            // OnFinish fires after the dialog is hidden, when GetResult already returns the
            // answer.
            OnFinish?.Invoke(result);
        }

        private void OnTimedEvent(object sender, EventArgs e)
        {
            if (_timeouts > 0)
            {
                _result = DialogResults.InProcess;
                // DispatcherTimer ticks on the dispatcher thread. Because of the pre-decrement, a
                // timeout of 2 shows 00:01 and then 00:00, and the third tick times out. A timeout
                // of N therefore ends after about N+1 seconds.
                TimeText = FormatTime(--_timeouts);
            }
            else
            {
                _timer.Stop();
                _result = DialogResults.Timeout;
                OnFinish?.Invoke(_result);
                Visible = false;
            }
        }

        private void SetButton(int index, string text, DialogResults result)
        {
            // Index 0 is the leftmost button.
            Buttons[index].Text = text;
            Buttons[index].Result = result;
            Buttons[index].Visible = true;
        }

        private static string FormatTime(int seconds)
        {
            // Minutes and seconds with two digits each: 125 gives 02:05 and 59 gives 00:59.
            return string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
        }

        private static ImageSource ToImage(Icon icon)
        {
            // Int32Rect.Empty takes the whole icon, converted from its native handle into a WPF
            // bitmap.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
