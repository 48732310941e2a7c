/*
 * Drives one kind of PC/SC contactless reader. At startup it reads the firmware and serial number
 * from the reader, then pushes default polling and LED/buzzer settings, each exchange wrapped in
 * RunUsingDirectConnection. The setting properties are written only from the reader's reply to a
 * set command, so they show what the reader returned rather than what was asked for.
 * EnableTagBuzzer starts from the stored LED/buzzer value, so Init must have stored one first. The
 * serial number is kept as raw bytes and reaches JSON only as trimmed ASCII text.
 */
namespace DallaRia.Nfc.Devices
{
    using Common;
    using DallaRia.Nfc.Devices.PCSC;
    using Newtonsoft.Json;
    using global::PCSC.Iso7816;
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    public sealed class ACR1222L : PcscDevice
    {
        /// <summary>
        /// Single-entry static name list taken from the resource-string cache; the field is
        /// internal and not readonly.
        /// </summary>
        internal static string[] DeviceNames = { ResourceStrings.GetCachedString(33180) };

        public override DeviceType DeviceType => DeviceType.Acr1222L;
        public override Manufacturer Manufacturer => Manufacturer.Acs;
        internal override string Model => ResourceStrings.GetCachedString(33169);

        internal ACR1222L(string deviceName, string id) : base(deviceName, id)
        {
        }

        /// <summary>
        /// Reads identity first, then writes both default settings, and only then calls base.Init;
        /// the two Set calls also seed the stored properties that later partial updates such as
        /// EnableTagBuzzer start from.
        /// </summary>
        protected override void Init()
        {
            ReadFirmware();

            ReadSerialNumber();
            SetPiccOperatingParameter(DefaultPiccOperatingParameter);
            SetLedBuzzerBehavior(DefaultLedBuzzerBehavior);
            base.Init();
        }

        private void ReadFirmware()
        {
            RunUsingDirectConnection(() =>
            {
                // Firmware is stored before ParseVersion reads it, so the version always comes
                // from the same reply.
                Firmware = CardCommands.ReadFirmware(Reader);
                FirmwareVersion = CardCommands.ParseVersion(Firmware);
            });
        }

        #region PiccOperatingParameter

        [Flags]
        public enum PiccOperatingParameters : byte
        {
            [EnumMember(Value = "ISO14443_TYPE_A")]
            Iso14443TypeA = 0b1,
            [EnumMember(Value = "ISO14443_TYPE_B")]
            Iso14443TypeB = 0b10
        }

        /// <summary>
        /// Both protocol bits are on: 0b01 | 0b10 = 0x03.
        /// </summary>
        public const PiccOperatingParameters DefaultPiccOperatingParameter =
            PiccOperatingParameters.Iso14443TypeA
            | PiccOperatingParameters.Iso14443TypeB;

        private PiccOperatingParameters m_PiccOperatingParameter;

        public PiccOperatingParameters PiccOperatingParameter
        {
            get => m_PiccOperatingParameter;
            private set => m_PiccOperatingParameter = value;
        }

        public void SetPiccOperatingParameter(PiccOperatingParameters piccOperatingParameter)
        {
            void SendPiccOperatingParameter()
            {
                // The stored value is the reader's reply cast back to the enum, not the argument,
                // so the property reflects what the command returned.
                PiccOperatingParameter = (PiccOperatingParameters)CardCommands.SendPiccOperatingParameter(
                    Reader, (byte)piccOperatingParameter);
            }
            RunUsingDirectConnection(SendPiccOperatingParameter);
        }

        #endregion
        #region Led Buzzer Behaviors

        [Flags]
        public enum LedBuzzerBehaviors : byte
        {
            [EnumMember(Value = "RFU_0")]
            Rfu0 = 0b1,
            [EnumMember(Value = "PICC_POLLING_STATUS_LED")]
            PiccPollingStatusLed = 0b10,
            [EnumMember(Value = "RFU_2")]
            Rfu2 = 0b100,
            [EnumMember(Value = "RFU_3")]
            Rfu3 = 0b1000,
            [EnumMember(Value = "CARD_INSERTION_REMOVAL_EVENTS_BUZZER")]
            CardInsertionRemovalEventsBuzzer = 0b00010000,
            [EnumMember(Value = "CONTACTLESS_CHIP_RESET_INDICATION_BUZZER")]
            ContactlessChipResetIndicationBuzzer = 0b00100000,
            [EnumMember(Value = "RFU_6")]
            Rfu6 = 0b01000000,
            [EnumMember(Value = "CARD_OPEATION_BLINKING_LED")]
            CardOpeationBlinkingLed = 0b10000000
        }

        /// <summary>
        /// 0x01 | 0x02 | 0x04 | 0x08 | 0x80 = 0x8F; the buzzer bits 0x10 and 0x20 and bit 0x40 stay
        /// off by default.
        /// </summary>
        public const LedBuzzerBehaviors DefaultLedBuzzerBehavior =
            LedBuzzerBehaviors.Rfu0 | LedBuzzerBehaviors.PiccPollingStatusLed |
            LedBuzzerBehaviors.Rfu2 | LedBuzzerBehaviors.Rfu3 |
            LedBuzzerBehaviors.CardOpeationBlinkingLed;

        private LedBuzzerBehaviors m_LedBuzzerBehavior;

        public LedBuzzerBehaviors LedBuzzerBehavior
        {
            get => m_LedBuzzerBehavior;
            private set => m_LedBuzzerBehavior = value;
        }

        public void SetLedBuzzerBehavior(LedBuzzerBehaviors ledBuzzerBehavior)
        {
            void SendLedBuzzerBehavior()
            {
                LedBuzzerBehavior = (LedBuzzerBehaviors)CardCommands.SendLedBuzzerBehavior(
                    Reader, (byte)ledBuzzerBehavior);
            }
            RunUsingDirectConnection(SendLedBuzzerBehavior);
        }

        /// <summary>
        /// Only the buzzer bit 0x10 changes and every other bit is kept as last stored. If
        /// LedBuzzerBehavior was never set, those other bits are sent as zero, so Init must run
        /// first.
        /// </summary>
        public override void EnableTagBuzzer(bool enabled)
        {
            var ledBuzzerBehavior = LedBuzzerBehavior;

            // Starting from the default 0x8F, enabling gives 0x8F | 0x10 = 0x9F and disabling
            // leaves 0x8F.
            if (enabled)
                ledBuzzerBehavior |= LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer;
            else
                ledBuzzerBehavior &= ~LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer;

            SetLedBuzzerBehavior(ledBuzzerBehavior);
        }

        #endregion
        #region SerialNumber

        /// <summary>
        /// Raw bytes are kept out of JSON; SerialNumberString below is written under the name
        /// SerialNumber instead.
        /// </summary>
        [JsonIgnore]
        public byte[] SerialNumber
        {
            get => m_SerialNumber;
            private set => m_SerialNumber = value;
        }
        private byte[] m_SerialNumber;

        /// <summary>
        /// Yields null while no serial number has been stored, otherwise the bytes decoded as ASCII
        /// and passed through TrimNull.
        /// </summary>
        [JsonProperty("SerialNumber")]
        public string SerialNumberString =>
            SerialNumber == null
            ? null
            : Encoding.ASCII.GetString(SerialNumber).TrimNull();

        /// <summary>
        /// lockSerialNumber only changes P2, from 0xF8 to 0xFB; the rest of the command is the
        /// same.
        /// </summary>
        public void SetSerialNumber(byte[] serialNumber, bool lockSerialNumber)
        {
            void WriteSerialNumber()
            {
                // Le equals the data length, so the expected reply is as long as the serial sent;
                // a null serialNumber throws at serialNumber.Length inside the connection call.
                var apdu = new CommandApdu(IsoCase.Case4Short, Reader.ActiveProtocol)
                {
                    CLA = AppConstants.PCSC_CMDCLASS_GENERAL,
                    Instruction = (InstructionCode)0x00,
                    P1 = 0x00,
                    P2 = lockSerialNumber ? (byte)0xFB : (byte)0xF8,
                    Le = serialNumber.Length,
                    Data = serialNumber
                };
                // The stored serial number is the reply body, not the input bytes.
                SerialNumber = CardCommands.TransmitResponseBody(Reader, apdu);
            }
            RunUsingDirectConnection(WriteSerialNumber);
        }

        public void ReadSerialNumber()
        {
            void ReadSerialNumberCore()
            {
                // Reads through a command that varies only in P2; the result replaces SerialNumber
                // whole.
                SerialNumber = CardCommands.SendCommandWithP2(Reader, (byte)Bits.oy(65));
            }
            RunUsingDirectConnection(ReadSerialNumberCore);
        }

        #endregion
    }
}
