/*
 * Declares the field container that is passed to a plugin's Execute method and exposed to COM.
 * Each field is addressed by a number matching an ESAField value, and the four generic methods
 * read or write it as an int or a string. The named properties give typed access to single fields,
 * with the field number shown in each trailing comment.
 */
namespace DualConnector
{
    using System;
    using System.Runtime.InteropServices;
    

    /// <summary>
    /// The fixed GUID is the interface identity that COM clients bind to. Changing it, or the order
    /// of members (which sets the COM method layout), stops already compiled clients from using the
    /// interface.
    /// </summary>
    [Guid("F0170496-1BD8-4336-9D48-15D35239B09E")]
    public interface ISAPacket
    {
        /// <summary>
        /// For numbered access, fieldNum is an ESAField value from 0 to 108; SAF_COUNT is one past
        /// the end. The setters return a bool, but the getters return the value directly, so a
        /// getter has no separate failure signal in its signature.
        /// </summary>
        bool SetFieldInt(int fieldNum, int value);
        bool SetField(int fieldNum, string value);
        int GetFieldInt(int fieldNum);
        string GetField(int fieldNum);

        /// <summary>
        /// Integer-typed fields: entry modes, identifiers, command modes, flags and the card
        /// timeout.
        /// </summary>
        int CardEntryMode { get; set; }             // =  8           SAF_CARD_ENTRY_MODE    
        int TrxID { get; set; }                     // = 23           SAF_TRX_ID             
        int TerminalTrxID { get; set; }             // = 25           SAF_OPER_ID            
        int OperationCode { get; set; }             // = 62           SAF_DEVICE_TYPE        
        /// <summary>
        /// The trailing comments give Status and CommandResult the same field, 67. They also give
        /// ProcessingFlag and AdminCardEntryMode the same field, 53.
        /// </summary>
        int Status { get; set; }                    // = 67           SAF_RESULT             
        int HostTrxID { get; set; }                 // = 37           SAF_HOST_ID            
        int CommandMode { get; set; }               // = 64           SAF_CMD_MODE1          
        int CommandMode2 { get; set; }              // = 65           SAF_CMD_MODE2          
        int CommandResult { get; set; }             // = 67           SAF_RESULT             
        int OrigOperation { get; set; }             // = 34           SAF_ORG_OPER_ID        
        int ProcessingFlag { get; set; }            // = 53           SAF_PROCESSING_FLAG    
        int AdminCardEntryMode { get; set; }        // = 53           SAF_PROCESSING_FLAG    
        int PINCodingMode { get; set; }             // = 46           SAF_TRACK2_MODE        
        int CardWaitTimeout { get; set; }           // = 57           SAF_CARD_TIMEOUT       
        int RecipientAddress { get; set; }          // = 56           SAF_RECIPIENT_ADDRESS 

        /// <summary>
        /// String-typed fields, amounts included, so a value such as Amount or DebitAmount is
        /// passed as text rather than as a number.
        /// </summary>
        string Amount { get; set; }                 // =  0           SAF_TRX_AMOUNT         
        string AdditionalAmount { get; set; }       // =  1           SAF_TRX_ADD_AMOUNT     
        string CurrencyCode { get; set; }           // =  4           SAF_TRX_CURRENCY_CODE  
        string DateTimeHost { get; set; }           // =  6           SAF_SETTL_DATE_TIME    
        string PAN { get; set; }                    // = 10           SAF_PAN                
        string CardExpiryDate { get; set; }         // = 11           SAF_EXP_DATE           
        string TRACK2 { get; set; }                 // = 12           SAF_TRACK2_DATA        
        string AuthorizationCode { get; set; }      // = 13           SAF_AUTH_CODE          
        string ReferenceNumber { get; set; }        // = 14           SAF_RRN                
        string ResponseCodeHost { get; set; }       // = 15           SAF_RESPONSE_CODE      
        string PinBlock { get; set; }               // = 16           SAF_PIN_DATA           
        string TextResponse { get; set; }           // = 19           SAF_ADD_RESPONSE_DATA  
        string TerminalDateTime { get; set; }       // = 21           SAF_TRX_ORG_DATE_TIME  
        string TerminalID { get; set; }             // = 27           SAF_TERMINAL_ID        
        string MerchantID { get; set; }             // = 28           SAF_MERCHANT_ID        
        string MAC { get; set; }                    // = 36           SAF_MAC                
        string CashierRequest { get; set; }         // = 40           SAF_TRACK2_DATA_MERCH  
        string CashierResponse { get; set; }        // = 59           SAF_CRYPT_DATA         
        string CommodityCode { get; set; }          // = 80           SAF_COMMODITY_CODE     
        string PaymentDetails { get; set; }         // = 81           SAF_PAYMENT_DETAILS    
        string ProviderCode { get; set; }           // = 82           SAF_PROVIDER_CODE      
        string Acquirer { get; set; }               // = 83           SAF_ID_ACQUIRER        
        string WorkKey { get; set; }                // = 17           SAF_WORK_KEY_PIN       
        string DebitAmount { get; set; }            // = 29           SAF_SETTL_DEB_AMN      
        string DebitCount { get; set; }             // = 30           SAF_SETTL_DEB_CNT      
        string CreditAmount { get; set; }           // = 31           SAF_SETTL_CRED_AMN     
        string CreditCount { get; set; }            // = 32           SAF_SETTL_CRED_CNT     
        string VoidDebitAmount { get; set; }        // = 49           SAF_SETT_DEB_VOID_AMN  
        string VoidDebitCount { get; set; }         // = 50           SAF_SETT_DEB_VOID_CNT  
        string VoidCreditAmount { get; set; }       // = 51           SAF_SETT_CRED_VOID_AMN 
        string VoidCreditCount { get; set; }        // = 51           SAF_SETT_CRED_VOID_AMN 
        string PinKey { get; set; }                 // = 76           SAF_FORCED_REQUEST     
        /// <summary>
        /// According to their comments, the Admin card properties use fields 11 to 13, the same
        /// numbers listed for CardExpiryDate, TRACK2 and AuthorizationCode.
        /// </summary>
        string AdminTrack2 { get; set; }            // = 11           SAF_EXP_DATE           
        string AdminPinBlock { get; set; }          // = 12           SAF_TRACK2_DATA        
        string AdminPAN { get; set; }               // = 12           SAF_TRACK2_DATA        
        string AdminCardExpiryDate { get; set; }    // = 13           SAF_AUTH_CODE          
        string FileData { get; set; }               // = 70           SAF_FILE_DATA          
        string AccountType { get; set; }            // = 79           SAF_ACCOUNT_TYPE       
        string AdditionalData { get; set; }         // = 86           SAF_ADDITIONAL_TRX_DATA
        string ReceiptData { get; set; }            // = 90           SAF_RECEIPT_DATA       
        string DeviceSerNumber { get; set; }        // = 63           SAF_DEVICE_SER_NUMBER  
        string MessageED { get; set; }              // = 71           SAF_MESSAGE            
        string ModelNo { get; set; }                // = 89           SAF_MODELNO            
        string AmountFee { get; set; }              // = 92           SAF_AMOUNT_FEE         
        string TerminalOutID { get; set; }          // = 93           SAF_TERMINAL_OUT_ID    
        string ResultFile { get; set; }             // = 87           SAF_RESULT_FILE        
        string ReportFile { get; set; }             // = 88           SAF_REPORT_FILE        
        string FileName { get; set; }               // = 60           SAF_FILE_NAME          
        string CVV2 { get; set; }                   // = 47           SAF_CVV2_DATA  
        /// <summary>
        /// The last three integer fields use ESAField values 106 to 108, the highest defined, just
        /// below SAF_COUNT.
        /// </summary>
        int TermResponseStatus { get; set; }        // = 106          SAF_TERM_RESPONSE_STATUS
       
        int TransactionStatus { get; set; }         // = 107
       
        int SlipNumber { get; set; }                // = 108          SAF_SLIP_NUMBER        
    }
}
