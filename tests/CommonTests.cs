/*
 * Exercises the DallaRia.Common helpers through xUnit facts grouped by area: licensing, XML, JSON
 * and binary serialization and cloning, zipped files, byte, time and string formatting, enum
 * descriptions, error wrapping, a ticking Listener and assembly attributes. Most facts call static
 * helpers or fresh objects and check exact outputs, so the expected strings double as worked
 * examples of each format. The licence facts go through the shared LicenseManager.Instance and
 * expect it to hold no licence, both before and after a refused Unlock. Sample is the BaseObject
 * subclass that the serialization and cloning facts build on.
 */
using System;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.IO;
using System.Reflection;
using System.Threading;
using DallaRia.Common;
using DallaRia.Common.Errors;
using DallaRia.Common.Globalization;
using DallaRia.Common.Licensing;
using DallaRia.Common.Properties;
using DallaRia.Common.Serialization;
using DallaRia.Common.Threading;
using Newtonsoft.Json;
using Xunit;

namespace DallaRia.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void UnlockRefusesEmptyAndAnyKey()
        {
            // A key of only whitespace is refused as a missing argument, while any other key that
            // fails the check is a LicenseException whose Caption begins with the resource prefix.
            // The last assert shows a refused key leaves License null, which FeaturesNeedALicence
            // relies on, since both facts use the same singleton.
            Assert.Throws<ArgumentNullException>(() => LicenseManager.Instance.Unlock(" "));
            var ex = Assert.Throws<LicenseException>(() => LicenseManager.Instance.Unlock("ANY-KEY"));
            Assert.StartsWith(Resources.LICENSEEXCEPTION_MESSAGE_PREFIX, ex.Caption);
            Assert.Null(LicenseManager.Instance.License);
        }

        [Fact]
        public void FeaturesNeedALicence()
        {
            // With no licence loaded, HasFeature throws instead of returning false, and the
            // message is the null-licence resource text; CheckHasFeature fails the same way.
            var ex = Assert.Throws<LicenseException>(() => LicenseManager.Instance.HasFeature("Nfc"));
            Assert.Equal(Resources.CANNOT_CHECK_FEATURE_LICENSE_IS_NULL, ex.Message);
            Assert.Throws<LicenseException>(() => LicenseManager.Instance.CheckHasFeature("Nfc"));
        }

        [Fact]
        public void ClassesBehindTheCheckRefuseToLoad()
        {
            // A static initializer reached while constructing Sample or calling ToJson throws
            // LicenseException, and the runtime reports that as TypeInitializationException with
            // the LicenseException as InnerException, so the test looks one level in.
            var ex = Assert.Throws<TypeInitializationException>(() => new Sample().ToJson());
            Assert.IsType<LicenseException>(ex.InnerException);
        }
    }

    /// <summary>
    /// UseSettings and Settings reach the inherited JsonSerializerSettings member so DeepCopy can
    /// check what a clone does with it, and Child lets a clone show whether nested objects are
    /// copied.
    /// </summary>
    [Serializable]
    public class Sample : BaseObject
    {
        public string Name { get; set; }
        public int[] Values { get; set; }
        public Sample Child { get; set; }

        public void UseSettings(JsonSerializerSettings settings) => JsonSerializerSettings = settings;
        public JsonSerializerSettings Settings => JsonSerializerSettings;
    }

    public class SerializationTests
    {
        /// <summary>
        /// Target namespace urn:t with elementFormDefault qualified, so both a and its int child n
        /// must be in urn:t; the test documents therefore declare xmlns='urn:t' on a, which n
        /// inherits.
        /// </summary>
        private const string Schema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:t' xmlns='urn:t' elementFormDefault='qualified'>" +
            "<xs:element name='a'><xs:complexType><xs:sequence><xs:element name='n' type='xs:int'/></xs:sequence></xs:complexType></xs:element></xs:schema>";

        [Fact]
        public void XmlRoundTrip()
        {
            // The XML starts directly with the root element named after the type, so no XML
            // declaration is expected before it; both the generic and the Type-taking FromXml read
            // it back, and an empty string yields null instead of an exception.
            var xml = XmlHelper.ToXml(new Sample { Name = "n", Values = new[] { 1, 2 } });
            Assert.StartsWith("<Sample", xml);
            var back = XmlHelper.FromXml<Sample>(xml);
            Assert.Equal("n", back.Name);
            Assert.Equal(new[] { 1, 2 }, back.Values);
            Assert.Equal("n", ((Sample)XmlHelper.FromXml(xml, typeof(Sample))).Name);
            Assert.Null(XmlHelper.FromXml<Sample>(""));
        }

        [Fact]
        public void SchemaValidation()
        {
            // Four outcomes: a valid document returns quietly; a value that is not an int throws
            // ArgumentException whose message starts with ERROR:; the overload with out errors
            // returns false and fills the list instead of throwing; and a root in a namespace the
            // schema does not declare throws with that namespace in the message. The last call
            // shows a schema without targetNamespace accepting an unqualified element.
            XmlHelper.ValidateXmlWithSchema("<a xmlns='urn:t'><n>1</n></a>", Schema);
            var invalid = Assert.Throws<ArgumentException>(() => XmlHelper.ValidateXmlWithSchema("<a xmlns='urn:t'><n>x</n></a>", Schema));
            Assert.StartsWith("ERROR:", invalid.Message);
            Assert.False(XmlHelper.ValidateXmlWithSchema("<a xmlns='urn:t'><m/></a>", Schema, out var errors));
            Assert.NotEmpty(errors);
            var ns = Assert.Throws<ArgumentException>(() => XmlHelper.ValidateXmlWithSchema("<a xmlns='urn:other'/>", Schema));
            Assert.Contains("urn:other", ns.Message);
            XmlHelper.ValidateXmlWithSchema("<b>1</b>", "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='b' type='xs:int'/></xs:schema>");
        }

        [Fact]
        public void DeepCopy()
        {
            // Clone copies nested objects, so copy.Child is a new Sample with the same Name, yet
            // the JsonSerializerSettings instance is shared by reference between original and
            // copy.
            var settings = new JsonSerializerSettings();
            var original = new Sample { Name = "a", Child = new Sample { Name = "b" } };
            original.UseSettings(settings);
            var copy = (Sample)original.Clone();
            Assert.NotSame(original.Child, copy.Child);
            Assert.Equal("b", copy.Child.Name);
            Assert.Same(settings, copy.Settings);
            // Cloning null and reading an empty byte array both give null, DisposableBaseObject
            // clones to its own type, and an Error clone keeps caption, severity, message and the
            // inner error's message (Cap, Severe, outer, disk).
            Assert.Null(CloneHelper.Clone(null));
            Assert.Null(CloneHelper.FromBinary(new byte[0]));
            Assert.IsType<DisposableBaseObject>(new DisposableBaseObject().Clone());
            var error = (Error)new Error(new AppException(Severity.Severe, "Cap", "outer", new IOException("disk"))).Clone();
            Assert.Equal(("Cap", Severity.Severe, "outer", "disk"), (error.Caption, error.Severity, error.Message, error.InnerError.Message));
        }

        [Fact]
        public void ByteArraysAreHexInJson()
        {
            // ByteArrayConverter writes bytes as one uppercase hex string with no separators, so {
            // 0x0A, 0xFF } becomes "0AFF", reads that form back, and rejects a JSON array with
            // JsonSerializationException.
            var converter = new ByteArrayConverter();
            Assert.Equal("\"0AFF\"", JsonConvert.SerializeObject(new byte[] { 0x0A, 0xFF }, converter));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, JsonConvert.DeserializeObject<byte[]>("\"0AFF\"", converter));
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<byte[]>("[1]", converter));
        }
    }

    public class FileTests
    {
        [Fact]
        public void ZippedTextRoundTrip()
        {
            // A GUID name keeps runs apart in the shared temp folder; the plain-text file written
            // first shows WriteAllTextZip replaces an existing file, and the .tmp check shows no
            // sibling is left behind. A failing assert skips File.Delete and leaves the file in
            // temp.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            File.WriteAllText(path, "old");
            FileHelper.WriteAllTextZip(path, "hello zip");
            Assert.Equal("hello zip", FileHelper.ReadAllTextZip(path));
            Assert.False(File.Exists(path + ".tmp"));
            File.Delete(path);
        }

        [Fact]
        public void AppendToFileName()
        {
            // The suffix goes before the last extension only, so a.tar.gz becomes a.tar_1.gz, and
            // a name without any extension is refused with ArgumentOutOfRangeException.
            Assert.Equal("data_1.json", FileHelper.AppendToFileName("data.json", "_1"));
            Assert.Equal("a.tar_1.gz", FileHelper.AppendToFileName("a.tar.gz", "_1"));
            Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.AppendToFileName("data", "_1"));
        }
    }

    public class BytesAndTextTests
    {
        [Fact]
        public void PrimitiveHelpers()
        {
            // Subbyte(3, 4) asks for four bytes from index 3 of a five-byte array; only 4 and 5
            // exist, and the result is padded with zeros to the requested length. ContainsBytes
            // matches the pattern at the given offset, so { 3, 4 } at offset 2 fails because 4
            // would lie past the end.
            Assert.Equal(new byte[] { 4, 5, 0, 0 }, new byte[] { 1, 2, 3, 4, 5 }.Subbyte(3, 4));
            Assert.True(new byte[] { 1, 2, 3 }.ContainsBytes(new byte[] { 2, 3 }, 1));
            Assert.False(new byte[] { 1, 2, 3 }.ContainsBytes(new byte[] { 3, 4 }, 2));
            // Hex is uppercase with an optional space between bytes, and an empty array gives null
            // rather than an empty string; ToBitString writes all eight bits, most significant
            // first, so 5 is 00000101.
            Assert.Equal("0AFF", new byte[] { 0x0A, 0xFF }.ToHexString());
            Assert.Equal("0A FF", new byte[] { 0x0A, 0xFF }.ToHexString(true));
            Assert.Null(new byte[0].ToHexString());
            Assert.Equal("00000101", ((byte)5).ToBitString());
            // ToDurationString drops leading zero units: hours appear unpadded when present and
            // force two-digit minutes, minutes alone are unpadded, and under a minute only the
            // seconds remain, so seven seconds is just 7.
            Assert.Equal("1:02:03", new TimeSpan(1, 2, 3).ToDurationString());
            Assert.Equal("1:00:05", new TimeSpan(1, 0, 5).ToDurationString());
            Assert.Equal("2:05", new TimeSpan(0, 2, 5).ToDurationString());
            Assert.Equal("7", TimeSpan.FromSeconds(7).ToDurationString());
        }

        [Fact]
        public void NetworkByteOrder()
        {
            // Big-endian: reading from offset 1 takes 12 34 56 78 with the most significant byte
            // first, giving 0x12345678; GetBytes writes the same order, so -1 is four 0xFF bytes
            // and 0x1234 is 0x12 then 0x34.
            Assert.Equal(0x12345678u, NetworkBitConveter.ToUInt32(new byte[] { 0, 0x12, 0x34, 0x56, 0x78 }, 1));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, NetworkBitConveter.GetBytes(-1));
            Assert.Equal(new byte[] { 0x12, 0x34 }, NetworkBitConveter.GetBytes((ushort)0x1234));
        }

        [Fact]
        public void StringHelpers()
        {
            // TrimNull removes both the leading space and the trailing NUL characters and passes
            // null through; FromHexString accepts the spaced form that ToHexString(true) writes
            // and maps null to null.
            Assert.Equal("ACR", " ACR\0\0".TrimNull());
            Assert.Null(((string)null).TrimNull());
            Assert.Equal(new byte[] { 0x0A, 0xFF }, StringHelper.FromHexString("0A FF"));
            Assert.Null(StringHelper.FromHexString(null));
        }
    }

    /// <summary>
    /// One member per case GetDescription must handle: a plain Description, a LocalizedDescription
    /// looked up as a key in the Resources class, and no attribute at all.
    /// </summary>
    public enum Described
    {
        [Description("Plain text")] Plain,
        [LocalizedDescription("WORD_WARNING", typeof(Resources))] Localized,
        Bare
    }

    public class EnumTests
    {
        [Fact]
        public void Descriptions()
        {
            // The localized case resolves WORD_WARNING through Resources, so the expected Warning
            // holds for the culture the test runs under; a member without an attribute falls back
            // to its name, as GetName does for Severity.Crash.
            Assert.Equal("Plain text", Described.Plain.GetDescription(false));
            Assert.Equal("Plain text", Described.Plain.GetDescription());
            Assert.Equal("Warning", Described.Localized.GetDescription());
            Assert.Equal("Bare", Described.Bare.GetDescription(false));
            Assert.Equal("Crash", Severity.Crash.GetName());
        }
    }

    public class ErrorTests
    {
        [Fact]
        public void AppExceptionFromException()
        {
            var inner = new IOException("disk");
            // Built from an exception, AppException takes the exception's short type name as
            // Caption, copies its Message, keeps it as InnerException and stores the third
            // argument as HResult.
            var ex = new AppException(Severity.Severe, inner, 7);
            Assert.Equal("IOException", ex.Caption);
            Assert.Equal("disk", ex.Message);
            Assert.Same(inner, ex.InnerException);
            Assert.Equal(Severity.Severe, ex.Severity);
            Assert.Equal(7, ex.HResult);
        }

        [Fact]
        public void ErrorWalksInnerErrors()
        {
            // Error mirrors an AppException's caption, severity and message and reports Code 0
            // here; the inner plain exception becomes an InnerError with no caption,
            // Severity.Ignore and the exception's Type, and the chain ends there with null.
            var error = new Error(new AppException(Severity.Crash, "Cap", "outer", new InvalidOperationException("inner")));
            Assert.Equal("Cap", error.Caption);
            Assert.Equal(Severity.Crash, error.Severity);
            Assert.Equal("outer", error.Message);
            Assert.Equal(0, error.Code);
            Assert.Null(error.InnerError.Caption);
            Assert.Equal(Severity.Ignore, error.InnerError.Severity);
            Assert.Equal(typeof(InvalidOperationException), error.InnerError.Type);
            Assert.Null(error.InnerError.InnerError);
        }

        [Fact]
        public void ExceptionHelperWrapsOnce()
        {
            // ToAppException returns an AppException unchanged, maps null to null and wraps
            // anything else with Severity.Ignore and the type name as caption; HandleException
            // keeps the original message.
            var app = new AppException(Severity.Error, "c", "m");
            Assert.Same(app, ExceptionHelper.ToAppException(app));
            Assert.Null(ExceptionHelper.ToAppException(null));
            var wrapped = ExceptionHelper.ToAppException(new TimeoutException("late"));
            Assert.Equal(Severity.Ignore, wrapped.Severity);
            Assert.Equal("TimeoutException", wrapped.Caption);
            Assert.Equal("late", ExceptionHelper.HandleException(new TimeoutException("late")).Message);
        }
    }

    public class ListenerTests
    {
        [Fact]
        public void TicksUntilStoppedAndReportsHandlerErrors()
        {
            Assert.False(Helper.IsDesigner());
            using (var listener = new Listener { Interval = TimeSpan.FromMilliseconds(20) })
            using (var ticked = new CountdownEvent(2))
            using (var failed = new ManualResetEventSlim())
            {
                Exception reported = null;
                // Each tick signals once and then throws. Reaching a count of two needs a second
                // tick after the first one threw, so the test shows a throwing handler does not
                // stop the listener; the IsSet guard keeps Signal from throwing once the count is
                // already zero, since ticks keep coming until Stop.
                listener.Tick += (s, e) => { if (!ticked.IsSet) ticked.Signal(); throw new InvalidOperationException("tick"); };
                // Handler exceptions arrive on TickException with the thrown exception in
                // e.Exception; the five-second waits keep a broken listener from hanging the run.
                listener.TickException += (s, e) => { reported = e.Exception; failed.Set(); };
                listener.Start();
                Assert.True(listener.IsRunning());
                Assert.True(ticked.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(failed.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("tick", reported.Message);
                listener.Stop();
                Assert.False(listener.IsRunning());
            }
        }
    }

    public class AssemblyTests
    {
        [Fact]
        public void ReadsAttributes()
        {
            // Title and Product both read DallaRia.Common, and GetFullName adds v and the
            // four-part version to that name; the assembly carries no NeutralResourcesLanguage
            // attribute, so that lookup is null.
            var ass = typeof(Helper).Assembly;
            Assert.Equal("DallaRia.Common", AssemblyHelper.GetTitle(ass));
            Assert.Equal("DallaRia.Common", AssemblyHelper.GetProduct(ass));
            Assert.Equal("DallaRia.Common v1.0.0.0", AssemblyHelper.GetFullName(ass));
            Assert.Null(AssemblyHelper.GetNeutralResourcesLanguage(ass));
        }

        [Fact]
        public void MissingNativeResourceIsAnAppException()
        {
            // A resource name absent from the assembly raises AppException with Severity.Error,
            // and the message carries the full manifest name, with DallaRia.Common in front of
            // missing.so.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".so");
            var ex = Assert.Throws<AppException>(() => InteropHelper.LoadLibraryFromResource(typeof(Helper).Assembly, "missing.so", file));
            Assert.Equal(Severity.Error, ex.Severity);
            Assert.Contains("DallaRia.Common.missing.so", ex.Message);
        }
    }
}
