namespace EmailPlugIn.Enums
{
    /// <summary>
    /// Формат вложенного файла
    /// </summary>
    public enum AttachmentFileType
    {
        /// <summary>
        /// SetPlugin and UpdateConfiguration treat any value other than LOG as ZIP.
        /// </summary>
        LOG,
        ZIP
    }
}
