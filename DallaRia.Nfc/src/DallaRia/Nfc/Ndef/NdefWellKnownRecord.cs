/*
 * Base for NFC Forum well-known records. It fixes the type name format to WellKnown, turns an
 * ASCII type name into a concrete record, and refuses to encode a record whose type is empty.
 */
using System;
using System.Text;

namespace DallaRia.Nfc.Ndef
{
    public abstract class NdefWellKnownRecord : NdefRecord
    {
        internal static class WellKnownTypes
        {
            internal const string DeviceInfoType = "Di";
            internal const string SmartPosterType = "Sp";
            internal const string TextType = "T";
            internal const string UriType = "U";
            internal const string HandoverRequestType = "Hr";
            internal const string HandoverSelectType = "Hs";
            internal const string HandoverCarrierType = "Hc";
            internal const string SignatureType = "Sig";
        }

        public override TypeNameFormat Tnf { get { return TypeNameFormat.WellKnown; } }

        internal NdefWellKnownRecord(string type)
            : base(type)
        {
        }

        /// <summary>
        /// Only "U" and "T" are dispatched; every other name, including the other WellKnownTypes
        /// constants, throws NotSupportedException.
        /// </summary>
        internal static NdefWellKnownRecord ParseRecord(byte[] type, byte[] id, byte[] payload)
        {
            if (type == null)
                throw new ArgumentException();
            if (type.Length == 0)
                throw new ArgumentException();
            // The switch compares names case-sensitively, so a type of "u" is not treated as a URI
            // record.
            var typeName = Encoding.ASCII.GetString(type);
            switch (typeName)
            {
                case NdefWellKnownRecord.WellKnownTypes.UriType:
                    return NdefUriRecord.ParsePayload(payload);

                case NdefWellKnownRecord.WellKnownTypes.TextType:
                    return new NdefTextRecord(payload);

                default:
                    throw new NotSupportedException(string.Format("Ndef record type '{0}' not supported", typeName));
            }
        }

        internal override byte[] EncodeBytes()
        {
            // The URI record calls this after setting Payload, so a missing type surfaces as
            // InvalidOperationException before the base encoder runs.
            if (Type == null || Type.Length == 0)
                throw new InvalidOperationException(string.Format("{0} is invalid", nameof(Type)));
            return base.EncodeBytes();
        }
    }
}
