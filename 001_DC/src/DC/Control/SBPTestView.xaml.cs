/*
 * Runs a test sequence of SBP operations against a payment terminal through DualConnector's DCLink
 * and shows each outcome in this panel. ButtonStart_Click copies the checkbox states and then, on
 * a background task, runs the chosen operations one at a time in a fixed order: sale or invoice
 * request, status query, return, return status, and QR display. Each Operation* method fills an
 * SAOperation with field values. Exchange turns it into an SAPacket, calls the terminal and copies
 * the reply back through GetDataFields, and CheckResult then paints the matching status row on the
 * UI thread. The steps share randomRRN, randomReturnRRN and Operation: each step reads identifiers
 * that an earlier step stored, and CheckResult reads whichever reply was stored last, so the steps
 * must stay ordered and must not overlap.
 */
namespace DC.Control
{
    using DC.Control.Models;
    using DualConnector;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Компонент тестового управления учригом СБП
    /// </summary>
    public partial class SBPTestView : UserControl
    {
        /// <summary>
        /// Настройки тестового управления учригом СБП
        /// </summary>
        private TestSettingsSBP _settings = new TestSettingsSBP();

        /// <summary>
        /// Сгенерированный номер RRN 
        /// </summary>
        private string randomRRN = "";

        /// <summary>
        /// Сгенерированный номер ReturnRRN 
        /// </summary>
        private string randomReturnRRN = "";

        /// <summary>
        /// Объект операции возвращающий данные
        /// </summary>
        private SAOperation Operation;

        /// <summary>
        /// Loads the XAML-defined controls and then sets the default test settings. Every operation
        /// reads these settings, and the edit dialog receives them.
        /// </summary>
        public SBPTestView()
        {
            this.InitializeComponent();

            this.InitializeSettings();
        }

        //--------------------------------------------------------------------------------
        // Стартовые настройки
        //--------------------------------------------------------------------------------
        private void InitializeSettings()
        {
            // Defaults used by the operations. TerminalId starts non-empty, so every operation
            // sends it in ID_TERMINAL_ID until CheckResult replaces it with the terminal ID from a
            // successful reply.
            this._settings.TerminalId = "TerminalId";
            // Amount and Currency are sent as their ToString text in every operation except the QR
            // display. With these defaults, the amount goes out as "1" and the currency as "643".
            this._settings.Amount = 1;
            this._settings.Currency = 643;
            // TimeOut is passed unchanged to DCLink.Exchange for every call.
            this._settings.TimeOut = 120000;
            // Codelifetime is used only by OperationShowQR. There it becomes ID_CARD_WAIT_TIMEOUT,
            // which the comment in that method describes as seconds, with 0 meaning wait for a
            // button press.
            this._settings.Codelifetime = 10;
            // Interval is passed to Thread.Sleep between consecutive operations, so it is in
            // milliseconds: 2000 gives a two-second pause before every step after the first.
            this._settings.Interval = 2000;
        }

        //--------------------------------------------------------------------------------
        // Сценарии тестирования
        //--------------------------------------------------------------------------------
        private void ButtonScenario1Click(object sender, RoutedEventArgs e)
        {
            // Scenario 1 presets a sale, its status query and a return, and clears the invoice,
            // return-status and QR boxes. Only checkbox states change; nothing runs until Start is
            // pressed.
            this.CheckRequestCheckBox.IsChecked = false;
            this.CheckStatusReturnCheckBox.IsChecked = false;
            this.CheckSaleCheckBox.IsChecked = true;
            this.CheckStatusCheckBox.IsChecked = true;
            this.CheckReturnCheckBox.IsChecked = true;
            this.ShowCheckBox.IsChecked = false;
        }

        private void ButtonScenario2Click(object sender, RoutedEventArgs e)
        {
            // Scenario 2 presets sale, return and return-status query with no status query in
            // between. The return therefore sends the reference number stored from the sale reply.
            this.CheckSaleCheckBox.IsChecked = true;
            this.CheckReturnCheckBox.IsChecked = true;
            this.CheckStatusReturnCheckBox.IsChecked = true;
            this.CheckRequestCheckBox.IsChecked = false;
            this.CheckStatusCheckBox.IsChecked = false;
            this.ShowCheckBox.IsChecked = false;
        }

        private void ButtonScenario3Click(object sender, RoutedEventArgs e)
        {
            // Scenario 3 uses the invoice request instead of a sale, followed by the status query
            // and a return. The status step overwrites randomReturnRRN with the authorization code
            // from its reply, so the return sends that value rather than the one from the invoice
            // reply.
            this.CheckRequestCheckBox.IsChecked = true;
            this.CheckStatusCheckBox.IsChecked = true;
            this.CheckReturnCheckBox.IsChecked = true;
            this.CheckSaleCheckBox.IsChecked = false;
            this.CheckStatusReturnCheckBox.IsChecked = false;
            this.ShowCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Starts one run of the checked operations. All control state is read and reset here on
        /// the UI thread. The operations themselves run on a background task, so the window stays
        /// responsive while each exchange waits up to the configured timeout.
        /// </summary>
        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            //--------------------------------------------------------------------------------
            // Переменные для выбора операций
            //--------------------------------------------------------------------------------
            bool[] checkStates = new bool[6];
            // The checkbox states are copied into a plain array now because WPF controls can only
            // be read on the thread that created them, and the background task below cannot touch
            // them. The index order is the run order: 0 sale, 1 invoice request, 2 status, 3
            // return, 4 return status, 5 QR display.
            checkStates[0] = this.CheckSaleCheckBox.IsChecked.GetValueOrDefault();
            checkStates[1] = this.CheckRequestCheckBox.IsChecked.GetValueOrDefault();
            checkStates[2] = this.CheckStatusCheckBox.IsChecked.GetValueOrDefault();
            checkStates[3] = this.CheckReturnCheckBox.IsChecked.GetValueOrDefault();
            checkStates[4] = this.CheckStatusReturnCheckBox.IsChecked.GetValueOrDefault();
            checkStates[5] = this.ShowCheckBox.IsChecked.GetValueOrDefault();

            //--------------------------------------------------------------------------------
            // Подготовка к старту операций
            //--------------------------------------------------------------------------------
            this.TextState1.Text = (string)this.Resources["State1"];
            // Every status text is reset to State1 in black so a result left from an earlier run
            // cannot be mistaken for the current one. CheckResult repaints only the rows whose
            // steps actually run.
            this.TextState1.Foreground = (Brush)this.Resources["BrushBlack"];
            this.TextState2.Text = (string)this.Resources["State1"];
            this.TextState2.Foreground = (Brush)this.Resources["BrushBlack"];
            this.TextState3.Text = (string)this.Resources["State1"];
            this.TextState3.Foreground = (Brush)this.Resources["BrushBlack"];
            this.TextState4.Text = (string)this.Resources["State1"];
            this.TextState4.Foreground = (Brush)this.Resources["BrushBlack"];
            this.TextState5.Text = (string)this.Resources["State1"];
            this.TextState5.Foreground = (Brush)this.Resources["BrushBlack"];
            this.TextServiceState1.Text = (string)this.Resources["State1"];
            this.TextServiceState1.Foreground = (Brush)this.Resources["BrushBlack"];
            // Tooltips are cleared because CheckResult sets a tooltip only when the reply carries
            // text or a known code, and otherwise leaves the previous one in place.
            this.TextState1.ToolTip = null;
            this.TextState2.ToolTip = null;
            this.TextState3.ToolTip = null;
            this.TextState4.ToolTip = null;
            this.TextState5.ToolTip = null;
            this.TextServiceState1.ToolTip = null;
            // The receipt buttons stay disabled until CheckResult finds receipt data for their
            // step.
            this.ButtonInfo1.IsEnabled = false;
            this.ButtonInfo2.IsEnabled = false;
            this.ButtonInfo3.IsEnabled = false;
            this.ButtonInfo4.IsEnabled = false;
            this.ButtonInfo5.IsEnabled = false;
            // The controls in PanelButtons are disabled for the whole run, so no second run can
            // start and overwrite the shared RRN fields while this one is in progress. The final
            // continuation below enables them again.
            this.PanelButtons.IsEnabled = false;
            
            //--------------------------------------------------------------------------------
            // Запуск операций в задаче
            //--------------------------------------------------------------------------------
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // The outer task runs the sequence off the UI thread. Each step starts its operation
            // on another task, chains CheckResult to it on the UI scheduler captured above, and
            // blocks with Wait until that UI update has finished. This keeps the steps strictly
            // sequential, and each CheckResult sees the Operation stored by its own step.
            Task.Factory.StartNew(() =>
            {
                //--------------------------------------------------------------------------------
                // Операции
                //--------------------------------------------------------------------------------
                bool isInterval = false;
                // isInterval stays false until some step has run, so there is no pause before the
                // first operation and a pause of Interval before every later one. isPassOperation
                // records that a sale or invoice request was sent, and it gates the status query.
                bool isPassOperation = false;
                // isPassSale becomes true when a sale, invoice request or status query returns 1,
                // the status that Exchange labels Approved. The return step requires it.
                bool isPassSale = false;

                //--------------------------------------------------------------------------------
                // Выполнить операцию Продажа
                //--------------------------------------------------------------------------------
                if (checkStates[0])
                {                    
                    if (isInterval)
                    {
                        Thread.Sleep(this._settings.Interval);
                    }
                    // The operation runs on its own task. The continuation, on the UI scheduler,
                    // paints TextState1 and ButtonInfo1 and passes the operation's result through,
                    // so taskSale.Result is the Exchange status or -1.
                    var taskSale = Task<int>.Factory.StartNew(() => OperationSale()).ContinueWith(t =>
                    {
                        this.CheckResult(this.TextState1, this.ButtonInfo1, t.Result);
                        return t.Result;
                    }, scheduler);
                    // Waiting on the continuation rather than on the operation task guarantees the
                    // row has been painted and Operation has been read before the next step
                    // replaces it.
                    taskSale.Wait();
                    isInterval = true;
                    isPassOperation = true;
                    // Any result other than 1, including -1 after an exception, leaves isPassSale
                    // false.
                    if (taskSale.Result == 1)
                    {
                        isPassSale = true;
                    }
                }

                //--------------------------------------------------------------------------------
                // Выполнить операцию Выставление счета на оплату
                //--------------------------------------------------------------------------------
                if (checkStates[1])
                {                    
                    // Example with sale, status and return checked and the default Interval: there
                    // is no sleep before the sale, then 2000 ms before the status query and 2000
                    // ms before the return, 4000 ms of pauses in total.
                    if (isInterval)
                    {
                        Thread.Sleep(this._settings.Interval);
                    }
                    // Same pattern as the sale, painting the second row. If sale and invoice both
                    // run, this step's RRN replaces the sale's, and its success alone is enough to
                    // allow the return.
                    var taskRequest = Task<int>.Factory.StartNew(() => OperationRequest()).ContinueWith(t =>
                    {
                        this.CheckResult(this.TextState2, this.ButtonInfo2, t.Result);
                        return t.Result;
                    }, scheduler);
                    taskRequest.Wait();
                    isInterval = true;
                    isPassOperation = true;
                    if (taskRequest.Result == 1)
                    {
                        isPassSale = true;
                    }
                }

                //--------------------------------------------------------------------------------
                // Выполнить операцию Запрос статуса операции
                //--------------------------------------------------------------------------------
                if (checkStates[2] && isPassOperation && !string.IsNullOrEmpty(this.randomRRN))
                {                    
                    // The status query needs a sale or invoice request sent earlier in this run
                    // and a non-empty randomRRN. isPassOperation is set whatever that step
                    // returned, so the query still runs after a step that did not return 1.
                    if (isInterval)
                    {
                        Thread.Sleep(this._settings.Interval);
                    }
                    // The status query sends randomRRN. When its reply arrives, it replaces
                    // randomReturnRRN with the reply's authorization code, and that is what the
                    // return step then sends.
                    var taskStatus = Task<int>.Factory.StartNew(() => OperationStatus()).ContinueWith(t =>
                    {
                        this.CheckResult(this.TextState3, this.ButtonInfo3, t.Result);
                        return t.Result;
                    }, scheduler);
                    taskStatus.Wait();
                    isInterval = true;
                    // A status query that returns 1 makes the return eligible even when the sale
                    // or invoice step itself did not return 1.
                    if (!isPassSale && taskStatus.Result == 1)
                    {
                        isPassSale = true;
                    }
                }

                //--------------------------------------------------------------------------------
                // Выполнить операцию Возврат продажи по СБП
                //--------------------------------------------------------------------------------
                if (checkStates[3] && isPassSale && !string.IsNullOrEmpty(this.randomReturnRRN))
                {                    
                    // The return runs only if some earlier step returned 1 and randomReturnRRN
                    // holds an identifier. That identifier comes from the sale or invoice reply,
                    // or from the status reply if the status query ran after it.
                    if (isInterval)
                    {
                        Thread.Sleep(this._settings.Interval);
                    }
                    // OperationReturn sends the current randomReturnRRN and then overwrites it
                    // with a newly generated 32-digit identifier for the return itself.
                    var taskStatusReturn = Task<int>.Factory.StartNew(() => OperationReturn()).ContinueWith(t =>
                    {
                        this.CheckResult(this.TextState4, this.ButtonInfo4, t.Result);
                        return t.Result;
                    }, scheduler);
                    taskStatusReturn.Wait();
                    isInterval = true;
                    // The return-status query is nested here, so it runs only when the return step
                    // ran, whatever the return's result. It queries the identifier that
                    // OperationReturn has just generated.
                    if (checkStates[4])
                    {
                        //--------------------------------------------------------------------------------
                        // Выполнить операцию Запрос статуса операции
                        //--------------------------------------------------------------------------------
                        if (isInterval)
                        {
                            // isInterval was set to true just above, so this sleep always happens:
                            // the return status is queried Interval milliseconds after the return
                            // finishes.
                            Thread.Sleep(this._settings.Interval);
                        }
                        // Paints the fifth row. The result of this query does not affect any later
                        // step.
                        var taskStatusReturn2 = Task<int>.Factory.StartNew(() => OperationStatusReturn()).ContinueWith(t =>
                        {
                            this.CheckResult(this.TextState5, this.ButtonInfo5, t.Result);
                            return t.Result;
                        }, scheduler);
                        taskStatusReturn2.Wait();
                        isInterval = true;
                    }
                }

                //--------------------------------------------------------------------------------
                // Выполнить операцию Вывести QR JPEG на экран устройства
                //--------------------------------------------------------------------------------
                if (checkStates[5])
                {                    
                    // The QR display step depends on no earlier result. Checking ShowCheckBox
                    // clears the five operation boxes, but they can be checked again afterwards,
                    // in which case the QR display runs last.
                    if (isInterval)
                    {
                        Thread.Sleep(this._settings.Interval);
                    }
                    var taskShowQR = Task<int>.Factory.StartNew(() => OperationShowQR()).ContinueWith(t =>
                    {
                        // No info button is passed, so CheckResult returns after setting the
                        // tooltip and stores no receipt for this step.
                        this.CheckResult(this.TextServiceState1, null, t.Result);
                        return t.Result;
                    }, scheduler);
                    taskShowQR.Wait();
                    isInterval = true;
                }

            }).ContinueWith(t =>
            {
                // ContinueWith without options runs on the UI thread after the outer task
                // completes, whether it finished normally or threw, so the panel is enabled again
                // in both cases.
                this.PanelButtons.IsEnabled = true;
            }, scheduler);
        }

        //--------------------------------------------------------------------------------
        // Операции
        //--------------------------------------------------------------------------------
        private int OperationSale()
        {
            // Sends a sale. It builds the request in a new SAOperation, generates the RRN that the
            // status query will use, and returns the Exchange status (1 when approved) or -1 when
            // the call threw.
            SAOperation operation = new SAOperation();
            // this.Operation is replaced by an empty SAOperation before the exchange. CheckResult
            // therefore never reads the previous step's reply, and finds zero fields if this
            // exchange fails before the reply is copied.
            this.Operation = new SAOperation();
            // Amount and currency go out as text. Exchange skips only null or empty values, and
            // neither ToString result is empty, so both are always sent.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AMOUNT] = this._settings.Amount.ToString();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_CURRENCY] = this._settings.Currency.ToString();
            
            //--------------------------------------------------------------------------------
            // Генерация RRN 
            //--------------------------------------------------------------------------------
            Random rnd = new Random();
            // The RRN is seven random decimal digits built as text, so leading zeros are kept:
            // draws of 0,4,1,2,9,3,7 give "0412937", one of 10^7 possible values.
            string strRandom = "";
            for (int i = 0; i < 7; i++)            
                strRandom += (rnd.Next(0, 10)).ToString();
            // Stored before the exchange, so the status query later in the run can send it even if
            // this sale is declined or throws.
            this.randomRRN = strRandom;

            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_REFERENCE_NUMBER] = this.randomRRN;// RRN
            // Operation code 1 with processing flag 115 selects the sale. OperationRequest builds
            // the same request except for flag 116.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_OPERATION] = "1"; // Оплата
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_PROCESSING_FLAG] = "115"; // Продажа по СБП

            // TerminalId is sent only when it is non-empty. After a successful reply, CheckResult
            // may have replaced it with the ID the terminal reported, or with null or empty text,
            // in which case the field is left out here.
            if (!string.IsNullOrEmpty (this._settings.TerminalId))
            {
                operation.fieldValues[(int)SAOperation.E_FieldID.
                                     ID_TERMINAL_ID] = this._settings.TerminalId; // Идентификатор терминала
            }
            // Обработка ошибок при вызове
            int exchange = -1;
            try
            {
                SAOperation outData;
                // Exchange catches its own exceptions. When it fails before the reply is copied,
                // it returns -1 with an outData that has no fields filled.
                exchange = this.Exchange(operation, out outData, this._settings.TimeOut);
                // The reply's reference number becomes randomReturnRRN, the identifier the return
                // step sends unless a status query replaces it first.
                this.randomReturnRRN = outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_REFERENCE_NUMBER];
                // Copy fills this.Operation from the reply so CheckResult, running next on the UI
                // thread, can read the response codes and receipt data.
                this.Operation.Copy(outData);
            }
            catch (Exception e)
            {
                // If the failure happens after Exchange returned, for example while reading the
                // reply, exchange keeps the returned status; otherwise it stays -1. Either way the
                // message is shown to the user.
                MessageBox.Show(e.Message, (string)this.Resources["Warning"]);
            }

            return exchange;
        }

        private int OperationRequest()
        {
            // Sends an invoice request. The steps are the same as OperationSale, with processing
            // flag 116.
            SAOperation operation = new SAOperation();
            this.Operation = new SAOperation();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AMOUNT] = this._settings.Amount.ToString();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_CURRENCY] = this._settings.Currency.ToString();

            //--------------------------------------------------------------------------------
            // Генерация RRN 
            //--------------------------------------------------------------------------------
            Random rnd = new Random();
            string strRandom = "";
            for (int i = 0; i < 7; i++)            
                strRandom += (rnd.Next(0, 10)).ToString();
            // When both sale and invoice run, this RRN replaces the sale's, so the status query
            // asks about the invoice.
            this.randomRRN = strRandom;

            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_REFERENCE_NUMBER] = this.randomRRN;// RRN
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_OPERATION] = "1"; // Оплата
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_PROCESSING_FLAG] = "116"; // Выставление счета на оплату по СБП

            if (!string.IsNullOrEmpty(this._settings.TerminalId))
            {
                operation.fieldValues[(int)SAOperation.E_FieldID.
                                     ID_TERMINAL_ID] = this._settings.TerminalId; // Идентификатор терминала
            }
            // Обработка ошибок при вызове
            int exchange = -1;
            try
            {
                SAOperation outData;
                exchange = this.Exchange(operation, out outData, this._settings.TimeOut);
                // As with the sale, the reply's reference number becomes the identifier the return
                // step will send.
                this.randomReturnRRN = outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_REFERENCE_NUMBER];
                this.Operation.Copy(outData);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)this.Resources["Warning"]);
            }

            return exchange;
        }

        private int OperationStatus()
        {
            // Queries the state of the operation identified by randomRRN. That identifier goes in
            // the authorization-code field rather than the reference-number field.
            SAOperation operation = new SAOperation();
            this.Operation = new SAOperation();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AMOUNT] = this._settings.Amount.ToString();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_CURRENCY] = this._settings.Currency.ToString();

            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AUTHORIZATION_CODE] = this.randomRRN; // Уникальный идентификатор операции QR
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_OPERATION] = "1"; // Оплата
            // Operation code 1 with flag 117 selects the status query.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_PROCESSING_FLAG] = "117"; // Запрос статуса операции по СБП

            if (!string.IsNullOrEmpty(this._settings.TerminalId))
            {
                operation.fieldValues[(int)SAOperation.E_FieldID.
                                     ID_TERMINAL_ID] = this._settings.TerminalId; // Идентификатор терминала
            }
            // Обработка ошибок при вызове
            int exchange = -1;
            try
            {
                SAOperation outData;
                exchange = this.Exchange(operation, out outData, this._settings.TimeOut);
                // Here the reply's authorization code, not its reference number, replaces
                // randomReturnRRN. The return step sends it back in that same authorization-code
                // field.
                this.randomReturnRRN = outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_AUTHORIZATION_CODE];
                this.Operation.Copy(outData);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)this.Resources["Warning"]);
            }

            return exchange;
        }

        private int OperationReturn()
        {
            // Sends a return for the operation identified by randomReturnRRN. It then switches
            // randomReturnRRN to a new identifier that names this return.
            SAOperation operation = new SAOperation();
            this.Operation = new SAOperation();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AMOUNT] = this._settings.Amount.ToString();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_CURRENCY] = this._settings.Currency.ToString();
            // The old randomReturnRRN is read here, before the generation below overwrites it.
            // Moving the generation above this line would send the return's new identifier instead
            // of the original operation's.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AUTHORIZATION_CODE] = this.randomReturnRRN; // Уникальный идентификатор возврата операции по СБП

            //--------------------------------------------------------------------------------
            // Генерация QRID
            //--------------------------------------------------------------------------------
            Random rnd = new Random();
            string strRandom = "";
            // The return's own identifier is 32 draws of 0..9, giving a digit string of exactly 32
            // characters. It is stored in randomReturnRRN so OperationStatusReturn can query this
            // return.
            for (int i = 0; i < 32; i++)
                strRandom += (rnd.Next(0, 10)).ToString();
            this.randomReturnRRN = strRandom;

            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_REFERENCE_NUMBER] = this.randomReturnRRN; // Уникальный идентификатор возврата операции QR
            // Operation code 29 with flag 118 selects the return. The return-status query uses 29
            // with flag 119.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_OPERATION] = "29"; // Возврат по операции СБП
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_PROCESSING_FLAG] = "118"; // Возврат продажи по СБП

            if (!string.IsNullOrEmpty(this._settings.TerminalId))
            {
                operation.fieldValues[(int)SAOperation.E_FieldID.
                                     ID_TERMINAL_ID] = this._settings.TerminalId; // Идентификатор терминала
            }
            // Обработка ошибок при вызове
            int exchange = -1;
            try
            {
                SAOperation outData;
                exchange = this.Exchange(operation, out outData, this._settings.TimeOut);
                // Unlike the sale and status steps, the reply does not update randomReturnRRN, so
                // the generated identifier stays in place for the return-status query.
                this.Operation.Copy(outData);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)this.Resources["Warning"]);
            }

            return exchange;
        }

        private int OperationStatusReturn()
        {
            // Queries the return sent just before it, passing the identifier OperationReturn
            // generated as the reference number. It changes no shared identifier.
            SAOperation operation = new SAOperation();
            this.Operation = new SAOperation();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_AMOUNT] = this._settings.Amount.ToString(); 
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_CURRENCY] = this._settings.Currency.ToString();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_REFERENCE_NUMBER] = this.randomReturnRRN; // Уникальный идентификатор возврата операции
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_OPERATION] = "29"; // Возврат по операции СБП
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_PROCESSING_FLAG] = "119"; // Запрос статуса операции СБП

            if (!string.IsNullOrEmpty(this._settings.TerminalId))
            {
                operation.fieldValues[(int)SAOperation.E_FieldID.
                                     ID_TERMINAL_ID] = this._settings.TerminalId; // Идентификатор терминала
            }
            // Обработка ошибок при вызове
            int exchange = -1;
            try
            {
                SAOperation outData;
                exchange = this.Exchange(operation, out outData, this._settings.TimeOut);
                this.Operation.Copy(outData);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)this.Resources["Warning"]);
            }

            return exchange;
        }

        private int OperationShowQR()
        {
            // Asks the terminal to show something on its screen. No amount, currency or terminal
            // ID is set, so only the four fields below reach the packet.
            SAOperation operation = new SAOperation();
            this.Operation = new SAOperation();
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_OPERATION] = "41"; // Вывести картинку на экран
            // Codelifetime, 10 by default, is sent as the card-wait timeout.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_CARD_WAIT_TIMEOUT] = this._settings.Codelifetime.ToString(); // Timeout в секундах, 0 - ждать нажатие кнопки
            // Command mode 5 is sent as given. ID_ADDITIONAL_DATA carries a fixed hex string that
            // is passed through unchanged as AdditionalData.
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_COMMAND_MODE] = "5"; // 3 - QR в queryResult, 4 - URL в queryResult, 5 - URL в queryResult, Закодированный в hex
            operation.fieldValues[(int)SAOperation.E_FieldID.
                                 ID_ADDITIONAL_DATA] = "F63AD138D095D181D0BBD0B820D0B2D18B20D18DD182D0BE20D0B2D0B8D0B4D0B8D182D0B5202D20D0B2D181D0B520D185D0BED180D0BED188D0BE2E";

            // Обработка ошибок при вызове
            int exchange = -1;
            try
            {
                SAOperation outData;
                exchange = this.Exchange(operation, out outData, this._settings.TimeOut);
                // A command result of "0" counts as success even when the packet status was not 1,
                // and exchange is forced to 1 so CheckResult paints the row green. Any other
                // command result keeps the packet status: "3" with status 0, for example, stays
                // red. The key exists only when the terminal returned a non-negative
                // CommandResult.
                if (outData.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_COMMAND_RESULT) &&
                    !string.IsNullOrEmpty(outData.fieldValues[(int)SAOperation.E_FieldID.ID_COMMAND_RESULT]) &&
                    outData.fieldValues[(int)SAOperation.E_FieldID.ID_COMMAND_RESULT] == "0")
                {
                    exchange = 1;
                }
                this.Operation.Copy(outData);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)this.Resources["Warning"]);
            }

            return exchange;
        }

        //--------------------------------------------------------------------------------
        // Проверка результата
        //--------------------------------------------------------------------------------
        private void CheckResult(object receiver, object receipt, int result)
        {
            // receiver is the status TextBlock for the step, and receipt is its info button, or
            // null for the QR display. This runs on the UI thread through the step's continuation
            // and reads this.Operation, which the operation that has just finished filled.
            TextBlock tb = receiver as TextBlock;
            // Result 1 paints State2 in green; any other result paints State3 in red. Host code
            // R00 below can still turn the row green.
            if (tb != null && result == 1)
            {
                tb.Text = (string)this.Resources["State2"];
                tb.Foreground = (Brush)this.Resources["BrushGreen"];
                // On success, the terminal ID from the reply is adopted into _settings, and later
                // operations send it. GetDataFields always creates this key, so a null or empty
                // reply value also replaces TerminalId, and later operations then omit the field.
                if (this.Operation != null && this.Operation.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_TERMINAL_ID))
                {
                    this._settings.TerminalId = this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_TERMINAL_ID];
                }
            }
            else
            {
                tb.Text = (string)this.Resources["State3"];
                tb.Foreground = (Brush)this.Resources["BrushRed"];
            }
            // A reply with no fields, as left by a failed exchange, ends here with only the red
            // state; no tooltip or receipt is set.
            if (this.Operation.fieldValues.Count <= 0)
                return;

            // Результат операции (типа Уже проведен)
            if (this.Operation.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_TEXT_RESPONSE)
                && !string.IsNullOrEmpty(this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_TEXT_RESPONSE]))
            {
                // The terminal's text response becomes the tooltip. For a negative status,
                // Exchange has already put its own description here, for example "Execution error.
                // " followed by the DCLink error description.
                tb.ToolTip = this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_TEXT_RESPONSE];
            }
            // По ID_RESPONSE_CODE_HOST
            if (this.Operation.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_RESPONSE_CODE_HOST)
                && !string.IsNullOrEmpty(this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_RESPONSE_CODE_HOST])
                && !string.IsNullOrEmpty(this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_RESPONSE_CODE_HOST]))
            {                    
                // A host response code replaces the text tooltip with a fixed message. R00 also
                // forces the green success state even when the result was not 1. Codes not listed
                // here leave the earlier tooltip in place.
                switch (this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_RESPONSE_CODE_HOST])
                {
                    case "R00":
                        tb.ToolTip = "Операция завершена успешно";
                        tb.Text = (string)this.Resources["State2"];
                        tb.Foreground = (Brush)this.Resources["BrushGreen"];
                        break;
                    case "R01":
                        tb.ToolTip = "Операция в обработке";
                        break;
                    case "R10":
                        tb.ToolTip = "Операция отклонена";
                        break;
                    case "R11":
                        tb.ToolTip = "Операции по QR коду не существует";
                        break;
                    case "R12":
                        // For R12, the packet status chooses the message: "0" and "16" each have
                        // their own text, any other non-empty status leaves the previous tooltip,
                        // and a missing status key gives the generic message.
                        if (this.Operation.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_STATUS) &&
                            !string.IsNullOrEmpty(this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_STATUS]))
                        {
                            if (this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_STATUS] == "0")
                            {
                                tb.ToolTip = "Не получен ответ на запрос статуса";
                            }
                            else if (this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_STATUS] == "16")
                            {
                                tb.ToolTip = "Не получен ответ на запрос QR-кода";
                            }
                        }
                        else
                        {
                            tb.ToolTip = "Не получен ответ на запрос";
                        }
                        break;
                    case "R13":
                        tb.ToolTip = "Запрос статуса не отправлен";
                        break;
                    case "R14":
                        tb.ToolTip = "Операция не добавлена в базу транзакций терминала";
                        break;
                }
            }
            // По ID_COMMAND_RESULT
            if (this.Operation.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_COMMAND_RESULT)
                && !string.IsNullOrEmpty(this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_COMMAND_RESULT]))
            {
                // The command result is checked last, so for the QR step its message takes
                // precedence over any text or host-code tooltip.
                switch (this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_COMMAND_RESULT])
                {
                    case "0":
                        tb.ToolTip = "QR-код выведен на экран POS-терминала (пинпад)";
                        break;
                    case "3":
                        tb.ToolTip = "При выводе данных на экран POS-терминала произошла ошибка";
                        break;
                }
            }

            // Receipt handling applies only to steps that have an info button.
            Button button = receipt as Button;
            if (button == null)
                return;
            if (this.Operation.fieldValues.ContainsKey((int)SAOperation.E_FieldID.ID_RECEIPT_DATA)
                && !string.IsNullOrEmpty(this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_RECEIPT_DATA]))
            {
                // The receipt text is stored in this control's Resources under the button's name,
                // where ButtonInfoClick looks it up. The button is enabled only when there is text
                // to show.
                this.Resources[button.Name] = this.Operation.fieldValues[(int)SAOperation.E_FieldID.ID_RECEIPT_DATA];
                button.IsEnabled = true;
            }
            else
            {
                // Removing the entry when a reply has no receipt data prevents a receipt from an
                // earlier run from being opened for this step.
                this.Resources.Remove(button.Name);
            }
        }

        #region Вычисления Exchange

        //--------------------------------------------------------------------------------
        // Exchange
        //--------------------------------------------------------------------------------
        private int Exchange(SAOperation operation, out SAOperation outData, int timeout)
        {
            // Converts operation to a packet, performs one DCLink exchange and converts the reply
            // back. It returns the packet status, or -1 if something throws. outData is always a
            // new SAOperation, left empty if the failure happens before the reply is copied.
            int result = -1;
            outData = new SAOperation();
            try
            {
                ISAPacket inPacket = new SAPacket();
                ISAPacket outPacket = new SAPacket();
                // A new DCLink is created, initialised and freed on every call, so no link state
                // carries over between operations.
                DCLink dc = new DCLink();
                dc.InitResources();

                // Заполнить выходной пакет
                foreach (KeyValuePair<int, string> pair in operation.fieldValues)
                {
                    // Null or empty values are not sent, so the packet keeps its own defaults for
                    // those fields.
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        SetPacketField(inPacket, pair.Key, pair.Value);
                    }
                }

                // The exchange is attempted only if initialisation reported error code 0.
                // Otherwise outPacket stays the empty packet created above, and its status is what
                // gets returned.
                if (dc.ErrorCode == 0)
                {
                    dc.Exchange(ref inPacket, ref outPacket, timeout);
                }
                // The error description is read before FreeResources releases the link. It becomes
                // part of the text stored for a negative status.
                string errorDescription = dc.ErrorDescription;
                dc.FreeResources();
                string statusDescription = "Execution error. " + errorDescription;
                // Заполнить результирующий пакет
                if (outPacket != null)
                {
                    // The raw status is returned whatever its value; the switch only picks a
                    // description. Status 16, for example, returns 16 with the description
                    // "Decline", which is not stored because 16 is not negative.
                    result = outPacket.Status;
                    switch (outPacket.Status)
                    {
                        case 1:
                            statusDescription = "Approved";
                            break;
                        case 0:
                            statusDescription = "Undefined status";
                            break;
                        case 13:
                            statusDescription = "Emergency cancellation";
                            break;
                        case 16:
                            statusDescription = "Decline";
                            break;
                        case 17:
                            statusDescription = "Executed OFFLINE";
                            break;
                        case 34:
                            statusDescription = "No connection";
                            break;
                        case 53:
                            statusDescription = "Transaction aborted";
                            break;
                    }
                    // GetDataFields runs before the negative-status text is written, so that text
                    // overrides any text response the terminal sent.
                    GetDataFields(outPacket, ref outData);
                    // For a negative status, the description goes into the response text field (19).
                    if (result < 0)
                    {
                        outData.fieldValues[(int)SAOperation.E_FieldID.ID_TEXT_RESPONSE] = statusDescription;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown in a message box, and result stays -1.
                MessageBox.Show("Execute Error: " + ex.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return result;
        }

        private static void SetPacketField(ISAPacket packetInterface, int fieldId, object val)
        {
            // Copies one operation field onto the matching SAPacket property. The value is kept
            // both as text and as a number so each property receives its own type: "643" yields
            // "643" and 643, while a non-numeric string such as "ABC" leaves the number at 0 for
            // int properties.
            SAPacket packet = packetInterface as SAPacket;
            if (packet == null || val == null)
            {
                return;
            }
            string valString;
            int valInt;

            // Callers in this file pass only strings taken from fieldValues. A non-string value
            // must be a boxed int, because it is unboxed directly.
            if (val is string)
            {
                valString = val as string;
                int.TryParse(valString, out valInt);
            }
            else
            {
                valInt = (int)val;
                valString = valInt.ToString();
            }

            // Field IDs without a case here are ignored, so a field set on SAOperation reaches the
            // terminal only if it has a case here.
            switch (fieldId)
            {
                case (int)SAOperation.E_FieldID.ID_AMOUNT:
                    packet.Amount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_ADDITIONAL_AMOUNT:
                    packet.AdditionalAmount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_CURRENCY:
                    packet.CurrencyCode = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_DATE_TIME_HOST:
                    packet.DateTimeHost = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_CARD_ENTRY_MODE:
                    //Способ ввода данной карты (из полей Способ считывания и Способ ввода)
                    packet.CardEntryMode = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_PIN_CODING_MODE:
                    //Режим ввода пинкода
                    packet.PINCodingMode = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_PAN:
                    packet.PAN = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_EXPIRY_DATE:
                    packet.CardExpiryDate = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_TRACK_2:
                    packet.TRACK2 = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_AUTHORIZATION_CODE:
                    packet.AuthorizationCode = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_REFERENCE_NUMBER:
                    packet.ReferenceNumber = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_RESPONSE_CODE_HOST:
                    packet.ResponseCodeHost = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_WORK_KEY:
                    packet.WorkKey = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_TEXT_RESPONSE:
                    packet.TextResponse = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_TERMINAL_DATE_TIME:
                    packet.TerminalDateTime = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_TRX_ID:
                    packet.TrxID = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_OPERATION:
                    packet.OperationCode = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_TERMINAL_TRX_ID:
                    packet.TerminalTrxID = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_TERMINAL_ID:
                    packet.TerminalID = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_MERCHANT_ID:
                    packet.MerchantID = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_DEBIT_AMOUNT:
                    packet.DebitAmount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_DEBIT_COUNT:
                    packet.DebitCount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_CREDIT_AMOUNT:
                    packet.CreditAmount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_CREDIT_COUNT:
                    packet.CreditCount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_ORIG_OPERATION:
                    packet.OrigOperation = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_MAC:
                    packet.MAC = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_STATUS:
                    packet.Status = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_VOID_DEBIT_AMOUNT:
                    packet.VoidDebitAmount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_VOID_DEBIT_COUNT:
                    packet.VoidDebitCount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_VOID_CREDIT_AMOUNT:
                    packet.VoidCreditAmount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_VOID_CREDIT_COUNT:
                    packet.VoidCreditCount = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_PROCESSING_FLAG:
                    packet.ProcessingFlag = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_HOST_TRX_ID:
                    packet.HostTrxID = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_RECIPIENT_ADDRESS:
                    packet.RecipientAddress = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_CARD_WAIT_TIMEOUT:
                    packet.CardWaitTimeout = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_COMMAND_MODE:
                    packet.CommandMode = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_COMMAND_MODE2:
                    packet.CommandMode2 = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_COMMAND_RESULT:
                    packet.CommandResult = valInt;
                    break;
                case (int)SAOperation.E_FieldID.ID_FILE_DATA:
                    packet.FileData = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_MESSAGE_ED:
                    packet.MessageED = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_CASHIER_REQUEST:
                    packet.CashierRequest = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_CASHIER_RESPONSE:
                    packet.CashierResponse = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_ACCOUNT_TYPE:
                    packet.AccountType = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_COMMODITY_CODE:
                    packet.CommodityCode = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_PAYMENT_DETAILS:
                    packet.PaymentDetails = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_PROVIDER_CODE:
                    packet.ProviderCode = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_ADDITIONAL_DATA:
                    packet.AdditionalData = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_MODEL_NO:
                    packet.ModelNo = valString;
                    break;
                case (int)SAOperation.E_FieldID.ID_RECEIPT_DATA:
                    packet.ReceiptData = valString;
                    break;
            }
        }

        // Получить данные ответа от терминала
        private static int GetDataFields(ISAPacket ipacket, ref SAOperation outData)
        {
            // Заполнение результирующего пакета
            int result = -1;
            // Copies the reply packet into outData. String properties are always copied, even when
            // null, so their keys exist after every reply. Numeric properties are copied only when
            // non-negative, so a negative value leaves the key absent; the ContainsKey checks in
            // CheckResult and OperationShowQR see exactly this difference.
            if (outData != null)
            {
                SAPacket packet = ipacket as SAPacket;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_AMOUNT] = packet.Amount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_ADDITIONAL_AMOUNT] = packet.AdditionalAmount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_CURRENCY] = packet.CurrencyCode;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_DATE_TIME_HOST] = packet.DateTimeHost;
                //Способ ввода данной карты (из полей Способ считывания и Способ ввода)
                if (packet.CardEntryMode >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_CARD_ENTRY_MODE] = packet.CardEntryMode.ToString();
                //Режим ввода пинкода
                if (packet.PINCodingMode >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_PIN_CODING_MODE] = packet.PINCodingMode.ToString();
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_PAN] = packet.PAN;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_EXPIRY_DATE] = packet.CardExpiryDate;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_TRACK_2] = packet.TRACK2;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_AUTHORIZATION_CODE] = packet.AuthorizationCode;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_REFERENCE_NUMBER] = packet.ReferenceNumber;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_RESPONSE_CODE_HOST] = packet.ResponseCodeHost;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_WORK_KEY] = packet.WorkKey;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_TEXT_RESPONSE] = packet.TextResponse;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_TERMINAL_DATE_TIME] = packet.TerminalDateTime;
                if (packet.TrxID >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_TRX_ID] = packet.TrxID.ToString();
                if (packet.OperationCode >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_OPERATION] = packet.OperationCode.ToString();
                if (packet.TerminalTrxID >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_TERMINAL_TRX_ID] = packet.TerminalTrxID.ToString();
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_TERMINAL_ID] = packet.TerminalID;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_MERCHANT_ID] = packet.MerchantID;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_DEBIT_AMOUNT] = packet.DebitAmount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_DEBIT_COUNT] = packet.DebitCount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_CREDIT_AMOUNT] = packet.CreditAmount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_CREDIT_COUNT] = packet.CreditCount;
                if (packet.OrigOperation >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_ORIG_OPERATION] = packet.OrigOperation.ToString();
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_MAC] = packet.MAC;
                // Status follows the same rule: a negative status leaves ID_STATUS out, and for
                // that case Exchange fills ID_TEXT_RESPONSE instead.
                if (packet.Status >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_STATUS] = packet.Status.ToString();
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_VOID_DEBIT_AMOUNT] = packet.VoidDebitAmount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_VOID_DEBIT_COUNT] = packet.VoidDebitCount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_VOID_CREDIT_AMOUNT] = packet.VoidCreditAmount;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_VOID_CREDIT_COUNT] = packet.VoidCreditCount;
                //Дополнительные действия операции
                if (packet.ProcessingFlag >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_PROCESSING_FLAG] = packet.ProcessingFlag.ToString();
                if (packet.HostTrxID >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_HOST_TRX_ID] = packet.HostTrxID.ToString();
                if (packet.RecipientAddress >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_RECIPIENT_ADDRESS] = packet.RecipientAddress.ToString();
                if (packet.CommandMode >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_COMMAND_MODE] = packet.CommandMode.ToString();
                if (packet.CommandMode2 >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_COMMAND_MODE2] = packet.CommandMode2.ToString();
                if (packet.CommandResult >= 0)
                    outData.fieldValues[(int)SAOperation.E_FieldID.
                                       ID_COMMAND_RESULT] = packet.CommandResult.ToString();
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_FILE_DATA] = packet.FileData;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_CASHIER_REQUEST] = packet.CashierRequest;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_CASHIER_RESPONSE] = packet.CashierResponse;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_ACCOUNT_TYPE] = packet.AccountType;
                //Оплата услуг
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_COMMODITY_CODE] = packet.CommodityCode;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_PAYMENT_DETAILS] = packet.PaymentDetails;
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_PROVIDER_CODE] = packet.ProviderCode;

                // Receipt data is the text that CheckResult stores for the info buttons.
                outData.fieldValues[(int)SAOperation.E_FieldID.
                                   ID_RECEIPT_DATA] = packet.ReceiptData;
            }
            return result;
        }

        #endregion

        //--------------------------------------------------------------------------------
        // Доп операции
        //--------------------------------------------------------------------------------
        private void OnUncheckAllButtonClick(object sender, RoutedEventArgs e)
        {
            // Clears the five operation boxes and leaves ShowCheckBox as it is.
            this.CheckSaleCheckBox.IsChecked = false;
            this.CheckRequestCheckBox.IsChecked = false;
            this.CheckStatusCheckBox.IsChecked = false;
            this.CheckReturnCheckBox.IsChecked = false;
            this.CheckStatusReturnCheckBox.IsChecked = false;
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the same _settings instance the operations read. ShowDialog
            // blocks until the dialog closes, so a run started afterwards uses whatever values the
            // settings hold at that point.
            var wnd = new EditSBPWindow(this._settings);
            wnd.ShowDialog();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this view.
            Application.Current.Shutdown();
        }

        private void ButtonInfoClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;
            // CheckResult stored the receipt text under this button's name. A missing or empty
            // entry means nothing opens.
            string buttonString = (string)this.Resources[button.Name];
            if (string.IsNullOrEmpty(buttonString))
                return;

            // The receipt window is shown non-modally, so several receipt windows can be open at
            // once.
            var wnd = new ReceiptWindow(buttonString);
            wnd.Show();
        }

        private void ShowCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the QR display option clears the operation boxes, so a run started now
            // shows the QR without any payment steps before it.
            this.CheckSaleCheckBox.IsChecked = false;
            this.CheckRequestCheckBox.IsChecked = false;
            this.CheckStatusCheckBox.IsChecked = false;
            this.CheckReturnCheckBox.IsChecked = false;
            this.CheckStatusReturnCheckBox.IsChecked = false;
        }
    }
}
