using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using DallaRia.Common;
using DallaRia.Nfc.Resources;
using DallaRia.IoT.Records;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Implements a NDEF text record.
    /// </summary>
    public sealed partial class NdefTextRecord : NdefWellKnownRecord, ITextRecord
    {
        /// <summary>
        /// The text encoding
        /// </summary>
        public enum TextEncoding
        {
            /// <summary>
            /// UTF8 encoding.
            /// </summary>
            UTF8,

            /// <summary>
            /// UTF16 encoding.
            /// </summary>
            UTF16
        }

        private readonly TextEncoding _encoding;
        private string _language;
        private string _text;

        /// <summary>
        /// The low six bits of the status byte hold the language code length, from 0 to 63.
        /// </summary>
        private static byte LanguageCodeLengthMask = 0x3F;
        /// <summary>
        /// The top bit of the status byte selects the encoding: 0 is UTF-8, 1 is UTF-16.
        /// </summary>
        private static byte StatusEncodingMask = 0x80;

        /// <summary>
        /// Gets the encoding.
        /// </summary>
        public TextEncoding Encoding => _encoding;

        /// <summary>
        /// Gets the language.
        /// </summary>
        public string Language
        {
            get { return _language; }
            private set { _language = value; }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text
        {
            get { return _text; }
            private set { _text = value; }
        }

        /// <summary>
        /// Any value other than UTF8 maps to UTF16.
        /// </summary>
        DallaRia.IoT.EncodingType ITextRecord.Encoding => Encoding == TextEncoding.UTF8 ? DallaRia.IoT.EncodingType.UTF8 : DallaRia.IoT.EncodingType.UTF16;

        internal override string GetContent()
        {
            return Text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NdefTextRecord"/> class.
        /// </summary>
        /// <param name="textRecord">The text record.</param>
        public NdefTextRecord(ITextRecord textRecord)
            : this(textRecord.Text, textRecord.Language, textRecord.Encoding == IoT.EncodingType.UTF8 ? TextEncoding.UTF8 : TextEncoding.UTF16)
        {
        }

        /// <summary>
        /// "T" is the NFC Forum well-known type name for Text records.
        /// </summary>
        internal NdefTextRecord(byte[] payload)
            : base(WellKnownTypes.TextType)
        {
            int languageCodeLength;
            int offset;

            // At least the status byte is required, so an empty payload is rejected.
            if (payload == null || payload.Length == 0)
            {
                throw new ArgumentException(Strings.InvalidTextPayloadFormat);
            }

            // The payload layout is [status][language code][text].
            _encoding = GetTextEncoding(payload[0]);

            languageCodeLength = GetLanguageCodeLength(payload[0]);

            Language = System.Text.Encoding.UTF8.GetString(PrimitiveHelper.Subbyte(payload, 1, languageCodeLength));

            // The text starts after the status byte and the language code. Status 0x02 followed by
            // "en" puts the text at offset 3.
            offset = languageCodeLength + 1;

            Text = GetText(PrimitiveHelper.Subbyte(payload, offset, payload.Length - offset));
        }

        private TextEncoding GetTextEncoding(byte status)
        {
            // Bit 7 shifts down to 0 or 1, matching the enum order UTF8 = 0, UTF16 = 1. Reordering
            // the enum would break decoding.
            return (TextEncoding)((StatusEncodingMask & status) >> 7);
        }

        private int GetLanguageCodeLength(byte status)
        {
            return (LanguageCodeLengthMask & status);
        }

        private string GetText(byte[] payload)
        {
            switch (Encoding)
            {
                case TextEncoding.UTF8:
                    return System.Text.Encoding.UTF8.GetString(payload);
                case TextEncoding.UTF16:
                    // Encoding.Unicode is UTF-16 little-endian.
                    return System.Text.Encoding.Unicode.GetString(payload);
                default:
                    throw new InvalidOperationException(string.Format(Strings.InvalidTextEncoding, Encoding));
            }
        }

        internal override byte[] EncodeBytes()
        {
            var data = new List<byte>();

            byte status = 0;

            if (Encoding == TextEncoding.UTF16)
            {
                status |= StatusEncodingMask;
            }

            if (!string.IsNullOrEmpty(Language))
            {
                // The language length is ORed into the low bits, so it must fit the six-bit field
                // (at most 63). A larger value would spill into the encoding bit.
                status |= (byte)Language.Length;

                data.Add(status);

                data.AddRange(System.Text.Encoding.UTF8.GetBytes(Language));
            }
            else
            {
                // With no language, the length field stays 0 and the text follows the status byte
                // directly.
                data.Add(status);
            }

            switch (Encoding)
            {
                case TextEncoding.UTF8:
                    data.AddRange(System.Text.Encoding.UTF8.GetBytes(Text));
                    break;
                // Any encoding other than UTF-8 is written as UTF-16 little-endian.
                default:
                    data.AddRange(System.Text.Encoding.Unicode.GetBytes(Text));
                    break;
            }

            // Payload is rebuilt on every call before the base encoding runs, so Equals and
            // GetHashCode reflect the current Text, Language and Encoding.
            Payload = data.ToArray();

            return base.EncodeBytes();
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"></see> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified object is equal; otherwise <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!Equality.Type(this, obj))
            {
                return false;
            }

            var other = (NdefTextRecord)obj;

            // Two text records are equal when their encoded bytes match element by element.
            return Equality.Enumerable(EncodeBytes(), other.EncodeBytes());
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override int GetHashCode()
        {
            var bytes = EncodeBytes();

            return bytes == null ? base.GetHashCode() : StructuralComparisons.StructuralEqualityComparer.GetHashCode(bytes);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(Strings.NdefTextRecordToString, Text, Language, Encoding);
        }
    }
}
