/*
 * Abstract base for NFC readers, created through the static Create factory. Create tests a reader
 * name against the regex patterns of each known reader type, takes a serial from a named group of
 * the first matching pattern, builds that type by reflection with (name, serial) and then calls
 * Init. Names that match no profile are cached so later calls return null without running the
 * regexes again. Subclasses supply connection, listening and block I/O, and report tags through
 * OnTagFound; equality and hashing rest on Name, which joins Model and the extracted serial.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DallaRia.Common;
using DallaRia.Common.Errors;
using DallaRia.Nfc.Resources;
using Newtonsoft.Json;

namespace DallaRia.Nfc.Devices
{
    public abstract partial class Device : BaseObject
    {
        #region Fields

        /// <summary>
        /// Names that matched no profile, shared by all Create calls; it grows by one entry per
        /// distinct unmatched name and is checked before any regex runs.
        /// </summary>
        private static readonly List<string> unsupported = new List<string>();

        private bool disposed;

        private string deviceName;

        private string firmware;

        private Version firmwareVersion;

        private readonly string id;

        #endregion

        [SuppressMessage("ReSharper", "EventNeverSubscribedTo.Global")]
        private TypedEventHandler<Device, TagInformation> tagFound;

        #region Properties

        [JsonIgnore]
        [NotMapped]
        [Browsable(false)]
        public bool Disposed
        {
            get => disposed;
            internal set => disposed = value;
        }

        /// <summary>
        ///     Gets the name of the device
        /// </summary>
        public string Name => $"{Model} {DeviceId}";

        public string DeviceName
        {
            get => deviceName;
            private set => deviceName = value;
        }

        /// <summary>
        ///     Gets the version firmware of the device
        /// </summary>
        public string Firmware
        {
            get => firmware;
            protected set => firmware = value;
        }

        [JsonIgnore]
        public Version FirmwareVersion
        {
            get => firmwareVersion;
            protected set => firmwareVersion = value;
        }

        /// <summary>
        /// Serialized under the name FirmwareVersion in place of the ignored Version property, so
        /// JSON carries its string form, or null when no version has been set.
        /// </summary>
        [JsonProperty(nameof(FirmwareVersion))]
        public string FirmwareVersionText => FirmwareVersion?.ToString();

        [JsonIgnore]
        public abstract DeviceType DeviceType { get; }

        [JsonIgnore]
        public abstract Manufacturer Manufacturer { get; }

        internal string DeviceId => id;

        public abstract int ReadBlockSize { get; }

        #endregion

        #region Propietats abstractes

        internal abstract string Model { get; }
        internal abstract bool IsOpen { get; }

        #endregion

        internal abstract void OpenConnection();

        public abstract void Dispose();

        internal abstract void CloseConnection();

        public abstract bool HasTagBuzzer { get; }

        /// <summary>
        /// Default for readers without a buzzer; callers can check HasTagBuzzer before calling, and
        /// subclasses override this to support it.
        /// </summary>
        public virtual void EnableTagBuzzer(bool enabled) => throw new AppException(Severity.Severe,
            new NotSupportedException(Strings.ErrBuzzerNotSupported), 0);

        #region Tag events

        public event TypedEventHandler<Device, TagInformation> TagFound
        {
            add
            {
                // Lock-free subscribe: combine with the delegate last read and store it only if
                // the field still holds that delegate, otherwise retry with the newer one, so
                // concurrent subscribers never overwrite each other.
                TypedEventHandler<Device, TagInformation> original;
                TypedEventHandler<Device, TagInformation> current = tagFound;

                do
                {
                    original = current;
                    var result = (TypedEventHandler<Device, TagInformation>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref tagFound, result, original);
                } while (current != original);
            }
            remove
            {
                TypedEventHandler<Device, TagInformation> original;
                TypedEventHandler<Device, TagInformation> current = tagFound;

                // Same compare-and-swap loop as add; if value is not subscribed, Delegate.Remove
                // returns the original list and the swap changes nothing.
                do
                {
                    original = current;
                    var result = (TypedEventHandler<Device, TagInformation>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref tagFound, result, original);
                } while (current != original);
            }
        }

        protected void OnTagFound(TagInformation tag)
        {
            // Reading the field once means a concurrent unsubscribe cannot turn it null between
            // the check and the call.
            TypedEventHandler<Device, TagInformation> handler = tagFound;

            if (handler == null)
            {
                return;
            }
            
            handler(this, tag);
        }

        #endregion

        public abstract void StartListenTags();

        public abstract void StopListenTags();

        public abstract bool IsListenTags();

        public abstract TagInformation[] GetTags();

        internal abstract byte[] ReadBlock(int page);

        internal abstract void WriteBlock(int page, byte[] buffer);

        #region Computed props

        /// <summary>
        /// A new array is built on each access; order matters because Create uses the first profile
        /// whose patterns match.
        /// </summary>
        private static IEnumerable<Tuple<string[], Type>> DeviceProfiles
        {
            get
            {
                return new Tuple<string[], Type>[]
                {
                    new Tuple<string[], Type>(ACR122.DeviceNames, typeof(ACR122)),
                    new Tuple<string[], Type>(ACR1222L.DeviceNames, typeof(ACR1222L)),
                    new Tuple<string[], Type>(ACR1251.DeviceNames, typeof(ACR1251)),
                    new Tuple<string[], Type>(ACR1252.DeviceNames, typeof(ACR1252)),
                    new Tuple<string[], Type>(ACR1255.DeviceNames, typeof(ACR1255))
                };
            }
        }

        internal virtual IEnumerable<ChipType> SupportedChipTypes => ChipTypes;

        #endregion

        #region Dispositius

        internal static Device Create(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (unsupported.Contains(name))
            {
                return null;
            }

            // The query is deferred, so Any and FirstOrDefault each run it again; if a name
            // matched patterns of two profiles, the one listed earlier in DeviceProfiles wins.
            IEnumerable<Tuple<string[], Type>> matches = from item in DeviceProfiles where MatchesAny(name, item.Item1) select item;

            if (matches.Any() == false)
            {
                unsupported.Add(name);

                return null;
            }

            Tuple<string[], Type> profile = matches.FirstOrDefault();
            // MatchesAny and ExtractSerial use the same regex options, so at least one pattern of
            // the chosen profile matches here and the id is that match's serial group value.
            string id = ExtractSerial(name, profile.Item1);
            // Public and internal instance constructors are bound, so each reader type needs a
            // constructor taking (string name, string id).
            var instance =
                Activator.CreateInstance(profile.Item2,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null,
                    new object[] { name, id }, null) as Device;

            // Init runs only after the constructor finishes, giving subclasses a setup step on a
            // fully built object; the base version does nothing.
            instance.Init();

            return instance;
        }

        #endregion

        /// <summary>
        /// The parameter order must match the object array Create passes: name first, serial
        /// second.
        /// </summary>
        protected Device(string deviceName, string id)
        {
            DeviceName = deviceName;
            this.id = id;
        }

        protected virtual void Init()
        {
        }

        #region Overrides

        /// <summary>
        /// Two devices are equal when their Names match, so separate instances for the same model
        /// and serial compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (Equality.Type<Device>(this, obj) == false)
            {
                return false;
            }

            var other = obj as Device;

            return Equality.Value(Name, other.Name);
        }

        /// <summary>
        /// Hashes Name so the result agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name == null)
            {
                return base.GetHashCode();
            }

            return Name.GetHashCode();
        }

        public override string ToString() => Name;

        #endregion

        #region Private methods

        private static bool MatchesAny(string name, string[] collection)
        {
            // Find returns null only when no pattern matches, since a pattern that matched is
            // itself a non-null string. ExplicitCapture keeps only named groups as captures, which
            // is what ExtractSerial reads.
            return collection.ToList().Find(item => Regex.IsMatch(name, item, RegexOptions.Singleline | RegexOptions.ExplicitCapture)) != null;
        }

        private static string ExtractSerial(string name, string[] patterns)
        {
            foreach (string pattern in patterns)
            {
                Match match = Regex.Match(name, pattern, RegexOptions.Singleline | RegexOptions.ExplicitCapture);

                if (match.Success == false)
                {
                    continue;
                }

                // Patterns are tried in array order and the first match supplies the serial; the
                // group name comes from resources, and if that group did not take part in the
                // match, Value is an empty string.
                return match.Groups[Strings.SerialGroup].Value;
            }

            return null;
        }

        #endregion
    }
}
