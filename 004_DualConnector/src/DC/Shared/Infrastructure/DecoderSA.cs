using System.Collections.Generic;
using DC.Shared.Enums;

namespace DC.Shared.Infrastructure
{
    /// <summary>
    /// Набор полей SA запроса или ответа, по одной записи на номер поля.
    /// </summary>
    public class DecoderSA
    {
        private readonly List<SARecord> fields = new List<SARecord>();

        /// <summary>
        /// The live list, so records added to it become fields.
        /// </summary>
        public List<SARecord> GetFields()
        {
            return fields;
        }

        /// <summary>
        /// Empty or null values are not stored; a new value replaces the old one.
        /// </summary>
        public void SetField(ESAField id, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            fields.RemoveAll(r => r.id == (byte)id);
            fields.Add(new SARecord { id = (byte)id, value = value });
        }

        public void SetField(ESAField id, int value)
        {
            SetField(id, value.ToString());
        }

        /// <summary>
        /// Null when the field is absent.
        /// </summary>
        public string GetField(ESAField id)
        {
            return fields.Find(r => r.id == (byte)id)?.value;
        }

        /// <summary>
        /// -1 (unset, as SAPacket.INT_DUMMY) when the field is absent or not a number.
        /// </summary>
        public int GetFieldInt(ESAField id)
        {
            return int.TryParse(GetField(id), out var value) ? value : -1;
        }

        /// <summary>
        /// Binary fields travel as hex text.
        /// </summary>
        public static bool CheckFieldBinary(ESAField id)
        {
            return SARecord.CheckFieldBinary(id);
        }
    }
}
