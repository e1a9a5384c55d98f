/*
 * Names the numbered fields of a packet. No values are assigned, so each member's position is its
 * field number: SAF_TRX_AMOUNT is 0, SAF_TRX_ADD_AMOUNT is 1, and so on. Placeholder members fill
 * the unused slots so that later members keep their numbers, and SAF_COUNT closes the list.
 */
namespace DC.Shared.Enums
{
    public enum ESAField
    {
        SAF_TRX_AMOUNT,
        SAF_TRX_ADD_AMOUNT,                 //Additional Amount
        /// <summary>
        /// Each _NN_NOT_USED name carries its own position, so SAF_02_NOT_USED is 2. Deleting or
        /// reordering any member here would renumber every member after it.
        /// </summary>
        SAF_02_NOT_USED,
        SAF_03_NOT_USED,
        SAF_TRX_CURRENCY_CODE,
        SAF_SETTL_CURRENCY_CODE,            // Currency Code
        SAF_TRX_DATE_TIME_HOST,
        SAF_SETTL_DATE_TIME,
        SAF_CARD_ENTRY_MODE,
        SAF_PIN_ENTRY_MODE,
        SAF_PAN,
        SAF_EXP_DATE,
        SAF_TRACK2_DATA,
        SAF_AUTH_CODE,                      //Authorization Code
        SAF_RRN,                            //Reference Number
        SAF_RESPONSE_CODE,
        SAF_PIN_DATA,
        SAF_WORK_KEY_PIN,
        SAF_WORK_KEY_MAC,
        SAF_ADD_RESPONSE_DATA,
        /// <summary>
        /// Counting from SAF_TRX_AMOUNT at 0, SAF_ADD_RESPONSE_DATA above is 19, so this
        /// placeholder lands on 20 as its name says.
        /// </summary>
        SAF_20_NOT_USED,
        SAF_TRX_ORG_DATE_TIME,
        SAF_22_NOT_USED,
        SAF_TRX_ID,
        SAF_HOST_TERMINAL_ID,
        SAF_OPER_ID,
        SAF_STAN,
        SAF_TERMINAL_ID,
        SAF_MERCHANT_ID,
        SAF_SETTL_DEB_AMN,
        SAF_SETTL_DEB_CNT,
        SAF_SETTL_CRED_AMN,
        SAF_SETTL_CRED_CNT,
        SAF_BATCH,
        SAF_ORG_OPER_ID,
        SAF_35_NOT_USED,
        SAF_MAC,
        SAF_HOST_ID,
        SAF_38_NOT_USED,
        SAF_TRX_STATUS,
        SAF_TRACK2_DATA_MERCH,
        SAF_PIN_DATA_MERCH,
        SAF_PAN_MERCH,
        SAF_EXP_DATE_MERCH,
        SAF_TRACK1_DATA,
        SAF_45_NOT_USED,
        SAF_TRACK2_MODE,
        SAF_CVV2_DATA,
        SAF_CRYPT_ALG,
        SAF_SETT_DEB_VOID_AMN,
        SAF_SETT_DEB_VOID_CNT,
        SAF_SETT_CRED_VOID_AMN,
        SAF_SETT_CRED_VOID_CNT,
        SAF_PROCESSING_FLAG,
        SAF_STAN_HOST,
        SAF_CARD_SEQ_NUMBER,
        SAF_RECIPIENT_ADDRESS,
        SAF_CARD_TIMEOUT,
        SAF_58_NOT_USED,
        SAF_CRYPT_DATA,
        SAF_FILE_NAME,
        SAF_FILE_ID,
        SAF_DEVICE_TYPE,
        SAF_DEVICE_SER_NUMBER,
        SAF_CMD_MODE1,
        SAF_CMD_MODE2,
        SAF_CMD_MODE3,
        SAF_RESULT,
        SAF_DATA_LENGTH,
        SAF_DATA_MD5,
        SAF_FILE_DATA,
        SAF_MESSAGE,
        SAF_RANDOM,
        SAF_DATA_TYPE,
        SAF_FILE_DATE_TIME,
        SAF_MKEY_ID,
        SAF_FORCED_REQUEST,
        SAF_FORCED_RESPONSE,
        SAF_EMV_FLAG,
        SAF_ACCOUNT_TYPE,
        SAF_COMMODITY_CODE,
        SAF_PAYMENT_DETAILS,
        SAF_PROVIDER_CODE,
        SAF_ID_ACQUIRER,
        SAF_DEVICE_PHIS_NUMBER,
        SAF_LOG_FILE_CMD,
        /// <summary>
        /// Position 86, the field number given in the comment on ISAPacket's AdditionalData
        /// property.
        /// </summary>
        SAF_ADDITIONAL_TRX_DATA,
        SAF_RESULT_FILE,
        SAF_REPORT_FILE,
        SAF_MODELNO,
        SAF_RECEIPT_DATA,
        SAF_PULSAR_TAGS,
        SAF_AMOUNT_FEE,
        SAF_TERMINAL_OUT_ID,
        SAF_CURRENT_TIME,
        SAF_NEW_PIN_DATA,
        SAF_PROCESSING_STEP,
        SAF_TRACK3_DATA,
        /// <summary>
        /// The run of placeholders from 98 to 105 puts SAF_TERM_RESPONSE_STATUS at 106,
        /// SAF_TRANSACTION_STATUS at 107 and SAF_SLIP_NUMBER at 108.
        /// </summary>
        SAF_98_NOT_USED,
        SAF_99_NOT_USED,
        SAF_100_NOT_USED,
        SAF_101_NOT_USED,
        SAF_102_NOT_USED,
        SAF_103_NOT_USED,
        SAF_104_NOT_USED,
        SAF_105_NOT_USED,
        SAF_TERM_RESPONSE_STATUS,
        SAF_TRANSACTION_STATUS,
        SAF_SLIP_NUMBER,

        /// <summary>
        /// Equals 109, one past SAF_SLIP_NUMBER, so it counts slots 0 to 108 and fits as the size
        /// of an array indexed by field number.
        /// </summary>
        SAF_COUNT
    }
}
