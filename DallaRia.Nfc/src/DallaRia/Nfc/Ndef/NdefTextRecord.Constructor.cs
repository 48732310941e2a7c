namespace DallaRia.Nfc.Ndef
{
    public sealed partial class NdefTextRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NdefTextRecord"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="language">The language code, such as "en"; null or empty for none.</param>
        /// <param name="encoding">The encoding the text is written in.</param>
        public NdefTextRecord(string text, string language, TextEncoding encoding)
            : base(WellKnownTypes.TextType)
        {
            Text = text;
            Language = language;
            _encoding = encoding;
        }
    }
}
