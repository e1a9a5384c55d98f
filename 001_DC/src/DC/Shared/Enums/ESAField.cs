namespace DC.Shared.Enums
{
    /// <summary>
    ///     Value for SAF - fields
    /// </summary>
    public enum ESAField
    {                               // 0    

        /// <summary>
        /// The numeric value of each member is the field number passed to ISAPacket GetField and
        /// SetField, so members must not be renumbered or reordered.
        /// </summary>
        SAF_TRX_AMOUNT = 0, // Access Class: primitive 
        SAF_TRX_ADD_AMOUNT = 1, // Access Class: primitive 
        /// <summary>
        /// NOT_USED members keep their numbers reserved so that the later fields keep their values.
        /// </summary>
        SAF_02_NOT_USED = 2, // Access Class: NOT USED 
        SAF_03_NOT_USED = 3, // Access Class: NOT USED 
        SAF_TRX_CURRENCY_CODE = 4, // Access Class: primitive 
        SAF_SETTL_CURRENCY_CODE = 5, // Access Class: primitive 
        SAF_TRX_DATE_TIME_HOST = 6, // Access Class: primitive 
        SAF_SETTL_DATE_TIME = 7, // Access Class: primitive 
        SAF_CARD_ENTRY_MODE = 8, // Access Class: primitive 
        SAF_PIN_ENTRY_MODE = 9, // TYPE: Param Ext Ref == 0 Length == 2
        SAF_PAN = 10, // TYPE: Param Ext Name == 0 Length == 16
        SAF_EXP_DATE = 11, // Access Class: char * 
        SAF_TRACK2_DATA = 12, // Access Class: char * 
        SAF_AUTH_CODE = 13, // Access Class: char * 
        SAF_RRN = 14, // Access Class: char
        SAF_RESPONSE_CODE = 15, // Access Class: primitive 
        SAF_PIN_DATA = 16, // Access Class: primitive 
        SAF_WORK_KEY_PIN = 17, // Access Class: primitive 
        SAF_WORK_KEY_MAC = 18, // Access Class: primitive 
        SAF_ADD_RESPONSE_DATA = 19, // Access Class: char* 
        SAF_20_NOT_USED = 20, // Access Class: NOT USED 
        SAF_TRX_ORG_DATE_TIME = 21, // Access Class: primitive 
        SAF_22_NOT_USED = 22, // Access Class: NOT USED 
        SAF_TRX_ID = 23, // Access Class: primitive 
        SAF_HOST_TERMINAL_ID = 24, // Access Class: nopsnull_str_t 
        SAF_OPER_ID = 25, // Access Class: char* 
        SAF_STAN = 26, // Access Class: nopsnull_str_t 
        SAF_TERMINAL_ID = 27, // Access Class: char* 
        SAF_MERCHANT_ID = 28, // Access Class: char* 
        SAF_SETTL_DEB_AMN = 29, // Access Class: primitive 
        SAF_SETTL_DEB_CNT = 30, // Access Class: primitive 
        SAF_SETTL_CRED_AMN = 31, // Access Class: primitive 
        SAF_SETTL_CRED_CNT = 32, // Access Class: primitive 
        SAF_BATCH = 33, // Access Class: primitive 
        SAF_ORG_OPER_ID = 34, // Access Class: nopsnull_str_t 
        SAF_35_NOT_USED = 35, // Access Class: NOT USED 
        SAF_MAC = 36, // Access Class: nopsnull_str_t 
        SAF_HOST_ID = 37, // Access Class: nopsnull_str_t 
        SAF_38_NOT_USED = 38, // Access Class: NOT USED 
        SAF_TRX_STATUS = 39, // Access Class: primitive 
        SAF_TRACK2_DATA_MERCH = 40, // Access Class: nopsnull_str_t 
        SAF_PIN_DATA_MERCH = 41, // TYPE: Param Ext Ref == 0 Length == 16
        SAF_PAN_MERCH = 42, // Access Class: nopsnull_str_t 
        SAF_EXP_DATE_MERCH = 43, // Access Class: nopsnull_str_t 
        SAF_TRACK1_DATA = 44, // Access Class: nopsnull_str_t 
        SAF_45_NOT_USED = 45, // Access Class: NOT USED 
        SAF_TRACK2_MODE = 46, // Access Class: primitive 
        SAF_CVV2_DATA = 47, // Access Class: primitive 
        SAF_CRYPT_ALG = 48, // Access Class: nopsnull_str_t 
        SAF_SETT_DEB_VOID_AMN = 49, // Access Class: primitive 
        SAF_SETT_DEB_VOID_CNT = 50, // Access Class: primitive 
        SAF_SETT_CRED_VOID_AMN = 51, // Access Class: primitive 
        SAF_SETT_CRED_VOID_CNT = 52, // Access Class: primitive 
        SAF_PROCESSING_FLAG = 53, // Access Class: primitive 
        SAF_STAN_HOST = 54, // Access Class: nopsnull_str_t 
        SAF_CARD_SEQ_NUMBER = 55, // Access Class: nopsnull_str_t 
        SAF_RECIPIENT_ADDRESS = 56, // Access Class: primitive 
        SAF_CARD_TIMEOUT = 57, // Access Class: primitive 
        SAF_58_NOT_USED = 58, // Access Class: NOT USED 
        SAF_CRYPT_DATA = 59, // Access Class: nopsnull_str_t 
        SAF_FILE_NAME = 60, // Access Class: nopsnull_str_t 
        SAF_FILE_ID = 61, // Access Class: nopsnull_str_t 
        SAF_DEVICE_TYPE = 62, // Access Class: nopsnull_str_t 
        SAF_DEVICE_SER_NUMBER = 63, // Access Class: nopsnull_str_t 
        SAF_CMD_MODE1 = 64, // Access Class: primitive 
        SAF_CMD_MODE2 = 65, // Access Class: primitive 
        SAF_CMD_MODE3 = 66, // Access Class: primitive 
        SAF_RESULT = 67, // Access Class: primitive 
        SAF_DATA_LENGTH = 68, // Access Class: primitive 
        SAF_DATA_MD5 = 69, // Access Class: nopsnull_str_t 
        SAF_FILE_DATA = 70, // Access Class: nopsnull_str_t 
        SAF_MESSAGE = 71, // Access Class: nopsnull_str_t 
        SAF_RANDOM = 72, // Access Class: nopsnull_str_t 
        SAF_DATA_TYPE = 73, // Access Class: nopsnull_str_t 
        SAF_FILE_DATE_TIME = 74, // Access Class: nopsnull_str_t 
        SAF_MKEY_ID = 75, // Access Class: primitive 
        SAF_FORCED_REQUEST = 76, // Access Class: primitive 
        SAF_FORCED_RESPONSE = 77, // Access Class: primitive 
        SAF_EMV_FLAG = 78, // Access Class: primitive 
        SAF_ACCOUNT_TYPE = 79, // Access Class: primitive 
        SAF_COMMODITY_CODE = 80, // Access Class: nopsnull_str_t 
        SAF_PAYMENT_DETAILS = 81, // Access Class: nopsnull_str_t 
        SAF_PROVIDER_CODE = 82, // Access Class: nopsnull_str_t 
        SAF_ID_ACQUIRER = 83, // Access Class: nopsnull_str_t 
        SAF_DEVICE_PHIS_NUMBER = 84, // Access Class: nopsnull_str_t 
        SAF_LOG_FILE_CMD = 85, // Access Class: nopsnull_str_t 
        SAF_ADDITIONAL_TRX_DATA = 86, // Access Class: nopsnull_str_t 
        SAF_RESULT_FILE = 87, // Access Class: nopsnull_str_t
        SAF_REPORT_FILE = 88, //Access Class: nopsnull_str_t
        SAF_MODELNO = 89, //Access Class: nopsnull_str_t
        SAF_RECEIPT_DATA = 90, // Access Class: nopsnull_str_t
        SAF_PULSAR_TAGS = 91, // Access Cklass: nopsnull_str_t
        SAF_AMOUNT_FEE = 92,  // Access Class: nopsnull_str_t  
        SAF_TERMINAL_OUT_ID = 93,  // Access Class: nopsnull_str_t  
        SAF_CURRENT_TIME = 94, // Access Class: nopsnull_str_t  
        SAF_NEW_PIN_DATA = 95, // Access Class: nopsnull_str_t  
        SAF_PROCESSING_STEP = 96, // Access Class: primitive  
        SAF_TRACK3_DATA = 97, // Access Class: nopsnull_str_t  
        SAF_98_NOT_USED = 98, // --------------//---------------- 
        SAF_99_NOT_USED = 99, // --------------//---------------- 
        SAF_100_NOT_USED = 100, // --------------//---------------- 
        SAF_101_NOT_USED = 101, // --------------//---------------- 
        SAF_102_NOT_USED = 102, // --------------//---------------- 
        SAF_103_NOT_USED = 103, // --------------//---------------- 
        SAF_104_NOT_USED = 104, // --------------//---------------- 
        SAF_105_NOT_USED = 105, // --------------//---------------- 
        SAF_TERM_RESPONSE_STATUS = 106, // Access Class: primitive 
        SAF_TRANSACTION_STATUS = 107, // Access Class: primitive 
        SAF_SLIP_NUMBER = 108, // Access Class: primitive  

        /// <summary>
        /// One past the highest field, so it can size arrays indexed by field number. It must stay
        /// above every field value.
        /// </summary>
        SAF_COUNT = 109
    }
}
