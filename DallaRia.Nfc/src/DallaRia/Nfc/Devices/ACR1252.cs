/*
 * Drives one model of PC/SC contactless reader: on start-up it reads the firmware and serial
 * number, then writes three one-byte settings (card types, polling behaviour, LED and buzzer
 * behaviour) before running the base device setup. Every device command runs inside
 * RunUsingDirectConnection, and CardCommands builds and sends each frame over Reader. Each setter
 * stores the value returned by its CardCommands call, not the value requested, so the public
 * properties show what that call yields. EnableTagBuzzer edits the cached LED and buzzer value, so
 * it depends on Init or an earlier SetLedBuzzerBehavior having filled that value.
 */
using PCSC;
using PCSC.Iso7816;
using DallaRia.Common;
using DallaRia.Nfc.Devices.PCSC;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace DallaRia.Nfc.Devices
{
    public sealed class ACR1252 : PcscDevice
    {
        /// <summary>
        /// Single-entry list of device names, loaded by id from the cached resource strings.
        /// </summary>
        internal static string[] DeviceNames = new string[] {
            ResourceStrings.GetCachedString(36551),
        };

        #region Constructors

        internal ACR1252(string deviceName, string id) : base(deviceName, id)
        {
        }

        #endregion

        #region Properties

        public override DeviceType DeviceType => DeviceType.Acr1252;

        public override Manufacturer Manufacturer => Manufacturer.Acs;

        internal override string Model => ResourceStrings.GetCachedString(36603);

        #endregion

        #region Device Methods

        /// <summary>
        /// Reads run before the three settings are written, and base.Init runs only after every
        /// device setting has been sent.
        /// </summary>
        protected override void Init()
        {
            ReadFirmware();

            ReadSerialNumber();

            SetPiccOperatingParameter(DefaultPiccOperatingParameter);

            SetPiccPolling(DefaultPiccPolling);

            SetLedBuzzerBehavior(DefaultLedBuzzerBehavior);

            base.Init();
        }

        private void ReadFirmware()
        {
            // Firmware and FirmwareVersion are set together in one connection, with the version
            // parsed from the raw firmware value just read.
            RunUsingDirectConnection(() =>
            {
                Firmware = CardCommands.ReadFirmware(Reader);

                FirmwareVersion = CardCommands.ParseVersion(Firmware);
            });
        }

        #endregion

        #region Picc Operating Parameter

        /// <summary>
        /// Each member is one bit, so any mix of card types can be sent as a single byte.
        /// </summary>
        [Flags]
        public enum PiccOperatingParameters : byte
        {
            [EnumMember(Value = "ISO14443_TYPE_A")]
            Iso14443TypeA = 1,

            [EnumMember(Value = "ISO14443_TYPE_B")]
            Iso14443TypeB = 2,

            [EnumMember(Value = "FELICA_212")]
            Felica212 = 4,

            [EnumMember(Value = "FELICA_424")]
            Felica424 = 8,

            [EnumMember(Value = "TOPAZ")]
            Topaz = 16,
        }

        /// <summary>
        /// All five bits set: 1+2+4+8+16 = 31 (0x1F).
        /// </summary>
        public const PiccOperatingParameters DefaultPiccOperatingParameter = PiccOperatingParameters.Iso14443TypeA | PiccOperatingParameters.Iso14443TypeB | PiccOperatingParameters.Felica212 | PiccOperatingParameters.Felica424 | PiccOperatingParameters.Topaz;

        private PiccOperatingParameters _PiccOperatingParameter;
        public PiccOperatingParameters PiccOperatingParameter
        {
            get => _PiccOperatingParameter;
            private
            set => _PiccOperatingParameter = value;
        }

        public void SetPiccOperatingParameter(PiccOperatingParameters piccOperatingParameter)
        {
            RunUsingDirectConnection(() =>
            {
                // The property changes only here, and it takes the returned byte cast back to the
                // enum.
                PiccOperatingParameter = (PiccOperatingParameters)CardCommands.SendPiccOperatingParameter(Reader, (byte)piccOperatingParameter);
            });
        }

        #endregion

        #region Picc Polling

        /// <summary>
        /// Single-bit flags, except the poll interval, which is a two-bit field in the 16 and 32
        /// bits.
        /// </summary>
        [Flags]
        public enum PiccPollings : byte
        {
            [EnumMember(Value = "AUTO_PICC_POLLING")]
            AutoPiccPolling = 1,

            [EnumMember(Value = "TURN_OFF_ANTENNA_FIELD_IF_NO_PICC_FOUND")]
            TurnOffAntennaFieldIfNoPiccFound = 2,

            [EnumMember(Value = "TURN_OFF_ANTENNA_FIELD_IF_PICC_INACTIVE")]
            TurnOffAntennaFieldIfPiccInactive = 4,

            /// <summary>
            /// Device will automatically enumerate the card at detection. Otherwise, need to poll for every card
            /// </summary>
            [EnumMember(Value = "ACTIVATE_PICC_WHEN_DETECTED")]
            ActivatePiccWhenDetected = 8,

            /// <summary>
            /// Because this value is zero, it shows as the interval only when bits 16 and 32 are
            /// both clear, and HasFlag always reports it as set.
            /// </summary>
            [EnumMember(Value = "PICC_POLL_INTERVAL_250MS")]
            PiccPollInterval250Ms = 0,

            [EnumMember(Value = "PICC_POLL_INTERVAL_500MS")]
            PiccPollInterval500Ms = 16,

            [EnumMember(Value = "PICC_POLL_INTERVAL_1000MS")]
            PiccPollInterval1000Ms = 32,

            [EnumMember(Value = "PICC_POLL_INTERVAL_2500MS")]
            PiccPollInterval2500Ms = 48,

            [EnumMember(Value = "RFU_6")]
            Rfu6 = 64,

            [EnumMember(Value = "ENFORCE_14443A_PART4")]
            Enforce14443APart4 = 128,
        }

        /// <summary>
        /// 1+2+4+8+128 = 143 (0x8F); the interval bits are clear, so this default selects the 250
        /// ms interval.
        /// </summary>
        public const PiccPollings DefaultPiccPolling =
            PiccPollings.AutoPiccPolling |
            PiccPollings.TurnOffAntennaFieldIfNoPiccFound |
            PiccPollings.TurnOffAntennaFieldIfPiccInactive |
            PiccPollings.ActivatePiccWhenDetected |
            PiccPollings.Enforce14443APart4;

        private PiccPollings _PiccPolling;
        public PiccPollings PiccPolling
        {
            get => _PiccPolling;
            private set => _PiccPolling = value;
        }

        public void SetPiccPolling(PiccPollings piccPolling)
        {
            RunUsingDirectConnection(() =>
            {
                // As with the operating parameter, the stored value is the returned byte, not the
                // one passed in.
                PiccPolling = (PiccPollings)CardCommands.SendPiccPolling(Reader, (byte)piccPolling);
            });
        }

        #endregion

        #region Led Buzzer

        /// <summary>
        /// Each member is one bit of the single LED and buzzer byte sent to the reader.
        /// </summary>
        [Flags]
        public enum LedBuzzerBehaviors : byte
        {
            [EnumMember(Value = "CARD_OPEATION_BLINKING_LED")]
            CardOpeationBlinkingLed = 1,

            [EnumMember(Value = "PICC_POLLING_STATUS_LED")]
            PiccPollingStatusLed = 2,

            [EnumMember(Value = "PICC_ACTIVATION_STATUS_LED")]
            PiccActivationStatusLed = 4,

            [EnumMember(Value = "CARD_INSERTION_REMOVAL_EVENTS_BUZZER")]
            CardInsertionRemovalEventsBuzzer = 8,

            [EnumMember(Value = "RFU_4")]
            Rfu4 = 16,

            [EnumMember(Value = "PN512_RESET_BUZZER")]
            Pn512ResetBuzzer = 32,

            [EnumMember(Value = "GREEN_LED_STATUS_CHANGE")]
            GreenLedStatusChange = 64,

            [EnumMember(Value = "RED_LED_STATUS_CHANGE")]
            RedLedStatusChange = 128,
        }

        /// <summary>
        /// 1+2+4+8+16+32+64 = 127 (0x7F); only the red LED bit, 128, is left clear.
        /// </summary>
        public const LedBuzzerBehaviors DefaultLedBuzzerBehavior =
            LedBuzzerBehaviors.CardOpeationBlinkingLed |
            LedBuzzerBehaviors.PiccPollingStatusLed |
            LedBuzzerBehaviors.PiccActivationStatusLed |
            LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer |
            LedBuzzerBehaviors.Rfu4 |
            LedBuzzerBehaviors.Pn512ResetBuzzer |
            LedBuzzerBehaviors.GreenLedStatusChange;

        private LedBuzzerBehaviors _LedBuzzerBehavior;
        public LedBuzzerBehaviors LedBuzzerBehavior
        {
            get => _LedBuzzerBehavior;
            private set => _LedBuzzerBehavior = value;
        }

        public void SetLedBuzzerBehavior(LedBuzzerBehaviors ledBuzzerBehavior)
        {
            RunUsingDirectConnection(() =>
            {
                // The property changes only here, so EnableTagBuzzer always starts from the last
                // returned value.
                LedBuzzerBehavior = (LedBuzzerBehaviors)CardCommands.SendLedBuzzerBehavior(Reader, (byte)ledBuzzerBehavior);
            });
        }

        /// <summary>
        /// Changes only the buzzer bit and keeps the rest; with the default 0x7F, disabling sends
        /// 0x77 and enabling leaves 0x7F. Before any value has been stored, the cached value is
        /// zero, so enabling would send 0x08.
        /// </summary>
        public override void EnableTagBuzzer(bool enabled)
        {
            // Get Led Buzzer Behavior
            var ledBuzzerBehavior = LedBuzzerBehavior;

            if (enabled)
            {
                ledBuzzerBehavior |= LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer;    // 0b0000_1000
            }
            else
            {
                ledBuzzerBehavior &= ~LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer;   // 0b1111_0111
            }

            SetLedBuzzerBehavior(ledBuzzerBehavior);
        }

        #endregion

        #region Serial Number

        [JsonIgnore]
        public byte[] SerialNumber { get; private set; }

        /// <summary>
        /// Serialized under the name SerialNumber in place of the raw bytes; stays null while no
        /// serial has been read.
        /// </summary>
        [JsonProperty(nameof(SerialNumber))]
        public string SerialNumberString => SerialNumber == null ? null : StringHelper.TrimNull(System.Text.Encoding.ASCII.GetString(SerialNumber));

        public void SetSerialNumber(byte[] serialNumber, bool lockSerialNumber)
        {
            RunUsingDirectConnection(() =>
            {
                // P2 is chosen by the lock flag, 0x81 when unlocked and 0x8B when locked, and Le
                // is set to the length of the data being sent.
                var commandApdu = new CommandApdu(IsoCase.Case3Short, Reader.ActiveProtocol)
                {
                    CLA = AppConstants.PCSC_CMDCLASS_GENERAL,
                    Instruction = InstructionCode.Unknown,
                    P1 = 0,
                    P2 = (!lockSerialNumber ? (byte)0x81 : (byte)0x8B),
                    Le = serialNumber.Length,
                    Data = serialNumber
                };

                // The stored serial is the response body returned by the reader, not the bytes
                // passed in.
                SerialNumber = CardCommands.TransmitResponseBody(Reader, commandApdu);
            });
        }

        /// <summary>
        /// The cast keeps only the low byte of MaxReadLength, which is passed to the command as its
        /// P2 value.
        /// </summary>
        public void ReadSerialNumber() => RunUsingDirectConnection(() => SerialNumber = CardCommands.SendCommandWithP2(Reader, (byte)MaxReadLength));

        #endregion
    }
}
