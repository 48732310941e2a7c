using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DallaRia.Common;
using DallaRia.Common.Errors;
using DallaRia.Common.Licensing;
using DallaRia.Nfc;
using DallaRia.Nfc.Devices;
using DallaRia.Nfc.TagTech;
using Newtonsoft.Json;

namespace DallaRia.Nfc
{
    public class TagInformation
    {
        // Private Fields
        private byte[] uid;

        private Devices.PCSC.ATR atr;

        internal TagInformation(byte[] uid, Devices.PCSC.ATR atr)
        {
            Uid = uid;
            Atr = atr;
        }


        // Public Properties
        public byte[] Uid
        {
            get { return uid; }
            private set { uid = value; }
        }
        public Devices.PCSC.ATR Atr
        {
            get { return atr; }
            private set { atr = value; }
        }
    }

    public static class ChipTypeHelper
    {
        // Public Methods
        public static string GetDescription(
            this ChipType chipType,
            bool localize = true) =>
            EnumHelper.GetDescription(chipType, localize);
    }

    public class NfcException : AppException
    {
        // Constructors
        public NfcException(
            Severity severity,
            Exception innerException)
            : base(
                severity,
                innerException,
                0) {
        }

        public NfcException(
            Severity severity,
            string caption,
            string message,
            Exception innerException = null) : base(
            severity,
            caption,
            message,
            innerException,
            0) {
        }


        // Public Properties
        public object Result
        {
            get => Data.Contains(nameof(Result)) ? Data[nameof(Result)] : null;
            set => Data[nameof(Result)] = value;
        }
    }

    /// <summary>NFC helper class</summary>
    public static class NfcHelper
    {
        // Public Methods
        public static void StopCertPropSvc() =>
            ProcessHelper.StopService(
                "CertPropSvc",
                (Severity)Bits.Get(1));


        internal static void ValidateLicense()
        {
            DallaRia.Common.Licensing.LicenseManager.Instance.Validate();
            DallaRia.Common.Licensing.LicenseManager.Instance.CheckHasFeature("Nfc");
        }
    }

    public sealed class Tag : BaseObject
    {
        // Private Fields
        private readonly TagInformation info;

        private Manufacturer manufacturer;

        private ChipType chipType;

        private bool formatted;

        private bool locked;

        private bool canLock;

        private int memorySize;


        // Static Constructor
        static Tag() => NfcHelper.ValidateLicense();


        // Constructors
        internal Tag(TagInformation tagInfo)
        {
            canLock = Bits.Get(2) != 0;
            if (tagInfo.Uid[0] == Bits.Get(3))
            {
                Manufacturer = (Manufacturer)Bits.Get(2);
            }
            else if (tagInfo.Uid[0] == Bits.Get(4))
            {
                Manufacturer = (Manufacturer)Bits.Get(1);
            }
            else
            {
                Manufacturer = default(Manufacturer);
            }

            info = tagInfo;
            ChipType = default(ChipType);
            Formatted = false;
            Locked = false;
            MemorySize = 0;
        }


        // Public Properties
        public byte[] Uid => info.Uid;

        public Devices.PCSC.ATR Atr => info.Atr;

        public Manufacturer Manufacturer
        {
            get => manufacturer;
            private set => manufacturer = value;
        }

        public ChipType ChipType
        {
            get => chipType;
            internal set => chipType = value;
        }

        public bool Formatted
        {
            get => formatted;
            internal set => formatted = value;
        }

        public bool Locked
        {
            get => locked;
            internal set => locked = value;
        }

        public bool CanLock
        {
            get => canLock;
            internal set => canLock = value;
        }

        public int MemorySize
        {
            get => memorySize;
            internal set => memorySize = value;
        }
    }
}

namespace DallaRia.Nfc.Tech
{
    public abstract class BaseTechnology : DisposableBaseObject
    {
        // Private Fields
        private DeviceTagSession driver;


        // Constructors
        /// <summary>
        ///   Initializes a new instance of the <see cref="BaseTechnology" /> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="tagInfo">The tag information.</param>
        /// <exception cref="DallaRia.Nfc.NfcException">
        ///   Thrown when the tag type is not supported.
        /// </exception>
        protected BaseTechnology(Devices.Device device,
            TagInformation tagInfo)
        {
            if ((int)tagInfo.Atr.TagTechnology != Bits.Get(5))
            {
                throw new NfcException(
                    (Severity)Bits.Get(2),
                    "NotImplemented",
                    string.Format(
                        "Tag type '{0}' is not yet supported. The ATR was: '{1}'",
                        tagInfo.Atr.TagTechnology,
                        tagInfo.Atr.ToString()));
            }

            Driver = new NdefTag(
                device,
                tagInfo);
        }

        public override void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Disconnect();

            if (Driver != null)
            {
                Driver.Dispose();
                Driver = null;
            }

            base.Dispose();
        }

        // Internal Properties
        internal DeviceTagSession Driver
        {
            get => driver;
            private set => driver = value;
        }


        // Public Properties
        [JsonProperty("Connected")]
        public bool IsConnected => Driver.IsConnected;

        public bool CanFormat => Driver.CanFormat;

        public bool CanLock => Driver.CanLock;

        [JsonIgnore]
        public Devices.Device Device => Driver.ConnectedDevice;

        [JsonIgnore]
        public Tag Tag => Driver.CurrentTag;


        // Public Methods
        /// <summary>
        ///   Connects to the NFC tag.
        /// </summary>
        public void Connect() => Driver.ConnectCore();

        /// <summary>
        ///   Disconnects from the device.
        /// </summary>
        public void Disconnect() => Driver.DisconnectCore();

        /// <summary>Erases this Tag.</summary>
        public virtual void Erase() =>
            Driver.EraseCore();

        /// <summary>
        ///   Formats this Tag.
        /// </summary>
        public void Format() => Driver.FormatCore();

        /// <summary>Locks this Tag.</summary>
        public virtual void Lock() => Driver.LockCore();
    }
}

namespace DallaRia.Nfc.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings,
    ///   etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder class
    // via a tool like ResGen or Visual Studio. To add or remove a member,
    // edit your .ResX file then rerun ResGen with the /str option, or rebuild
    // your VS project.
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder",
        "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        // Private Fields
        private static ResourceManager resourceManager;

        private static CultureInfo resourceCulture;


        // Constructors
        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="Resources" /> class.
        /// </summary>
        internal Resources()
        {
        }


        // Internal Properties
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this
        ///   class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager Manager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager(
                        "DallaRia.Nfc.Properties.Resources",
                        typeof(Resources).Assembly);
                }

                return resourceManager;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string ReadCkkeyPassword =>
            Manager.GetString("ReadCkkeyPassword", resourceCulture);

        internal static string WriteCkPassword =>
            Manager.GetString("WriteCkPassword", resourceCulture);

        internal static string ReadCkPassword =>
            Manager.GetString("ReadCkPassword", resourceCulture);

        internal static string ChipTypeNFCTagType1 =>
            Manager.GetString("ChipTypeNFCTagType1", resourceCulture);

        internal static string ChipTypeNFCTagType0 =>
            Manager.GetString("ChipTypeNFCTagType0", resourceCulture);

        internal static string ChipTypeNFCTagType2 =>
            Manager.GetString("ChipTypeNFCTagType2", resourceCulture);

        internal static string ChipTypeNFCTagType4A =>
            Manager.GetString("ChipTypeNFCTagType4A", resourceCulture);

        internal static string ChipTypeNFCTagType4B =>
            Manager.GetString("ChipTypeNFCTagType4B", resourceCulture);

        internal static string ChipTypeNFCTagType4 =>
            Manager.GetString("ChipTypeNFCTagType4", resourceCulture);

        internal static string InitialDataRaeadWriteKeyPassword =>
            Manager.GetString("InitialDataRaeadWriteKeyPassword",
                resourceCulture);
    }
}

namespace DallaRia.Nfc.TagTech
{
    public abstract class CapabilityContainer : BaseObject
    {
        // Protected Fields
        protected const byte LockedFlag = 0x0f;

        private byte[] bytes;


        // Constructors
        /// <summary>
        ///   Initializes a new instance of the <see cref="CapabilityContainer" />
        ///   class.
        /// </summary>
        /// <param name="value">The value.</param>
        protected CapabilityContainer(byte[] value) => Value = value;

        protected CapabilityContainer()
        {
        }

        // Public Properties
        public byte[] Value
        {
            get => bytes;
            protected set => bytes = value;
        }

        /// <summary>Gets the memory size.</summary>
        /// <value>The memory size.</value>
        public abstract int MemorySize { get; }


        // Public Enums
        public enum FormatType
        {
            [EnumMember(Value = "FORMATTED")] Formatted,
            [EnumMember(Value = "UNFORMATTED")] Unformatted,
            [EnumMember(Value = "INVALID")] Invalid
        }

        /// <summary>
        ///   Gets the state of the format.
        /// </summary>
        [JsonProperty("FormatState")]
        public FormatType FormatState
        {
            get
            {
                if (Value[0] == Bits.Get(6) && Value[Bits.Get(2)] == Bits.Get(7))
                {
                    return FormatType.Formatted;
                }

                if (Value.SequenceEqual(new byte[Bits.Get(3)]))
                {
                    return (FormatType)Bits.Get(2);
                }

                return (FormatType)Bits.Get(5);
            }
        }

        /// <summary>
        ///   Gets a value indicating whether this instance is locked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is locked; otherwise,
        ///   <c>false</c>
        ///   .
        /// </value>
        [JsonProperty("Locked")]
        public bool IsLocked =>
            (Value[Bits.Get(1)] & Bits.Get(8)) == Bits.Get(8);

        // Public Methods
        public override int GetHashCode()
        {
            if (Value == null)
            {
                return base.GetHashCode();
            }

            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(Value);
        }

        public override bool Equals(object obj)
        {
            if (!Equality.Type<CapabilityContainer>(this, obj))
            {
                return false;
            }

            var capabilityContainer = obj as CapabilityContainer;
            return Equality.Enumerable(Value, capabilityContainer.Value);
        }

        public override string ToString() =>
            StringHelper.TrimNull(
                PrimitiveHelper.ToHexString(Value, false));
    }
}

internal abstract class DeviceTagSession : DisposableBaseObject
{
    // Private Fields
    private TagInformation tagInfo;

    private Tag currentTag;

    private Device connectedDevice;

    private TagMemoryStream tagStream;


    // Constructors
    protected DeviceTagSession(
        Device device,
        TagInformation tagInfo)
    {
        ConnectedDevice = device;
        TagInfo = tagInfo;
    }

    // Public Methods
    public override void Dispose()
    {
        if (Disposed)
        {
            return;
        }

        TagStream?.Dispose();

        ConnectedDevice = null;
        CurrentTag = null;
        base.Dispose();
    }

    // Internal Properties
    internal TagInformation TagInfo
    {
        get => tagInfo;
        private set => tagInfo = value;
    }

    internal Tag CurrentTag
    {
        get => currentTag;
        set => currentTag = value;
    }

    internal Device ConnectedDevice
    {
        get => connectedDevice;
        private set => connectedDevice = value;
    }

    internal TagMemoryStream TagStream
    {
        get => tagStream;
        set => tagStream = value;
    }

    public abstract TagTechnology Technology { get; }

    internal abstract int BlockSize { get; }

    public abstract bool CanFormat { get; }

    public abstract bool CanLock { get; }

    // Internal Methods
    internal virtual void ConnectCore()
    {
        ConnectedDevice.OpenConnection();
        InitializeCore();
    }

    internal virtual void DisconnectCore()
    {
        ConnectedDevice.CloseConnection();
    }

    // Public Properties
    [JsonProperty("Connected")]
    public bool IsConnected => ConnectedDevice.IsOpen;

    // Public Methods
    public abstract void FormatCore();

    public abstract void LockCore(
        bool permanent = true);

    protected abstract void InitializeCore();

    internal abstract byte[] ReadData(
        int? amount = null,
        bool trimEnd = true);

    internal abstract byte[] ReadBlock(
        int address);

    internal abstract void WriteBlock(
        byte[] data);

    internal abstract void EraseCore();
}

internal class TagMemoryStream : MemoryStream
{
    // Private Fields
    private DeviceTagSession session;

    private int blockAddress;


    // Constructors
    public TagMemoryStream(DeviceTagSession session) =>
        this.session = session;


    private void FillFromTag(int count)
    {
        while (Position + count >= Length &&
               Length < session.CurrentTag.MemorySize)
        {
            var block = session.ReadBlock(blockAddress);
            Write(block, 0, block.Length);
            blockAddress +=
                session.ConnectedDevice.ReadBlockSize / session.BlockSize;
        }
    }

    private void InvokeAtEnd(Action action)
    {
        var position = Position;
        if (Length > 0)
        {
            Position = Length;
        }

        action();
        Position = position;
    }

    private T EvaluateAtEnd<T>(Func<T> func)
    {
        var position = Position;
        if (Length > 0)
        {
            Position = Length;
        }

        var result = func();
        Position = position;
        return result;
    }

    public override IAsyncResult BeginRead(
        byte[] buffer,
        int offset,
        int count,
        AsyncCallback callback,
        object state)
    {
        FillFromTag(count);
        return base.BeginRead(buffer, offset, count, callback, state);
    }

    public override int Read(
        byte[] buffer,
        int offset,
        int count)
    {
        FillFromTag(count);
        return base.Read(buffer, offset, count);
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count,
        CancellationToken cancellationToken)
    {
        FillFromTag(count);
        return base.ReadAsync(buffer, offset, count, cancellationToken);
    }

    public override int ReadByte()
    {
        FillFromTag(Bits.Get(2));
        return base.ReadByte();
    }

    public override IAsyncResult BeginWrite(
        byte[] buffer,
        int offset,
        int count,
        AsyncCallback callback,
        object state)
    {
        return EvaluateAtEnd(
            () => base.BeginWrite(buffer, offset, count, callback, state));
    }

    public override void Write(
        byte[] buffer,
        int offset,
        int count)
    {
        InvokeAtEnd(() => base.Write(buffer, offset, count));
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count,
        CancellationToken cancellationToken)
    {
        return EvaluateAtEnd(
            () => base.WriteAsync(buffer, offset, count, cancellationToken));
    }

    public override void WriteByte(byte value)
    {
        InvokeAtEnd(() => base.WriteByte(value));
    }
}
