using System;
using System.Text;
using DallaRia.Nfc.Resources;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Implements a NDFE external record. This is a base class for custom types, such as an Android application.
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
        /// Only the Android application type is recognised. The identifier bytes are read as ASCII
        /// and compared with its type name. Any other name throws NotSupportedException, and a
        /// missing identifier throws ArgumentException.
        /// </summary>
        internal static NdefExternalRecord FromRawRecord(byte[] identifier, byte[] type, byte[] payload)
        {
            if (identifier == null || identifier.Length == 0)
            {
                throw new ArgumentException(Strings.IdentifierRequired);
            }

            var id = Encoding.ASCII.GetString(identifier);

            if (id == NdefAndroidApplicationRecord.AndroidPackageType)
            {
                return new NdefAndroidApplicationRecord(payload);
            }

            throw new NotSupportedException(string.Format(Strings.ExternalTypeNotSupported, id));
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
