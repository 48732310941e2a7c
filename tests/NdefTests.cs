/*
 * Checks the NFC NDEF record classes against exact byte layouts: each record type is encoded,
 * compared with hand-written bytes where the layout matters, and decoded back through
 * NdefRecord.DecodeBytes, which picks the record class from the header and type. RoundTrip drives
 * that encode-then-decode path and fails unless the decoded record has the expected class.
 * Malformed or unsupported headers go straight to DecodeBytes to pin down which cases raise
 * ArgumentException and which NotSupportedException. The last facts cover conversion from the
 * DallaRia.IoT records, the TLV blocks written into tag memory, and chip and maker names.
 */
using System;
using System.Linq;
using System.Text;
using DallaRia.Common;
using DallaRia.IoT;
using DallaRia.IoT.Records;
using DallaRia.Nfc;
using DallaRia.Nfc.Ndef;
using Xunit;

namespace DallaRia.Tests
{
    public class NdefTests
    {
        /// <summary>
        /// Decoding picks the class from the bytes alone, so IsType also proves the header and type
        /// field select the intended class, not just that the bytes survive.
        /// </summary>
        private static T RoundTrip<T>(NdefRecord record) where T : NdefRecord
        {
            return Assert.IsType<T>(NdefRecord.DecodeBytes(record.EncodeBytes()));
        }

        [Fact]
        public void TextRecords()
        {
            // Header D1 is message begin, message end and short record with TNF 1 (well-known);
            // then type length 1, payload length 5 and type T (0x54). The payload's status byte 02
            // means UTF-8 with a two-byte language code, followed by en and Hi, so 1 + 2 + 2 = 5.
            var hi = new NdefTextRecord("Hi", "en", NdefTextRecord.TextEncoding.UTF8);
            Assert.Equal("D1 01 05 54 02 65 6E 48 69", hi.EncodeBytes().ToHexString(true));
            Assert.Equal(hi, RoundTrip<NdefTextRecord>(hi));
            Assert.Equal(hi.GetHashCode(), RoundTrip<NdefTextRecord>(hi).GetHashCode());

            // Status 0x80 sets the UTF-16 bit with a language length of zero; the four characters
            // take eight bytes, so the payload length is 9, and G and r appear little-endian with
            // no byte order mark. A null language reads back as the empty string.
            var utf16 = new NdefTextRecord("Grüß", null, NdefTextRecord.TextEncoding.UTF16);
            Assert.Equal("D1 01 09 54 80 47 00 72 00", utf16.EncodeBytes().ToHexString(true).Substring(0, 26));
            var back = RoundTrip<NdefTextRecord>(utf16);
            Assert.Equal(("Grüß", "", NdefTextRecord.TextEncoding.UTF16), (back.Text, back.Language, back.Encoding));

            // A text record whose payload length is zero has no status byte, and DecodeBytes
            // refuses it with ArgumentException.
            Assert.Throws<ArgumentException>(() => NdefRecord.DecodeBytes(new byte[] { 0xD1, 0x01, 0x00, 0x54 }));
        }

        [Fact]
        public void UriPrefixTable()
        {
            var web = new NdefUriRecord(new Uri("http://www.example.org/a"));
            Assert.Equal(new byte[] { 0x01 }.Concat(Encoding.UTF8.GetBytes("example.org/a")), web.EncodeBytes().Skip(4));
            Assert.Equal("http://www.example.org/a", RoundTrip<NdefUriRecord>(web).ToString());
            // tel: has code 05, and a scheme with no table entry such as geo gets code 00 with the
            // full URI following.
            Assert.Equal(new byte[] { 0x05, (byte)'1' }, new NdefUriRecord(new Uri("tel:1")).EncodeBytes().Skip(4));
            Assert.Equal(0x00, new NdefUriRecord(new Uri("geo:1,2")).EncodeBytes()[4]);

            // mailto and sms URIs are written as plain URI records but decode to the email and SMS
            // classes; prefix code 0x24 lies past the defined table and is refused with
            // ArgumentException.
            Assert.Equal("mailto:a@b.c", RoundTrip<NdefEmailRecord>(new NdefUriRecord(new Uri("mailto:a@b.c"))).To);
            Assert.Equal("12", RoundTrip<NdefSmsRecord>(new NdefUriRecord(new Uri("sms:12"))).Number);
            Assert.Throws<ArgumentException>(() => NdefRecord.DecodeBytes(new byte[] { 0xD1, 0x01, 0x02, 0x55, 0x24, 0x61 }));
        }

        [Fact]
        public void EmailAndSmsRecords()
        {
            // Conversion to and from the plain IoT records keeps To, Subject and Body; a null
            // subject stays null, and & and = inside subject and body survive the round trip
            // instead of being read as query separators.
            var email = NdefEmailRecord.FromEmailRecord(new EmailRecord("mailto:a@b.c", "Hi there", "Yo"));
            Assert.Equal(("mailto:a@b.c", "Hi there", "Yo"), (email.To, email.Subject, email.Body));
            Assert.Equal("To: mailto:a@b.c, Subject: Hi there, Body: Yo", email.ToString());
            var plain = email.ToEmailRecord();
            Assert.Equal(("mailto:a@b.c", "Hi there", "Yo"), (plain.To, plain.Subject, plain.Body));
            Assert.Null(NdefEmailRecord.FromEmailRecord(new EmailRecord("mailto:a@b.c", null, "Yo")).Subject);
            var escaped = RoundTrip<NdefEmailRecord>(NdefEmailRecord.FromEmailRecord(new EmailRecord("mailto:a@b.c", "Tom & Jerry", "x=1&y=2")));
            Assert.Equal(("Tom & Jerry", "x=1&y=2"), (escaped.Subject, escaped.Body));

            // SMS records follow the same pattern, with Number as the target and ToString in the
            // To, Body form.
            var sms = NdefSmsRecord.FromSmsRecord(new SmsRecord("12345", "Hi"));
            Assert.Equal(("12345", "Hi", "To: 12345, Body: Hi"), (sms.Number, sms.Body, sms.ToString()));
            var smsBack = RoundTrip<NdefSmsRecord>(sms).ToSmsRecord();
            Assert.Equal(("12345", "Hi"), (smsBack.Number, smsBack.Body));
        }

        [Fact]
        public void MimeVcardAndAndroidRecords()
        {
            // D2 is a short record with TNF 2 (media type). A round-tripped record equals the
            // original and shares its hash code, and ParseMimeRecord builds a record from the type
            // bytes alone with null header and payload.
            var mime = new NdefMimeRecord("text/plain", Encoding.UTF8.GetBytes("hello"));
            Assert.Equal(0xD2, mime.EncodeBytes()[0]);
            Assert.Equal(mime, RoundTrip<NdefMimeRecord>(mime));
            Assert.Equal("text/plain", RoundTrip<NdefMimeRecord>(mime).Type);
            Assert.Equal(mime.GetHashCode(), RoundTrip<NdefMimeRecord>(mime).GetHashCode());
            Assert.Equal("text/plain", NdefMimeRecord.ParseMimeRecord(null, Encoding.ASCII.GetBytes("text/plain"), null).Type);

            // The media type text/VCard, in mixed case, still decodes to NdefVcardRecord with the
            // payload bytes unchanged.
            var card = Encoding.UTF8.GetBytes("BEGIN:VCARD\r\nEND:VCARD\r\n");
            Assert.Equal(card, RoundTrip<NdefVcardRecord>(new NdefMimeRecord("text/VCard", card)).Payload);

            // D4 is TNF 4 (external type); the Android application record uses the external type
            // android.com:pkg with the package name as payload, and FromRawRecord maps that type
            // to NdefAndroidApplicationRecord. An external record of another type raises
            // NotSupportedException.
            var app = new NdefAndroidApplicationRecord("com.example.app");
            Assert.Equal(0xD4, app.EncodeBytes()[0]);
            Assert.Equal("com.example.app", RoundTrip<NdefAndroidApplicationRecord>(app).Package);
            var aar = NdefExternalRecord.FromRawRecord(null, Encoding.ASCII.GetBytes("android.com:pkg"), Encoding.UTF8.GetBytes("com.example.app"));
            Assert.Equal("com.example.app", Assert.IsType<NdefAndroidApplicationRecord>(aar).Package);
            Assert.Equal("com.example.app", app.ToAndroidApplicationRecord().Package);
            Assert.Throws<NotSupportedException>(() => NdefRecord.DecodeBytes(new byte[] { 0xD4, 0x03, 0x00, 0x61, 0x3A, 0x62 }));
        }

        [Fact]
        public void RecordLayoutRules()
        {
            // Without the SR flag (C2 instead of D2) the payload length takes four bytes, so 300,
            // too large for one byte, is written as 00 00 01 2C.
            var large = new NdefMimeRecord("a/b", new byte[300]);
            Assert.Equal(new byte[] { 0xC2, 0x03, 0x00, 0x00, 0x01, 0x2C }, large.EncodeBytes().Take(6));
            Assert.Equal(300, RoundTrip<NdefMimeRecord>(large).Payload.Length);
            // D9 adds the IL flag, so an ID length byte follows the payload length and the ID
            // bytes come after the type; the decoder steps over them and still reads the text
            // record.
            var withId = NdefRecord.DecodeBytes(new byte[] { 0xD9, 0x01, 0x03, 0x02, 0x54, 0x69, 0x64, 0x00, 0x48, 0x69 });
            Assert.Equal("Hi", Assert.IsType<NdefTextRecord>(withId).Text);
            // F1 sets the chunk flag, D3 is TNF 3 (absolute URI) and the last case is a well-known
            // type with no record class, all NotSupportedException, while a declared payload
            // length of 5 with one byte present is ArgumentException.
            Assert.Throws<NotSupportedException>(() => NdefRecord.DecodeBytes(new byte[] { 0xF1, 0x01, 0x01, 0x54, 0x00 }));
            Assert.Throws<NotSupportedException>(() => NdefRecord.DecodeBytes(new byte[] { 0xD3, 0x01, 0x00, 0x75 }));
            Assert.Throws<ArgumentException>(() => NdefRecord.DecodeBytes(new byte[] { 0xD1, 0x01, 0x05, 0x54, 0x00 }));
            Assert.Throws<NotSupportedException>(() => NdefRecord.DecodeBytes(new byte[] { 0xD1, 0x02, 0x00, 0x53, 0x70 }));
        }

        [Fact]
        public void RecordsFromIoTRecords()
        {
            // Built from IoT records, the NDEF classes keep text, language and encoding, the
            // ITextRecord view maps the encoding back to EncodingType, and the UriRecord string
            // becomes a Uri.
            var text = new NdefTextRecord(new TextRecord("Bok", "hr", EncodingType.UTF16));
            Assert.Equal(("Bok", "hr", NdefTextRecord.TextEncoding.UTF16), (text.Text, text.Language, text.Encoding));
            Assert.Equal(EncodingType.UTF16, ((ITextRecord)text).Encoding);
            Assert.Equal(new Uri("tel:42"), new NdefUriRecord(new UriRecord("tel:42")).Uri);
        }

        [Fact]
        public void TagMemoryBlocks()
        {
            // Tag memory TLV blocks: tag 03 for an NDEF message with a one-byte length, and for a
            // long value such as 300 bytes the marker FF plus a two-byte big-endian length, 01 2C.
            // The terminator is the single byte FE, and lock control is tag 01.
            Assert.Equal(new byte[] { 0x03, 0x02, 0xAA, 0xBB }, new RawNdefRecord(RawNdefRecord.RecordFormat.NdefMessage, new byte[] { 0xAA, 0xBB }).Serialize());
            Assert.Equal(new byte[] { 0x03, 0xFF, 0x01, 0x2C }, new RawNdefRecord(RawNdefRecord.RecordFormat.NdefMessage, new byte[300]).Serialize().Take(4));
            Assert.Equal(new byte[] { 0xFE }, RawNdefRecord.TerminatorRecord.Serialize());
            Assert.Equal(new byte[] { 0x01, 0x03, 1, 2, 3 }, new RawNdefRecord(RawNdefRecord.RecordFormat.LockControl, new byte[] { 1, 2, 3 }).Serialize());
            // Length checks happen in Serialize, not at construction: a two-byte memory control
            // value and a 65535-byte proprietary value throw InvalidOperationException. Two
            // records with the same format and bytes compare equal.
            Assert.Throws<InvalidOperationException>(() => new RawNdefRecord(RawNdefRecord.RecordFormat.MemoryControl, new byte[2]).Serialize());
            Assert.Throws<InvalidOperationException>(() => new RawNdefRecord(RawNdefRecord.RecordFormat.Proprietary, new byte[ushort.MaxValue]).Serialize());
            Assert.Equal(new RawNdefRecord(RawNdefRecord.RecordFormat.NdefMessage, new byte[] { 1 }), new RawNdefRecord(RawNdefRecord.RecordFormat.NdefMessage, new byte[] { 1 }));
        }

        [Fact]
        public void ChipAndManufacturerNames()
        {
            // Chip and maker names come from the enums' description attributes with or without
            // localization, and Unknown resolves to its own name.
            Assert.Equal("NXP NTAG213", ChipType.NTAG213.GetDescription(false));
            Assert.Equal("NXP NTAG213", ChipType.NTAG213.GetDescription());
            Assert.Equal("Unknown", ChipType.Unknown.GetDescription(false));
            Assert.Equal("Advanced Card Systems", EnumHelper.GetDescription(Manufacturer.Acs, false));
            Assert.Equal("Unknown", EnumHelper.GetDescription(Manufacturer.Unknown, false));
        }
    }
}
