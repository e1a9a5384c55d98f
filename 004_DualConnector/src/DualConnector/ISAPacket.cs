/*
 * Declares the COM packet exchanged through the connector. Typed properties cover transaction,
 * card, host, settlement totals, admin card, file and receipt data. Numbered getters and setters
 * reach fields by number instead of by property. Amounts, codes, dates and totals are carried as
 * strings, while modes, identifiers and statuses are ints.
 */
using System;
using System.Runtime.InteropServices;
using DC.Shared.Enums;

namespace DualConnector
{
    [Guid("F0170496-1BD8-4336-9D48-15D35239B09E")]
    public interface ISAPacket
    {
        #region Properties
        int CardEntryMode { get; set; }
        int TrxID { get; set; }
        int TerminalTrxID { get; set; }
        int OperationCode { get; set; }
        int Status { get; set; }
        int HostTrxID { get; set; }

        int CommandMode { get; set; }
        int CommandMode2 { get; set; }

        int CommandResult { get; set; }
        int OrigOperation { get; set; }
        int ProcessingFlag { get; set; }

        int AdminCardEntryMode { get; set; }
        int PINCodingMode { get; set; }

        int CardWaitTimeout { get; set; }
        int RecipientAddress { get; set; }

        /// <summary>
        /// Amounts are strings rather than numbers, so any formatting or scale is left to whoever
        /// fills and reads them.
        /// </summary>
        string Amount { get; set; }
        string AdditionalAmount { get; set; }

        string CurrencyCode { get; set; }
        string DateTimeHost { get; set; }
        string PAN { get; set; }
        string CardExpiryDate { get; set; }
        string TRACK2 { get; set; }
        string AuthorizationCode { get; set; }
        string ReferenceNumber { get; set; }
        string ResponseCodeHost { get; set; }
        string PinBlock { get; set; }
        string TextResponse { get; set; }
        string TerminalDateTime { get; set; }
        string TerminalID { get; set; }
        string MerchantID { get; set; }
        string MAC { get; set; }
        string CashierRequest { get; set; }
        string CashierResponse { get; set; }
        string CommodityCode { get; set; }
        string PaymentDetails { get; set; }
        string ProviderCode { get; set; }
        string Acquirer { get; set; }
        string WorkKey { get; set; }

        /// <summary>
        /// Settlement totals come in debit, credit and void pairs of amount and count, with the
        /// counts also held as strings.
        /// </summary>
        string DebitAmount { get; set; }
        string DebitCount { get; set; }
        string CreditAmount { get; set; }
        string CreditCount { get; set; }
        string VoidDebitAmount { get; set; }
        string VoidDebitCount { get; set; }
        string VoidCreditAmount { get; set; }
        string VoidCreditCount { get; set; }

        string PinKey { get; set; }

        string AdminTrack2 { get; set; }
        string AdminPinBlock { get; set; }
        string AdminPAN { get; set; }
        string AdminCardExpiryDate { get; set; }

        string FileData { get; set; }
        string AccountType { get; set; }
        /// <summary>
        /// Field 86 is SAF_ADDITIONAL_TRX_DATA in ESAField.
        /// </summary>
        string AdditionalData { get; set; }     // 86 поле

        string ReceiptData { get; set; }
        string DeviceSerNumber { get; set; }

        string MessageED { get; set; }

        string ModelNo { get; set; }
        string AmountFee { get; set; }
        string TerminalOutID { get; set; }
        string ResultFile { get; set; }
        string ReportFile { get; set; }
        string FileName { get; set; }

        string CVV2 { get; set; }

        int TermResponseStatus { get; set; }
        int TransactionStatus { get; set; }
        int SlipNumber { get; set; }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Field numbers are plain ints, so an ESAField member must be cast to int to be passed
        /// here.
        /// </summary>
        bool SetFieldInt(int fieldNum, int value);
        bool SetField(int fieldNum, string value);

        /// <summary>
        /// The getters return the value alone with no success flag, unlike the setters, which
        /// return a bool.
        /// </summary>
        int GetFieldInt(int fieldNum);
        string GetField(int fieldNum);

        #endregion Methods
    }
}
