/*
 * Classifies tags by technology: tag types 1 to 4 use their type number as value, and Mifare and
 * Icode follow.
 */
using System.Runtime.Serialization;

namespace DallaRia.Nfc.TagTech
{
    public enum TagTechnology
    {
        /// <summary>
        /// Zero is the default for any unset field of this type, so it reads as Unknown.
        /// </summary>
        [EnumMember(Value = "UNKNOWN")]
        Unknown = 0,

        [EnumMember(Value = "TYPE_1")]
        Type1 = 1,

        [EnumMember(Value = "TYPE_2")]
        Type2 = 2,

        [EnumMember(Value = "TYPE_3")]
        Type3 = 3,

        [EnumMember(Value = "TYPE_4")]
        Type4 = 4,

        [EnumMember(Value = "MIFARE")]
        Mifare = 5,

        [EnumMember(Value = "ICODE")]
        Icode = 6,
    }
}
