/*
 * Represents one PC/SC contactless reader model: it reports its device type and manufacturer,
 * reads its firmware, and configures three one-byte reader settings (card types to detect,
 * polling, LED and buzzer). Each setter sends its byte through CardCommands inside
 * RunUsingDirectConnection and caches the byte the reader returns in a private field, so the
 * public getters show the reader's reply rather than the requested value. Init reads the firmware,
 * applies the three defaults and then runs the base initialisation. EnableTagBuzzer edits the
 * cached LED/buzzer byte, so it relies on that byte having been set first.
 */
using System;
using System.Runtime.Serialization;
using DallaRia.Nfc.Devices.PCSC;

// ReSharper disable InconsistentNaming

namespace DallaRia.Nfc.Devices
{
    // https://www.acs.com.hk/en/products/356/acr1251u-usb-nfc-reader-iii-nfc-forum-certified-reader/

    public sealed class ACR1251 : PcscDevice
    {
        public override DeviceType DeviceType
            => DeviceType.Acr1251;

        public override Manufacturer Manufacturer
            => Manufacturer.Acs;

        /// <summary>
        /// Each member is one bit of the single LED/buzzer byte sent to the reader, so members
        /// combine with | into one value.
        /// </summary>
        [Flags]
        public enum LedBuzzerBehaviors : byte
        {
            [EnumMember(Value = "CARD_OPEATION_BLINKING_LED")]
            CardOpeationBlinkingLed = 0x01,
            [EnumMember(Value = "PICC_POLLING_STATUS_LED")]
            PiccPollingStatusLed = 0x02,
            [EnumMember(Value = "PICC_ACTIVATION_STATUS_LED")]
            PiccActivationStatusLed = 0x04,
            [EnumMember(Value = "CARD_INSERTION_REMOVAL_EVENTS_BUZZER")]
            CardInsertionRemovalEventsBuzzer = 0x08,
            [EnumMember(Value = "RFU_4")]
            Rfu4 = 0x10,
            [EnumMember(Value = "PN512_RESET_BUZZER")]
            Pn512ResetBuzzer = 0x20,
            [EnumMember(Value = "GREEN_LED_STATUS_CHANGE")]
            GreenLedStatusChange = 0x40,
            [EnumMember(Value = "RED_LED_STATUS_CHANGE")]
            RedLedStatusChange = 0x80,
        }

        /// <summary>
        /// Sets every bit except RedLedStatusChange: 0x01|0x02|0x04|0x08|0x10|0x20|0x40 = 0x7F.
        /// </summary>
        public const LedBuzzerBehaviors DefaultLedBuzzerBehavior
            = LedBuzzerBehaviors.CardOpeationBlinkingLed |
              LedBuzzerBehaviors.PiccPollingStatusLed |
              LedBuzzerBehaviors.PiccActivationStatusLed |
              LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer |
              LedBuzzerBehaviors.Rfu4 |
              LedBuzzerBehaviors.Pn512ResetBuzzer |
              LedBuzzerBehaviors.GreenLedStatusChange;

        /// <summary>
        /// Holds the byte last returned by the reader; it stays zero until SetLedBuzzerBehavior
        /// runs.
        /// </summary>
        private LedBuzzerBehaviors _ledBuzzerBehavior;

        [Flags]
        public enum PiccOperatingParameters : byte
        {
            [EnumMember(Value = "ISO14443_TYPE_A")]
            Iso14443TypeA = 0x01,
            [EnumMember(Value = "ISO14443_TYPE_B")]
            Iso14443TypeB = 0x02,
            [EnumMember(Value = "FELICA_212")]
            Felica212 = 0x04,
            [EnumMember(Value = "FELICA_424")]
            Felica424 = 0x08,
            [EnumMember(Value = "TOPAZ")]
            Topaz = 0x10
        }

        /// <summary>
        /// Enables all five card types: 0x01|0x02|0x04|0x08|0x10 = 0x1F.
        /// </summary>
        public const PiccOperatingParameters DefaultPiccOperatingParameter
            = PiccOperatingParameters.Iso14443TypeA |
              PiccOperatingParameters.Iso14443TypeB |
              PiccOperatingParameters.Felica212 |
              PiccOperatingParameters.Felica424 |
              PiccOperatingParameters.Topaz;

        private PiccOperatingParameters _piccOperatingParameter;

        /// <summary>
        /// The low four bits are independent switches, while bits 0x30 together hold a two-bit poll
        /// interval, so interval members are values, not flags: 0x00 is 250 ms, and 0x10|0x20 gives
        /// 0x30, the 2500 ms value.
        /// </summary>
        [Flags]
        public enum PiccPollings : byte
        {
            [EnumMember(Value = "AUTO_PICC_POLLING")]
            AutoPiccPolling = 0x01,
            [EnumMember(Value = "TURN_OFF_ANTENNA_FIELD_IF_NO_PICC_FOUND")]
            TurnOffAntennaFieldIfNoPiccFound = 0x02,
            [EnumMember(Value = "TURN_OFF_ANTENNA_FIELD_IF_PICC_INACTIVE")]
            TurnOffAntennaFieldIfPiccInactive = 0x04,
            [EnumMember(Value = "ACTIVATE_PICC_WHEN_DETECTED")]
            ActivatePiccWhenDetected = 0x08,
            [EnumMember(Value = "PICC_POLL_INTERVAL_250MS")]
            PiccPollInterval250Ms = 0x00,
            [EnumMember(Value = "PICC_POLL_INTERVAL_500MS")]
            PiccPollInterval500Ms = 0x10,
            [EnumMember(Value = "PICC_POLL_INTERVAL_1000MS")]
            PiccPollInterval1000Ms = 0x20,
            [EnumMember(Value = "PICC_POLL_INTERVAL_2500MS")]
            PiccPollInterval2500Ms = 0x30,
            [EnumMember(Value = "RFU_6")]
            Rfu6 = 0x40,
            [EnumMember(Value = "ENFORCE_14443A_PART4")]
            Enforce14443APart4 = 0x80,
        }

        /// <summary>
        /// Evaluates to 0x01|0x02|0x04|0x08|0x80 = 0x8F; the interval bits are zero, which selects
        /// the 250 ms interval.
        /// </summary>
        public const PiccPollings DefaultPiccPolling
            = PiccPollings.AutoPiccPolling |
              PiccPollings.TurnOffAntennaFieldIfNoPiccFound |
              PiccPollings.TurnOffAntennaFieldIfPiccInactive |
              PiccPollings.ActivatePiccWhenDetected |
              PiccPollings.Enforce14443APart4;

        private PiccPollings _piccPolling;

        /// <summary>
        /// Model reads element 0, so this array must keep at least one entry.
        /// </summary>
        internal static string[] DeviceNames =
        {
            "ACS ACR1251 1S CL Reader PICC 0"
        };

        /// <summary>
        /// The model string is the first device name.
        /// </summary>
        internal override string Model
            => DeviceNames[0];

        internal ACR1251(string deviceName, string id)
            : base(deviceName, id)
        {
        }

        #region Firmware

        /// <summary>
        /// Firmware must be assigned before ParseVersion runs, because the parsed version is taken
        /// from it.
        /// </summary>
        private void ReadFirmware()
        {
            RunUsingDirectConnection(() =>
            {
                Firmware = CardCommands.ReadFirmware(Reader);
                FirmwareVersion = CardCommands.ParseVersion(Firmware);
            });
        }

        #endregion Firmware

        #region Reader Settings

        #region LedBuzzerBehaviors

        public LedBuzzerBehaviors LedBuzzerBehavior
        {
            get => _ledBuzzerBehavior;

            private set => _ledBuzzerBehavior = value;
        }

        public void SetLedBuzzerBehavior(LedBuzzerBehaviors ledBuzzerBehavior)
        {
            RunUsingDirectConnection(() =>
            {
                // The byte the reader returns, not the argument, is cast back and cached.
                LedBuzzerBehavior = (LedBuzzerBehaviors)CardCommands.SendLedBuzzerBehavior(Reader, (byte)ledBuzzerBehavior);
            });
        }

        /// <summary>
        /// Only the buzzer bit changes and all other bits are kept. Example: with the cached
        /// default 0x7F, disabling sends 0x77 and enabling again sends 0x7F. If the cache is still
        /// zero, enabling sends just 0x08.
        /// </summary>
        public override void EnableTagBuzzer(bool enabled)
        {
            var behaviors = LedBuzzerBehavior;

            if (enabled)
            {
                behaviors |= LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer;
            }
            else
            {
                behaviors &= ~LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer;
            }

            SetLedBuzzerBehavior(behaviors);
        }

        #endregion LedBuzzerBehaviors

        #region PiccOperatingParameter

        public PiccOperatingParameters PiccOperatingParameter
        {
            get => _piccOperatingParameter;

            private set => _piccOperatingParameter = value;
        }

        public void SetPiccOperatingParameter(PiccOperatingParameters piccOperatingParameter)
        {
            RunUsingDirectConnection(() =>
            {
                // As with the LED/buzzer byte, the cached value is the reader's reply.
                PiccOperatingParameter =
                    (PiccOperatingParameters)CardCommands.SendPiccOperatingParameter(
                                                Reader,
                                                (byte)piccOperatingParameter);
            });
        }

        #endregion PiccOperatingParameter

        #region PiccPolling

        public PiccPollings PiccPolling
        {
            get => _piccPolling;

            private set => _piccPolling = value;
        }

        public void SetPiccPolling(PiccPollings piccPolling)
        {
            RunUsingDirectConnection(() =>
            {
                // The reply byte, interval bits included, is stored as the current polling
                // setting.
                PiccPolling = (PiccPollings)CardCommands.SendPiccPolling(Reader, (byte)piccPolling);
            });
        }

        #endregion PiccPolling

        #endregion Reader Settings

        /// <summary>
        /// Firmware is read first, then the three settings are applied, and base.Init runs last.
        /// Applying the LED/buzzer default here fills the cache that EnableTagBuzzer later
        /// modifies.
        /// </summary>
        protected override void Init()
        {
            ReadFirmware();

            SetPiccOperatingParameter(DefaultPiccOperatingParameter);

            SetPiccPolling(DefaultPiccPolling);

            SetLedBuzzerBehavior(DefaultLedBuzzerBehavior);

            base.Init();
        }
    }
}
