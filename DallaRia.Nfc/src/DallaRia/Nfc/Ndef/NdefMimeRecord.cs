using System;
using System.Collections;
using System.Linq;
using System.Text;

using DallaRia.Common;
using DallaRia.Nfc.Resources;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Implements a NDEF Mime record. A Mime record defines a mime type, such as "text/plain", "audio/mp3", etc.
    /// </summary>
    public class NdefMimeRecord : NdefRecord
    {
        /// <summary>
        /// Gets the MIME type format.
        /// </summary>
        public override TypeNameFormat Tnf => TypeNameFormat.MimeMedia;

        internal NdefMimeRecord(string type)
            : base(type)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NdefMimeRecord"/> class.
        /// </summary>
        /// <param name="type">MIME type, such as "text/plain", "audio/mp3", etc.</param>
        /// <param name="payload">The payload.</param>
        public NdefMimeRecord(string type, byte[] payload = null)
        {
            // The MIME type is stored as UTF-8 bytes in the base Type, and the Type property
            // decodes it back.
            base.Type = Encoding.UTF8.GetBytes(type);
            Payload = payload;
        }

        /// <summary>
        /// The type bytes hold the MIME type, read as ASCII; the record's identifier plays no part. A
        /// vCard type gets its own class. Anything else becomes a plain NdefMimeRecord that keeps
        /// the original casing.
        /// </summary>
        internal static NdefMimeRecord ParseMimeRecord(byte[] identifier, byte[] type, byte[] payload)
        {
            if (type == null || type.Length == 0)
            {
                throw new ArgumentException(Strings.IdentifierRequired);
            }

            var mimeType = Encoding.ASCII.GetString(type);

            switch (mimeType.ToLower())
            {
                // The switch value is lowercased, so NdefVcardRecord.MimeType must be lowercase
                // for this case to ever match.
                case NdefVcardRecord.MimeType:
                    return new NdefVcardRecord(payload);
            }

            return new NdefMimeRecord(mimeType, payload);
        }

        /// <summary>Gets the MIME type.</summary>
        /// <value>The MIME type.</value>
        public virtual string Type => Encoding.UTF8.GetString(base.Type);

        /// <summary>Determines whether the specified object is equal to this instance.</summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified object is equal; otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (!Equality.Type(this, obj))
            {
                return false;
            }

            var other = obj as NdefMimeRecord;

            // Equality is by encoded bytes, so the MIME type and the payload are both compared.
            return Equality.Enumerable(EncodeBytes(), other?.EncodeBytes());
        }

        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>A hash code for the current <see cref="object" />.</returns>
        public override int GetHashCode()
        {
            var bytes = EncodeBytes();

            return bytes == null ? base.GetHashCode() : StructuralComparisons.StructuralEqualityComparer.GetHashCode(bytes);
        }

        /// <summary>Returns a <see cref="string" /> that represents this instance.</summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return $"Mime:{Type}, Payload:{Payload}";
        }
    }
}
