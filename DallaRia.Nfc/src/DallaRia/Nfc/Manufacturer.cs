using DallaRia.Common.Globalization;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DallaRia.Nfc
{
    /// <summary>
    /// An <see cref="System.Enum"/> class which provides a strongly-typed collection of NFC tag and chip manufacturers.
    /// </summary>
    public enum Manufacturer
    {
        /// <summary>
        /// An unrecognized chip manufacturer.
        /// </summary>
        [LocalizedDescription("WORD_UNKNOWN", typeof(Common.Properties.Resources))]
        [EnumMember(Value = "UNKNOWN")]
        Unknown = 0,

        /// <summary>
        /// NXP chip manufacturer.
        /// </summary>
        [Description("NXP")]
        [EnumMember(Value = "NXP")]
        Nxp = 1,

        /// <summary>
        /// Advanced Card Systems chip manufacturer.
        /// </summary>
        [Description("Advanced Card Systems")]
        [EnumMember(Value = "ACS")]
        Acs = 2,

        /// <summary>
        /// Kovio chip manufacturer.
        /// </summary>
        [Description("Kovio")]
        [EnumMember(Value = "KOVIO")]
        Kovio = 3,
    }
}
