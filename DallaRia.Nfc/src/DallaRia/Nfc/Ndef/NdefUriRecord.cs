/*
 * Represents an NDEF URI record holding a System.Uri and converts it to and from a payload whose
 * first byte selects an abbreviation prefix from a fixed table and whose remaining bytes are the
 * UTF-8 rest of the URI. ParsePayload rebuilds the URI from a payload and returns an email, SMS or
 * plain URI record depending on the scheme. EncodeBytes shortens the URI with the first matching
 * table prefix, stores the result in Payload and hands off to the base encoder. Equality and
 * hashing both work on those encoded bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DallaRia.Common;
using DallaRia.IoT.Records;

namespace DallaRia.Nfc.Ndef
{
    public class NdefUriRecord : NdefWellKnownRecord, IUriRecord
    {
        public System.Uri Uri { get; private set; }

        /// <summary>
        /// Rejecting null here keeps Uri non-null for every instance, so the other members call
        /// Uri.ToString without checks.
        /// </summary>
        public NdefUriRecord(System.Uri uri)
            : base(WellKnownTypes.UriType)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Uri = uri;
        }

        public NdefUriRecord(IUriRecord uriRecord)
            : this(uriRecord.Uri)
        {
        }

        internal override string GetUriText()
        {
            return Uri.ToString();
        }

        internal static NdefUriRecord ParsePayload(byte[] payload)
        {
            if (payload == null)
                throw new ArgumentException();
            if (payload.Length < 1)
                throw new ArgumentException();
            // A prefix byte past the table's last entry is rejected rather than read as no prefix.
            if (payload[0] >= uriPrefixes.Length)
                throw new ArgumentException();
            var uri = new System.Uri(uriPrefixes[payload[0]] + System.Text.Encoding.UTF8.GetString(payload.Subbyte(1, payload.Length - 1)));
            // System.Uri reports Scheme in lowercase, so mailto or sms written in any case picks
            // the email or SMS subclass.
            switch (uri.Scheme)
            {
                case "mailto":
                    return new NdefEmailRecord(uri);

                case "sms":
                    return new NdefSmsRecord(uri);

                default:
                    return new NdefUriRecord(uri);
            }
        }

        internal override byte[] EncodeBytes()
        {
            List<byte> bytes;
            int i;
            int prefixIndex = 0;
            string uriString = Uri.ToString();
            for (i = 1; i < uriPrefixes.Length; i++)
            {
                var prefix = uriPrefixes[i];
                if (uriString.StartsWith(prefix))
                {
                    prefixIndex = i;
                    break;
                }
            }

            bytes = new List<byte>(36);
            bytes.Add((byte)prefixIndex);
            bytes.AddRange(Encoding.UTF8.GetBytes(uriString.Substring(uriPrefixes[prefixIndex].Length)));
            // Payload is overwritten on each call, including the calls made by Equals and
            // GetHashCode.
            Payload = bytes.ToArray();
            return base.EncodeBytes();
        }

        public override bool Equals(object obj)
        {
            if (!Equality.Type<NdefUriRecord>(this, obj))
                return false;
            var other = obj as NdefUriRecord;
            return Equality.Enumerable(EncodeBytes(), other.EncodeBytes());
        }

        public override int GetHashCode()
        {
            var bytes = EncodeBytes();
            if (bytes == null)
                return base.GetHashCode();
            unchecked
            {
                // Each byte folds in as hash*31+b with wrapping overflow: bytes {1,2} give
                // 17*31+1=528, then 528*31+2=16370.
                int hash = 17;
                foreach (var b in bytes)
                    hash = hash * 31 + b;
                return hash;
            }
        }

        public override string ToString()
        {
            return Uri.ToString();
        }

        private static readonly string[] uriPrefixes = new string[]
        {
            "", //0x00
            "http://www.", //0x01
	        "https://www.", //0x02
	        "http://", //0x03
	        "https://", //0x04
	        "tel:", //0x05
	        "mailto:", //0x06
	        "ftp://anonymous:anonymous@", //0x07
	        "ftp://ftp.", //0x08
	        "ftps://", //0x09
	        "sftp://", //0x0A
	        "smb://", //0x0B
	        "nfs://", //0x0C
	        "ftp://", //0x0D
	        "dav://", //0x0E
	        "news:", //0x0F
	        "telnet://", //0x10
	        "imap:", //0x11
	        "rtsp://", //0x12
	        "urn:", //0x13
	        "pop:", //0x14
	        "sip:", //0x15
	        "sips:", //0x16
        	"tftp:", //0x17
            "btspp://", //0x18
            "btl2cap://", //0x19
            "btgoep://", //0x1A
            "tcpobex://", //0x1B
            "irdaobex://", //0x1C
            "file://", //0x1D
            "urn:epc:id:", //0x1E
            "urn:epc:tag:", //0x1F
            "urn:epc:pat:", //0x20
            "urn:epc:raw:", //0x21
            "urn:epc:", //0x22
            "urn:nfc:" //0x23
        };
    }
}
