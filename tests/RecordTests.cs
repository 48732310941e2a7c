/*
 * Checks how NDEF record types are built from plain text, JSON and constructors, and how the
 * contact record reads, edits and writes vCard 3.0 text. The contact tests share one vCard string
 * covering names, typed emails, phones, websites and addresses, plus an escaped note. The export
 * test writes that card to a temporary file and parses the result back to confirm the fields
 * survive the round trip in both comma modes.
 */
using System;
using System.IO;
using DallaRia.IoT;
using DallaRia.IoT.Records;
using Xunit;
using Record = DallaRia.IoT.Records.Record;

namespace DallaRia.Tests
{
    public class RecordTests
    {
        [Fact]
        public void RecordFromText()
        {
            // Text with an https or ftp scheme becomes a WebsiteRecord that keeps the URL
            // unchanged.
            Assert.Equal("https://example.org/a", Assert.IsType<WebsiteRecord>(Record.FromText("https://example.org/a")).Url);
            Assert.IsType<WebsiteRecord>(Record.FromText("ftp://files.example.org"));
            // Other schemes, such as tel, fall back to a generic UriRecord.
            Assert.Equal("tel:123", Assert.IsType<UriRecord>(Record.FromText("tel:123")).UriString);
            // A host ending in a dot is not treated as a website, so it stays a UriRecord.
            Assert.IsType<UriRecord>(Record.FromText("https://example.org."));
            // Text that is not a URI is wrapped so AsText returns it verbatim, while empty input
            // throws instead.
            Assert.Equal("hello", Record.FromText("hello").AsText());
            Assert.Throws<ArgumentException>(() => Record.FromText(""));
        }

        [Fact]
        public void RecordFromJson()
        {
            // JSON properties map by name, and the encoding enum is read from its name string.
            var text = Record.FromJson<TextRecord>("{\"Text\":\"hi\",\"Language\":\"en\",\"Encoding\":\"UTF16\"}");
            Assert.Equal("hi", text.Text);
            Assert.Equal("en", text.Language);
            Assert.Equal(EncodingType.UTF16, text.Encoding);
            // Whitespace-only JSON gives null rather than an exception.
            Assert.Null(Record.FromJson<TextRecord>(" "));
        }

        [Fact]
        public void OtherRecords()
        {
            // Fields are emitted as a To line and a Subject line, then a blank line and the body,
            // all joined with a bare newline.
            Assert.Equal("To: a@b.c\nSubject: Hi\n\nBody", new EmailRecord("a@b.c", "Hi", "Body").ToString());
            // A blank address and a null body drop their lines, leaving only the subject.
            Assert.Equal("Subject: Hi", new EmailRecord(" ", "Hi", null).ToString());
            // The store URL is built by appending the package name as the id query parameter.
            Assert.Equal("http://play.google.com/store/apps/details?id=com.example.app", new AndroidApplicationRecord("com.example.app").StoreUrl);
            var copy = TextRecord.FromITextRecord(new TextRecord("t", "fr", EncodingType.UTF16));
            Assert.Equal(("t", "fr", EncodingType.UTF16), (copy.Text, copy.Language, copy.Encoding));
            // The initializer runs after the constructor, so the mailto value is replaced and Uri
            // follows the new string.
            var uri = new UriRecord("mailto:a@b.c") { UriString = "https://example.org/x" };
            Assert.Equal("https://example.org/x", uri.Uri.AbsoluteUri);
            // Clearing the string also clears the parsed Uri.
            uri.UriString = null;
            Assert.Null(uri.Uri);
            // The constructor validates its argument, so text that is not a URI is rejected.
            Assert.Throws<ArgumentException>(() => new UriRecord("not a uri"));
            var sms = new SmsRecord("+100", "Hi");
            Assert.Equal(("+100", "Hi"), (sms.Number, sms.Body));
        }
    }

    public class ContactRecordTests
    {
        /// <summary>
        /// Lines end with CRLF, and the doubled backslash in the source puts a vCard-escaped comma
        /// in NOTE, which parsing must turn back into a plain comma.
        /// </summary>
        private const string Card =
            "BEGIN:VCARD\r\nVERSION:3.0\r\nUID:card-1\r\nN:Doe;Jane;;Dr.;Jr.\r\nFN:Dr. Jane Doe\r\nORG:Acme\r\nROLE:Engineer\r\nTITLE:Lead\r\n" +
            "BDAY:1980-02-03\r\nEMAIL;TYPE=INTERNET,PREF:jane@acme.example\r\nEMAIL;TYPE=INTERNET:jd@home.example\r\n" +
            "TEL;TYPE=HOME:111\r\nTEL;TYPE=CELL:222\r\nTEL;TYPE=WORK:333\r\nTEL;TYPE=FAX:444\r\n" +
            "URL;TYPE=HOME:https://jane.example\r\nURL;TYPE=WORK:https://acme.example\r\n" +
            "ADR;TYPE=HOME:;;1 Home St;Hometown;HR;1000;Homeland\r\nADR;TYPE=WORK:;;2 Work Rd;Worktown;WR;2000;Workland\r\n" +
            "NOTE:Met at a fair\\, 2020\r\nEND:VCARD\r\n";

        [Fact]
        public void ReadsAVCard()
        {
            var c = new ContactRecord(Card);
            Assert.Equal("card-1", c.UniqueId);
            // N holds family;given;additional;prefix;suffix, so the empty third part is skipped
            // and the prefix and suffix come from the fourth and fifth parts.
            Assert.Equal(("Dr.", "Jane", "Doe", "Jr."), (c.NamePrefix, c.FirstName, c.LastName, c.NameSuffix));
            Assert.Equal(("Dr. Jane Doe", "Acme", "Engineer", "Lead"), (c.FormattedName, c.Organization, c.Role, c.Title));
            Assert.Equal("1980-02-03", c.BirthDate);
            // The EMAIL entry flagged PREF feeds EmailPreferred, and the unflagged one feeds
            // Email.
            Assert.Equal(("jane@acme.example", "jd@home.example"), (c.EmailPreferred, c.Email));
            Assert.Equal(("111", "222", "333", "444"), (c.PhoneHome, c.PhoneCell, c.PhoneWork, c.FaxWork));
            // No TEL entry carries a VOICE type, so this property stays null.
            Assert.Null(c.PhoneVoice);
            Assert.Equal(("https://jane.example", "https://acme.example"), (c.WebsitePersonal, c.WebsiteWork));
            // ADR parts are pobox;extended;street;city;region;postal code;country, and the first
            // two are empty here.
            Assert.Equal(("1 Home St", "Hometown", "HR", "1000", "Homeland"), (c.AddressHomeStreet, c.AddressHomeCity, c.AddressHomeRegion, c.AddressHomePostalCode, c.AddressHomeCountry));
            Assert.Equal(("2 Work Rd", "Worktown", "WR", "2000", "Workland"), (c.AddressWorkStreet, c.AddressWorkCity, c.AddressWorkRegion, c.AddressWorkPostalCode, c.AddressWorkCountry));
            Assert.Equal("Met at a fair, 2020", c.Note);
        }

        [Fact]
        public void SettersReplaceTheirOwnKind()
        {
            var c = new ContactRecord(Card);
            // Each setter replaces only the entry of its own type, so the other email, phone and
            // website entries keep their values.
            c.EmailPreferred = "new@acme.example";
            c.PhoneHome = "999";
            c.WebsiteWork = "https://new.example";
            c.Note = "second";
            Assert.Equal(("new@acme.example", "jd@home.example"), (c.EmailPreferred, c.Email));
            Assert.Equal(("999", "222"), (c.PhoneHome, c.PhoneCell));
            Assert.Equal(("https://jane.example", "https://new.example"), (c.WebsitePersonal, c.WebsiteWork));
            Assert.Equal("second", c.Note);

            // A contact built without text returns null for unset fields, and setting two parts of
            // the work address leaves the home address untouched.
            var empty = new ContactRecord();
            Assert.Null(empty.AddressWorkCity);
            empty.AddressWorkCity = "Split";
            empty.AddressWorkStreet = "Riva";
            Assert.Equal(("Split", "Riva"), (empty.AddressWorkCity, empty.AddressWorkStreet));
            Assert.Null(empty.AddressHomeCity);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExportParsesBack(bool ignoreCommas)
        {
            // A fresh GUID name keeps parallel runs from sharing a file, and deleting it before
            // the assertions means a failing check leaves nothing behind.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".vcf");
            new ContactRecord(Card).ExportToFile(path, ignoreCommas);
            var text = File.ReadAllText(path);
            File.Delete(path);
            // With ignoreCommas false the note keeps its escaped comma; with true that escape is
            // absent from the output.
            Assert.Equal(!ignoreCommas, text.Contains("fair\\, 2020"));
            // Parsing the exported text must recover the same fields whichever comma mode was
            // used.
            var back = new ContactRecord(text);
            Assert.Equal(("Jane", "Doe", "Acme"), (back.FirstName, back.LastName, back.Organization));
            Assert.Equal(("jane@acme.example", "jd@home.example"), (back.EmailPreferred, back.Email));
            Assert.Equal(("111", "222", "333", "444"), (back.PhoneHome, back.PhoneCell, back.PhoneWork, back.FaxWork));
            Assert.Equal(("https://jane.example", "https://acme.example"), (back.WebsitePersonal, back.WebsiteWork));
            Assert.Equal(("Hometown", "Workland"), (back.AddressHomeCity, back.AddressWorkCountry));
            Assert.Equal("1980-02-03", back.BirthDate);
            Assert.Equal("card-1", back.UniqueId);
        }
    }
}
