using System;
using System.Text;
using DallaRia.Nfc.Resources;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Implements a NDEF external record. This is a base class for custom types, such as an Android application.
    /// </summary>
    public abstract class NdefExternalRecord : NdefRecord
    {
        /// <summary>
        /// Gets the external type.
        /// </summary>
        public abstract string ExternalType { get; }

        /// <summary>
        /// Gets the type name format.
        /// </summary>
        public override TypeNameFormat Tnf => TypeNameFormat.ExternalType;

        /// <summary>
        /// Only the Android application type is recognised. The type bytes are read as ASCII and
        /// compared with its type name; the record's identifier plays no part. Any other name
        /// throws NotSupportedException, and a missing type throws ArgumentException.
        /// </summary>
        internal static NdefExternalRecord FromRawRecord(byte[] identifier, byte[] type, byte[] payload)
        {
            if (type == null || type.Length == 0)
            {
                throw new ArgumentException(Strings.IdentifierRequired);
            }

            var externalType = Encoding.ASCII.GetString(type);

            if (externalType == NdefAndroidApplicationRecord.AndroidPackageType)
            {
                return new NdefAndroidApplicationRecord(payload);
            }

            throw new NotSupportedException(string.Format(Strings.ExternalTypeNotSupported, externalType));
        }

        internal override byte[] EncodeBytes()
        {
            // Type is reset from ExternalType before the base encoding runs, so the written
            // type always matches the subclass.
            Type = Encoding.UTF8.GetBytes(ExternalType);

            return base.EncodeBytes();
        }
    }
}
