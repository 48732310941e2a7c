using DallaRia.Common.Globalization;
using DallaRia.Nfc.Properties;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DallaRia.Nfc
{
    /// <summary>
    /// An <see cref="System.Enum"/> class which provides a strongly-typed collection of NFC tag chip types.
    /// </summary>
    public enum ChipType
    {
        /// <summary>
        /// An unrecognized chip type.
        /// </summary>
        [LocalizedDescription("WORD_UNKNOWN", typeof(Common.Properties.Resources))]
        [EnumMember(Value = "UNKNOWN")]
        Unknown = 0,

        /// <summary>
        /// An NXP MIFARE Ultralight chip.
        /// </summary>
        [Description("NXP MIFARE Ultralight")]
        [EnumMember(Value = "ULTRALIGHT")]
        Ultralight = 1,

        /// <summary>
        /// An NXP MIFARE Ultralight C chip.
        /// </summary>
        [Description("NXP MIFARE Ultralight C")]
        [EnumMember(Value = "ULTRALIGHT_C")]
        UltralightC = 2,

        /// <summary>
        /// An NXP MIFARE Ultralight EV1 chip.
        /// </summary>
        [Description("NXP MIFARE Ultralight EV1")]
        [EnumMember(Value = "ULTRALIGHT_EV1")]
        UltralightEv1 = 3,

        /// <summary>
        /// An NXP NTAG 203 chip.
        /// </summary>
        [Description("NXP NTAG203")]
        [EnumMember(Value = "NTAG203")]
        NTAG203 = 4,

        /// <summary>
        /// An NXP NTAG 210 chip.
        /// </summary>
        [Description("NXP NTAG210")]
        [EnumMember(Value = "NTAG210")]
        NTAG210 = 5,

        /// <summary>
        /// An NXP NTAG 210 Micro chip.
        /// </summary>
        [Description("NXP NTAG210 Micro")]
        [EnumMember(Value = "NTAG210_MICRO")]
        NTAG210Micro = 6,

        /// <summary>
        /// An NXP NTAG 212 chip.
        /// </summary>
        [Description("NXP NTAG212")]
        [EnumMember(Value = "NTAG212")]
        NTAG212 = 7,

        /// <summary>
        /// An NXP NTAG 213 chip.
        /// </summary>
        [Description("NXP NTAG213")]
        [EnumMember(Value ="NTAG213")]
        NTAG213 = 8,

        /// <summary>
        /// An NXP NTAG 215 chip.
        /// </summary>
        [Description("NXP NTAG215")]
        [EnumMember(Value = "NTAG215")]
        NTAG215 = 9,

        /// <summary>
        /// An NXP NTAG 216 chip.
        /// </summary>
        [Description("NXP NTAG216")]
        [EnumMember(Value = "NTAG216")]
        NTAG216 = 10,

        /// <summary>
        /// A Broadcom Topaz chip.
        /// </summary>
        [Description("Broadcom Topaz")]
        [EnumMember(Value = "TOPAZ")]
        Topaz = 11,

        /// <summary>
        /// A Broadcom Topaz 512 chip.
        /// </summary>
        [Description("Broadcom Topaz 512")]
        [EnumMember(Value = "TOPAZ_512")]
        Topaz512 = 12,

        /// <summary>
        /// A MIFARE DESFire EV1 2K chip.
        /// </summary>
        [Description("NXP MIFARE DESFire EV1 2K")]
        [EnumMember(Value = "DESFIRE_EV1_2K")]
        DesfireEV12K = 13,

        /// <summary>
        /// A MIFARE DESFire EV1 4K chip.
        /// </summary>
        [Description("NXP MIFARE DESFire EV1 4K")]
        [EnumMember(Value = "DESFIRE_EV1_4K")]
        DesfireEV14K = 14,

        /// <summary>
        /// A MIFARE DESFire EV1 8K chip.
        /// </summary>
        [Description("NXP MIFARE DESFire EV1 8K")]
        [EnumMember(Value = "DESFIRE_EV1_8K")]
        DesfireEV18K = 15,

        /// <summary>
        /// An ICODE SLI type chip.
        /// </summary>
        [Description("NXP ICODE SLI")]
        [EnumMember(Value = "ICODE_SLI")]
        IcodeSli = 16,

        /// <summary>
        /// An ICODE SLIX type chip.
        /// </summary>
        [Description("NXP ICODE SLIX")]
        [EnumMember(Value = "ICODE_SLIX")]
        IcodeSlix = 17,

        /// <summary>
        /// A Mifare Mini chip.
        /// </summary>
        [Description("NXP MIFARE Mini")]
        [EnumMember(Value = "MIFARE_MINI")]
        MifareMini = 18,

        /// <summary>
        /// A Mifare Mini CL2 chip.
        /// </summary>
        [Description("NXP MIFARE Mini CL2")]
        [EnumMember(Value = "MIFARE_MINI_CL2")]
        MifareMiniCl2 = 19,

        /// <summary>
        /// A Mifare Classic 1K chip.
        /// </summary>
        [Description("NXP MIFARE Classic 1K")]
        [EnumMember(Value = "MIFARE_CLASSIC_1K")]
        MifareClassic1K = 20,

        /// <summary>
        /// A Mifare Classic 1K CL2 chip.
        /// </summary>
        [Description("NXP MIFARE Classic 1K CL2")]
        [EnumMember(Value = "MIFARE_CLASSIC_1K_CL2")]
        MifareClassic1KCl2 = 21,

        /// <summary>
        /// A Mifare Classic 2K chip.
        /// </summary>
        [Description("NXP MIFARE Classic 2K")]
        [EnumMember(Value = "MIFARE_CLASSIC_2K")]
        MifareClassic2K = 22,

        /// <summary>
        /// A Mifare Classic 2K CL2 chip.
        /// </summary>
        [Description("NXP MIFARE Classic 2K CL2")]
        [EnumMember(Value = "MIFARE_CLASSIC_2K_CL2")]
        MifareClassic2KCl2 = 23,

        /// <summary>
        /// A Mifare Classic 4K chip.
        /// </summary>
        [Description("NXP MIFARE Classic 4K")]
        [EnumMember(Value = "MIFARE_CLASSIC_4K")]
        MifareClassic4K = 24,

        /// <summary>
        /// A Mifare Classic 4K CL2 chip.
        /// </summary>
        [Description("NXP MIFARE Classic 4K CL2")]
        [EnumMember(Value = "MIFARE_CLASSIC_4K_CL2")]
        MifareClassic4KCl2 = 25,

        /// <summary>
        /// A Mifare Plus chip.
        /// </summary>
        [Description("NXP MIFARE Plus")]
        [EnumMember(Value = "MIFARE_PLUS")]
        MifarePlus = 26,

        /// <summary>
        /// A Kovio 2Kb tag.
        /// </summary>
        [Description("Kovio 2Kb")]
        [EnumMember(Value = "KOVIO_2KB")]
        Kovio2Kb = 27,

        /// <summary>
        /// A Kovio Barcode tag.
        /// </summary>
        [Description("Thinfilm Barcode")]
        [EnumMember(Value = "KOVIO_BARCODE")]
        KovioBarcode = 28


    }
}
