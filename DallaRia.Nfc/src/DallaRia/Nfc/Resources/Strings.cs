namespace DallaRia.Nfc.Resources
{
    /// <summary>
    /// Texts of the NFC library's messages, and the name of the regex group that holds a reader's
    /// serial.
    /// </summary>
    internal static class Strings
    {
        internal const string IdentifierRequired = "The record's type identifier is required.";

        internal const string ExternalTypeNotSupported = "The external record type '{0}' is not supported.";

        internal const string InvalidUri = "The URI's scheme does not fit this record.";

        internal const string InvalidTextPayloadFormat = "A text record's payload must hold at least its status byte.";

        internal const string InvalidTextEncoding = "The text encoding '{0}' is not supported.";

        internal const string NdefTextRecordToString = "Text: {0}, Language: {1}, Encoding: {2}";

        internal const string ErrBuzzerNotSupported = "This reader's tag buzzer cannot be switched.";

        internal const string SerialGroup = "serial";
    }
}
