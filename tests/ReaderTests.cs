/*
 * Exercises the NFC layer without real hardware. It covers the device manager's licence gate, how
 * answer-to-reset bytes map to a tag technology and card name, and the errors raised when no
 * service manager or card is present. The NDEF tag driver's page writes are observed through an
 * in-memory Device subclass that logs each write instead of talking to a reader.
 */
using System;
using System.Collections.Generic;
using DallaRia.Common.Errors;
using DallaRia.Common.Licensing;
using DallaRia.Nfc;
using DallaRia.Nfc.Devices;
using DallaRia.Nfc.Devices.PCSC;
using DallaRia.Nfc.TagTech;
using PCSC;
using Xunit;

namespace DallaRia.Tests
{
    public class ReaderTests
    {
        /// <summary>
        /// Reference answer-to-reset bytes for an Ultralight card; tests clone the array before
        /// changing a byte so this shared array stays intact for every other assertion.
        /// </summary>
        private static readonly byte[] Ultralight = { 0x3B, 0x8F, 0x80, 0x01, 0x80, 0x4F, 0x0C, 0xA0, 0x00, 0x00, 0x03, 0x06, 0x03, 0x00, 0x03, 0x00, 0x00, 0x00, 0x00, 0x68 };

        [Fact]
        public void DeviceManagerStartsBehindTheLicenceCheck()
        {
            // The licence failure is raised by DeviceManager's static initialiser, so the runtime
            // wraps it in TypeInitializationException and the LicenseException is the inner
            // exception.
            var ex = Assert.Throws<TypeInitializationException>(() => DeviceManager.Instance.GetDevices());
            Assert.IsType<LicenseException>(ex.InnerException);
        }

        [Fact]
        public void AtrReading()
        {
            var ultralight = new ATR(Ultralight);
            Assert.Equal((TagTechnology.Type2, CardName.MifareUltralight), (ultralight.TagTechnology, ultralight.CardName));
            // Only the byte at index 14 differs from the Ultralight bytes, and that single change
            // switches the result to Mifare Standard 1K.
            var classic = (byte[])Ultralight.Clone();
            classic[14] = 0x01;
            Assert.Equal((TagTechnology.Mifare, CardName.MifareStandard1K), (new ATR(classic).TagTechnology, new ATR(classic).CardName));
            var unknown = new ATR(new byte[] { 0x3B, 0x80, 0x80, 0x01, 0x01 });
            Assert.Equal((TagTechnology.Unknown, CardName.Unknown), (unknown.TagTechnology, unknown.CardName));
            // A null byte array must not throw; it yields an unknown card name.
            Assert.Equal(CardName.Unknown, new ATR(null).CardName);

            // ToString renders bytes as space-separated uppercase hex, so the first four bytes
            // take exactly eleven characters.
            Assert.Equal("3B 8F 80 01", ultralight.ToString().Substring(0, 11));
            // Equality and hash code compare byte contents rather than array references, since
            // each side gets its own cloned array.
            Assert.Equal(ultralight, new ATR((byte[])Ultralight.Clone()));
            Assert.Equal(ultralight.GetHashCode(), new ATR((byte[])Ultralight.Clone()).GetHashCode());
            Assert.NotEqual(ultralight, new ATR(classic));
        }

        [Fact]
        public void StoppingTheCertificateServiceFailsWithoutAServiceManager()
        {
            var ex = Assert.Throws<AppException>(() => NfcHelper.StopCertPropSvc());
            Assert.Contains("CertPropSvc", ex.Caption);
        }

        [Fact]
        public void ConnectingWithoutACard()
        {
            using (var reader = new SCardReader(new SCardContext()))
            {
                var ex = Assert.Throws<NfcException>(() => CardReaderCommands.ConnectExclusive(reader, "reader"));
                Assert.Equal(AppMessages.PCSC_General_NoCard, ex.Message);
                // Assert.Throws matches the exact type, so the shared connect must raise a plain
                // Exception, not NfcException or another subclass.
                Assert.Throws<Exception>(() => CardReaderCommands.ConnectShared(reader, "reader"));
            }
        }

        [Fact]
        public void TagDriverWritesPagesFromTheDataArea()
        {
            var device = new PageRecorder();
            var tag = new NdefTag(device, new TagInformation(new byte[] { 4 }, new ATR(Ultralight)));
            // Six bytes are split into four-byte pages starting at page 4, with the last page
            // padded with zeros: 01 02 03 04 goes to page 4 and 05 06 00 00 to page 5.
            tag.WriteBlock(new byte[] { 1, 2, 3, 4, 5, 6 });
            // Formatting then writes a single four-byte page at page 4; Writes keeps call order,
            // so this entry comes after the two data pages.
            tag.FormatCore();
            Assert.Equal(new[] { "4:01020304", "5:05060000", "4:0300FE00" }, device.Writes);
            Assert.Equal(TagTechnology.Type2, tag.Technology);
        }

        /// <summary>
        /// Fake device that reports itself open, returns zeroed 16-byte reads and records every
        /// page write, so the tag driver can run without a reader.
        /// </summary>
        private sealed class PageRecorder : Device
        {
            public readonly List<string> Writes = new List<string>();

            public PageRecorder() : base("recorder", "1") { }

            public override DeviceType DeviceType => DeviceType.Acr122;
            public override Manufacturer Manufacturer => Manufacturer.Acs;
            public override int ReadBlockSize => 16;
            internal override string Model => "recorder";
            internal override bool IsOpen => true;
            public override bool HasTagBuzzer => false;
            internal override void OpenConnection() { }
            internal override void CloseConnection() { }
            public override void Dispose() { }
            public override void StartListenTags() { }
            public override void StopListenTags() { }
            public override bool IsListenTags() => false;
            public override TagInformation[] GetTags() => new TagInformation[0];
            internal override byte[] ReadBlock(int page) => new byte[16];
            /// <summary>
            /// Each write is logged as page:hex; for example, page 4 with bytes 1, 2, 3, 4 becomes
            /// 4:01020304 once BitConverter's dashes are removed.
            /// </summary>
            internal override void WriteBlock(int page, byte[] buffer) => Writes.Add(page + ":" + BitConverter.ToString(buffer).Replace("-", ""));
        }
    }
}
