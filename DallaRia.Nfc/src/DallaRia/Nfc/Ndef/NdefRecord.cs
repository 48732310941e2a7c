using System;
using System.Collections.Generic;
using System.Text;
using DallaRia.Common;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Base of the NDEF records. A record is a header byte (the MB, ME, CF, SR and IL flags and the
    /// 3-bit TNF), the type length, the payload length (one byte when SR is set, else four
    /// big-endian bytes), the id length when IL is set, then the type, the id and the payload.
    /// </summary>
    public abstract class NdefRecord : BaseObject
    {
        private const byte MessageBeginFlag = 0x80;
        private const byte MessageEndFlag = 0x40;
        private const byte ChunkFlag = 0x20;
        private const byte ShortRecordFlag = 0x10;
        private const byte IdLengthFlag = 0x08;
        private const byte TnfMask = 0x07;

        protected NdefRecord()
        {
        }

        protected NdefRecord(string type)
        {
            Type = Encoding.ASCII.GetBytes(type);
        }

        /// <summary>
        /// Gets the type name format, which tells how Type is to be read.
        /// </summary>
        public abstract TypeNameFormat Tnf { get; }

        public byte[] Type { get; protected set; }

        public byte[] Payload { get; protected set; }

        /// <summary>
        /// The record as a message of its own (MB and ME set), with no id; the payload length takes
        /// one byte up to 255 and four bytes above.
        /// </summary>
        internal virtual byte[] EncodeBytes()
        {
            byte[] type = Type ?? new byte[0];
            byte[] payload = Payload ?? new byte[0];
            if (type.Length > byte.MaxValue)
                throw new InvalidOperationException(string.Format("{0} is too long", nameof(Type)));

            bool shortRecord = payload.Length <= byte.MaxValue;
            var bytes = new List<byte>
            {
                (byte)(MessageBeginFlag | MessageEndFlag | (shortRecord ? ShortRecordFlag : 0) | ((byte)Tnf & TnfMask)),
                (byte)type.Length
            };
            if (shortRecord)
                bytes.Add((byte)payload.Length);
            else
                bytes.AddRange(NetworkBitConveter.GetBytes(payload.Length));
            bytes.AddRange(type);
            bytes.AddRange(payload);
            return bytes.ToArray();
        }

        /// <summary>
        /// Reads one record and hands its type, id and payload to the record class of its TNF:
        /// well-known, MIME and external records. Chunked records and the other TNFs are not
        /// supported, and bytes that end before the lengths say throw ArgumentException.
        /// </summary>
        internal static NdefRecord DecodeBytes(byte[] data)
        {
            int offset = 0;

            byte[] Take(int count)
            {
                if (data == null || count < 0 || offset + count > data.Length)
                    throw new ArgumentException("The NDEF record ends before its lengths say.", nameof(data));
                byte[] part = data.Subbyte(offset, count);
                offset += count;
                return part;
            }

            byte header = Take(1)[0];
            if ((header & ChunkFlag) != 0)
                throw new NotSupportedException("Chunked NDEF records are not supported");

            int typeLength = Take(1)[0];
            int payloadLength = (header & ShortRecordFlag) != 0 ? Take(1)[0] : (int)NetworkBitConveter.ToUInt32(Take(4), 0);
            int idLength = (header & IdLengthFlag) != 0 ? Take(1)[0] : 0;
            byte[] type = Take(typeLength);
            byte[] id = Take(idLength);
            byte[] payload = Take(payloadLength);

            var tnf = (TypeNameFormat)(header & TnfMask);
            switch (tnf)
            {
                case TypeNameFormat.WellKnown:
                    return NdefWellKnownRecord.ParseRecord(type, id, payload);

                case TypeNameFormat.MimeMedia:
                    return NdefMimeRecord.ParseMimeRecord(id, type, payload);

                case TypeNameFormat.ExternalType:
                    return NdefExternalRecord.FromRawRecord(id, type, payload);

                default:
                    throw new NotSupportedException(string.Format("Type name format '{0}' not supported", tnf));
            }
        }

        /// <summary>
        /// The record's content as text: here its payload read as UTF-8.
        /// </summary>
        internal virtual string GetContent()
        {
            return Payload == null ? null : Encoding.UTF8.GetString(Payload);
        }

        /// <summary>
        /// The URI the record holds, or null for records that hold none.
        /// </summary>
        internal virtual string GetUriText()
        {
            return null;
        }
    }
}
