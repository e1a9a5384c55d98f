/*
 * Describes one record by a byte id and a string value, and computes its length.
 */
using DC.Shared.Enums;

namespace DC.Shared.Infrastructure
{
    public class SARecord
    {
        public byte id;
        public string value;

        public ushort len
        {
            // Fields listed in CheckFieldBinary count two characters per unit, so a value of A1B2
            // gives 2 and an odd length rounds down; other fields count characters. The cast to
            // ushort wraps lengths over 65535.
            get { return (ushort)((CheckFieldBinary((ESAField)id)) ? (value.Length / 2) : value.Length); }
        }

        public int GetRecordLen()
        {
            return (3 + len);
        }

        internal static bool CheckFieldBinary(ESAField nField)
        {
            switch (nField)
            {
                case ESAField.SAF_CARD_SEQ_NUMBER:
                case ESAField.SAF_CRYPT_DATA:
                case ESAField.SAF_DATA_MD5:
                case ESAField.SAF_FILE_DATA:
                case ESAField.SAF_ADDITIONAL_TRX_DATA:
                case ESAField.SAF_PULSAR_TAGS:
                case ESAField.SAF_PROCESSING_STEP:
                    return true;
                default:
                    return false;
            }
        }
    }
}
