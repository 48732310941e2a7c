using System.Runtime.Serialization;

namespace DallaRia.Nfc.Devices.PCSC
{
    /// <summary>
    /// Numbering differs from ChipType: casting CardName.MifareUltralight (3) to ChipType gives
    /// UltralightEv1, so convert between them by member, not by number.
    /// </summary>
    public enum CardName
    {
        /// <summary>
        /// Unknown is 0, so a default or unset value reads as Unknown.
        /// </summary>
        [EnumMember(Value = "UNKNOWN")]
        Unknown = 0,

        /// <summary>
        /// NXP MIFARE Classic 1K.
        /// </summary>
        [EnumMember(Value = "MIFARE_STANDARD_1K")]
        MifareStandard1K = 1,

        /// <summary>
        /// NXP Mifare Classic 4K.
        /// </summary>
        [EnumMember(Value = "MIFARE_STANDARD_4K")]
        MifareStandard4K = 2,

        /// <summary>
        /// NXP MIFARE Ultralight.
        /// </summary>
        [EnumMember(Value = "MIFARE_ULTRALIGHT")]
        MifareUltralight = 3,

        /// <summary>
        /// NXP ICODE SLI.
        /// </summary>
        [EnumMember(Value = "ICODE_SLI")]
        IcodeSli = 4,

        /// <summary>
        /// NXP MIFARE Mini.
        /// </summary>
        [EnumMember(Value = "MIFARE_MINI")]
        MifareMini = 5,

        /// <summary>
        /// NXP Mifare Ultralight C.
        /// </summary>
        [EnumMember(Value = "MIFARE_ULTRALIGHT_C")]
        MifareUltralightC = 6,

        /// <summary>
        /// NXP MIFARE Ultralight EV1.
        /// </summary>
        [EnumMember(Value = "MIFARE_ULTRALIGHT_EV1")]
        MifareUltralightEv1 = 7,

        /// <summary>
        /// Broadcom Topaz.
        /// </summary>
        [EnumMember(Value = "TOPAZ")]
        Topaz = 8,
    }

}
