/*
 * Lists reader device models by value; serializers that honor EnumMember write the Value string,
 * so renaming a member keeps stored data readable.
 */
using System.Runtime.Serialization;

namespace DallaRia.Nfc.Devices
{
    public enum DeviceType
    {
        [EnumMember(Value = "ACS_ACR122")]
        Acr122 = 0,

        [EnumMember(Value = "ACS_ACR1222L")]
        Acr1222L = 1,

        [EnumMember(Value = "ACS_ACR1251")]
        Acr1251 = 2,

        [EnumMember(Value = "ACS_ACR1252")]
        Acr1252 = 3,

        [EnumMember(Value = "ACS_ACR1255")]
        Acr1255 = 4,
    }
}
