/*
 * Names the eight NDEF type name format codes, each stored in one byte, with EnumMember strings
 * setting the serialized form.
 */
using System.Runtime.Serialization;

namespace DallaRia.Nfc.Ndef
{
    public enum TypeNameFormat : byte
    {
        [EnumMember(Value = "EMPTY")]
        Empty = 0x00,

        [EnumMember(Value = "WELL_KNOWN")]
        WellKnown = 0x01,

        [EnumMember(Value = "MIME_MEDIA")]
        MimeMedia = 0x02,

        [EnumMember(Value = "ABSOLUTE_URI")]
        AbsoluteUri = 0x03,

        [EnumMember(Value = "EXTERNAL_TYPE")]
        ExternalType = 0x04,

        [EnumMember(Value = "UNKNOWN")]
        Unknown = 0x05,

        [EnumMember(Value = "UNCHANGED")]
        Unchanged = 0x06,

        /// <summary>
        /// The values run from 0x00 to 0x07, so these members cover every value a three-bit field
        /// can hold.
        /// </summary>
        [EnumMember(Value = "RESERVED")]
        Reserved = 0x07,
    }
}
