namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// A MIME record that holds a vCard.
    /// </summary>
    public class NdefVcardRecord : NdefMimeRecord
    {
        /// <summary>
        /// Lowercase, as ParseMimeRecord compares it with the lowercased MIME type.
        /// </summary>
        internal const string MimeType = "text/vcard";

        public NdefVcardRecord(byte[] payload)
            : base(MimeType, payload)
        {
        }
    }
}
