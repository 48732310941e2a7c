namespace DallaRia.Nfc
{
    internal static class AppConstants
    {
        /// <summary>
        /// Class byte of the PC/SC pseudo-APDUs: the commands for storage cards (GET DATA, READ BINARY,
        /// UPDATE BINARY) and the readers' own commands.
        /// </summary>
        internal const byte PCSC_CMDCLASS_GENERAL = 0xFF;

        /// <summary>
        /// Bytes that one READ BINARY returns: four 4-byte pages.
        /// </summary>
        internal const int PCSC_ReadBlockSize = 16;
    }

    internal static class AppMessages
    {
        internal const string PCSC_General_NoCard = "No card is present on the reader.";

        internal const string Nfc_Scan_TagLost = "Tag lost";

        internal const string Nfc_Scan_TagState = "The tag is no longer on the reader (card state: {0}).";
    }
}
