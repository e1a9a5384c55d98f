namespace DualConnector {
    /// <summary>
    /// Класс служебной информации об отдельном сообщении
    /// </summary>
    public class SARecord {
        public byte id;
        public string value;/* hex */

        /// <summary>
        /// Binary fields hold hex text, so two characters make one byte, for example "0A1B" is 2
        /// bytes.
        /// </summary>
        public ushort len { get { return (ushort)(DecoderSA.CheckFieldBinary((DecoderSA.ESAField)id) ? value.Length / 2 : value.Length); } }
        /// <summary>
        /// The 3 extra bytes are the record's header in front of the value.
        /// </summary>
        public int GetRecordLen() { return 3 + len; }
    }
}
