/*
 * Drives a second PC/SC reader model through the CardCommands helpers and raw APDUs. Init reads
 * firmware and the serial number, then sends the PICC operating parameter, polling and LED/buzzer
 * bytes, and only then calls base.Init. Every command runs inside RunUsingDirectConnection.
 * Commands that take an argument use a private state object holding this reader and the value.
 * Each setter stores the byte the reader returns, not the byte requested, so the public properties
 * mirror what the device reports. EnableTagBuzzer is built on the cached LED/buzzer byte, not on a
 * command of its own.
 */
using System;
using System.Runtime.Serialization;
using DallaRia.Common;
using DallaRia.Nfc.Devices.PCSC;
using Newtonsoft.Json;
using PCSC.Iso7816;

namespace DallaRia.Nfc.Devices
{
	public sealed class ACR1255 : PcscDevice
	{
		internal static string[] DeviceNames;

		/// <summary>
		/// Stays null until ReadSerialNumber or SetSerialNumber completes.
		/// </summary>
		private byte[] serialNumber;

		/// <summary>
		/// The byte is 1+2+4+16 = 23; Rfu3 (8) stays clear.
		/// </summary>
		public const PiccOperatingParameters DefaultPiccOperatingParameter = PiccOperatingParameters.Iso14443TypeA | PiccOperatingParameters.Iso14443TypeB | PiccOperatingParameters.Felica | PiccOperatingParameters.Topaz;

		private PiccOperatingParameters piccOperatingParameter;

		/// <summary>
		/// The byte is 1+2+4+8+128 = 143. Bits 16 and 32 are both clear, which puts the two-bit
		/// poll-interval field at PiccPollInterval250Ms (0).
		/// </summary>
		public const PiccPollings DefaultPiccPolling = PiccPollings.AutoPiccPolling | PiccPollings.TurnOffAntennaFieldIfNoPiccFound | PiccPollings.TurnOffAntennaFieldIfPiccInactive | PiccPollings.ActivatePiccWhenDetected | PiccPollings.Enforce14443APart4;

		private PiccPollings piccPolling;

		/// <summary>
		/// The byte is 1+2+4+8+128 = 143, and it includes the Rfu0 bit.
		/// </summary>
		public const LedBuzzerBehaviors DefaultLedBuzzerBehavior = LedBuzzerBehaviors.Rfu0 | LedBuzzerBehaviors.PiccPollingStatusLed | LedBuzzerBehaviors.PiccActivationStatusLed | LedBuzzerBehaviors.CardInsertionRemovalEventsBuzzer | LedBuzzerBehaviors.CardOperationBlinkingLed;

		private LedBuzzerBehaviors ledBuzzerBehavior;

		public override DeviceType DeviceType
		{
			get
			{
				return (DeviceType)Bits.Get(3);
			}
		}

		public override Manufacturer Manufacturer
		{
			get
			{
				return (Manufacturer)Bits.Get(5);
			}
		}

		internal override string Model
		{
			get
			{
				return ResourceStrings.GetCachedString(33229);
			}
		}

		internal ACR1255(string deviceName, string id) : base(deviceName, id)
		{
		}

		/// <summary>
		/// The order is firmware, serial number, then the three settings, each on its own direct
		/// connection. The values sent come from Bits constants, not from the Default constants,
		/// and polling and LED/buzzer both receive Bits.Get(60).
		/// </summary>
		protected override void Init()
		{
			ReadFirmware();
			ReadSerialNumber();
			SetPiccOperatingParameter((PiccOperatingParameters)(byte)Bits.Get(45));
			SetPiccPolling((PiccPollings)(byte)Bits.Get(60));
			SetLedBuzzerBehavior((LedBuzzerBehaviors)(byte)Bits.Get(60));
			base.Init();
		}

		private void ReadFirmware()
		{
			RunUsingDirectConnection(ReadFirmwareCore);
		}

		[JsonIgnore]
		public byte[] SerialNumber
		{
			get
			{
				return serialNumber;
			}
			private set
			{
				serialNumber = value;
			}
		}

		/// <summary>
		/// Serialised in place of the raw bytes: they are decoded as ASCII with null characters
		/// trimmed, and the result is null when no serial number is held.
		/// </summary>
		[JsonProperty("SerialNumber")]
		public string SerialNumberString
		{
			get
			{
				if (SerialNumber == null)
				{
					return null;
				}
				return StringHelper.TrimNull(System.Text.Encoding.ASCII.GetString(SerialNumber));
			}
		}

		/// <summary>
		/// lockSerialNumber chooses between two P2 values, and the reply body from the reader
		/// replaces SerialNumber.
		/// </summary>
		public void SetSerialNumber(byte[] serialNumber, bool lockSerialNumber)
		{
			SerialNumberWriteState state = new SerialNumberWriteState();
			state.Reader = this;
			state.SerialNumberLocked = lockSerialNumber;
			state.SerialNumberToWrite = serialNumber;
			RunUsingDirectConnection(state.WriteSerialNumber);
		}

		public void ReadSerialNumber()
		{
			RunUsingDirectConnection(ReadSerialNumberCore);
		}

		public PiccOperatingParameters PiccOperatingParameter
		{
			get
			{
				return piccOperatingParameter;
			}
			private set
			{
				piccOperatingParameter = value;
			}
		}

		public void SetPiccOperatingParameter(PiccOperatingParameters piccOperatingParameter)
		{
			OperatingParameterState state = new OperatingParameterState();
			state.Reader = this;
			state.OperatingParameter = piccOperatingParameter;
			RunUsingDirectConnection(state.SendPiccOperatingParameter);
		}

		public PiccPollings PiccPolling
		{
			get
			{
				return piccPolling;
			}
			private set
			{
				piccPolling = value;
			}
		}

		public void SetPiccPolling(PiccPollings piccPolling)
		{
			PiccPollingState state = new PiccPollingState();
			state.Reader = this;
			state.Polling = piccPolling;
			RunUsingDirectConnection(state.SendPiccPolling);
		}

		public LedBuzzerBehaviors LedBuzzerBehavior
		{
			get
			{
				return ledBuzzerBehavior;
			}
			private set
			{
				ledBuzzerBehavior = value;
			}
		}

		public void SetLedBuzzerBehavior(LedBuzzerBehaviors ledBuzzerBehavior)
		{
			LedBuzzerBehaviorState state = new LedBuzzerBehaviorState();
			state.Reader = this;
			state.Behavior = ledBuzzerBehavior;
			RunUsingDirectConnection(state.SendLedBuzzerBehavior);
		}

		/// <summary>
		/// A read-modify-write on the cached LedBuzzerBehavior. OR with the Bits.Get(9) mask sets
		/// bits, and AND with the Bits.Get(62) mask clears them, so every other bit is kept. The
		/// result is only as current as the last Init or SetLedBuzzerBehavior call.
		/// </summary>
		public override void EnableTagBuzzer(bool enabled)
		{
			LedBuzzerBehaviors behavior = LedBuzzerBehavior;
			if (enabled)
			{
				behavior = (LedBuzzerBehaviors)(byte)((byte)behavior | Bits.Get(9));
			}
			else
			{
				behavior = (LedBuzzerBehaviors)(byte)((byte)behavior & Bits.Get(62));
			}
			SetLedBuzzerBehavior(behavior);
		}

		static ACR1255()
		{
			// A name table with one slot, sized and indexed by Bits constants, as in ACR122.
			string[] names = new string[Bits.Get(2)];
			names[Bits.Get(0)] = ResourceStrings.GetCachedString(33241);
			DeviceNames = names;
		}

		private void ReadFirmwareCore()
		{
			// FirmwareVersion is whatever CardCommands.ParseVersion returns for the raw firmware
			// string.
			Firmware = CardCommands.ReadFirmware(Reader);
			FirmwareVersion = CardCommands.ParseVersion(Firmware);
		}

		private void ReadSerialNumberCore()
		{
			// The P2 byte Bits.Get(68) selects the read, and the reply bytes are stored unchanged.
			SerialNumber = CardCommands.SendCommandWithP2(Reader, (byte)Bits.Get(68));
		}

		private sealed class SerialNumberWriteState
		{
			public bool SerialNumberLocked;

			public byte[] SerialNumberToWrite;

			public ACR1255 Reader;

			internal void WriteSerialNumber()
			{
				// The APDU carries command data, and Le is set to the data length; a null
				// SerialNumberToWrite throws NullReferenceException here, before anything is sent.
				CommandApdu apdu = new CommandApdu((IsoCase)Bits.Get(1), Reader.Reader.ActiveProtocol)
				{
					CLA = (byte)Bits.Get(63),
					Instruction = (InstructionCode)Bits.Get(0),
					P1 = (byte)Bits.Get(0),
					P2 = (byte)(SerialNumberLocked ? Bits.Get(67) : Bits.Get(66)),
					Le = SerialNumberToWrite.Length,
					Data = SerialNumberToWrite
				};
				Reader.SerialNumber = CardCommands.TransmitResponseBody(Reader.Reader, apdu);
			}
		}

		private sealed class OperatingParameterState
		{
			public PiccOperatingParameters OperatingParameter;

			public ACR1255 Reader;

			internal void SendPiccOperatingParameter()
			{
				// Stores the byte the reader returns, not the requested flags.
				Reader.PiccOperatingParameter = (PiccOperatingParameters)CardCommands.SendPiccOperatingParameter(Reader.Reader, (byte)OperatingParameter);
			}
		}

		private sealed class PiccPollingState
		{
			public PiccPollings Polling;

			public ACR1255 Reader;

			internal void SendPiccPolling()
			{
				// Stores the polling byte the reader returns, not the requested one.
				Reader.PiccPolling = (PiccPollings)CardCommands.SendPiccPolling(Reader.Reader, (byte)Polling);
			}
		}

		private sealed class LedBuzzerBehaviorState
		{
			public LedBuzzerBehaviors Behavior;

			public ACR1255 Reader;

			internal void SendLedBuzzerBehavior()
			{
				// Stores the reported LED/buzzer byte, which later feeds EnableTagBuzzer's
				// read-modify-write.
				Reader.LedBuzzerBehavior = (LedBuzzerBehaviors)CardCommands.SendLedBuzzerBehavior(Reader.Reader, (byte)Behavior);
			}
		}

		/// <summary>
		/// Each member is one bit of the LED/buzzer byte, and the EnumMember values give the
		/// serialised names.
		/// </summary>
		[Flags]
		public enum LedBuzzerBehaviors : byte
		{
			[EnumMember(Value = "RFU_0")]
			Rfu0 = 1,
			[EnumMember(Value = "PICC_POLLING_STATUS_LED")]
			PiccPollingStatusLed = 2,
			[EnumMember(Value = "PICC_ACTIVATION_STATUS_LED")]
			PiccActivationStatusLed = 4,
			[EnumMember(Value = "CARD_INSERTION_REMOVAL_EVENTS_BUZZER")]
			CardInsertionRemovalEventsBuzzer = 8,
			[EnumMember(Value = "RFU_4")]
			Rfu4 = 16,
			[EnumMember(Value = "RFU_5")]
			Rfu5 = 32,
			[EnumMember(Value = "RFU_6")]
			Rfu6 = 64,
			[EnumMember(Value = "CARD_OPERATION_BLINKING_LED")]
			CardOperationBlinkingLed = 128
		}

		[Flags]
		public enum PiccOperatingParameters : byte
		{
			[EnumMember(Value = "ISO14443_TYPE_A")]
			Iso14443TypeA = 1,
			[EnumMember(Value = "ISO14443_TYPE_B")]
			Iso14443TypeB = 2,
			[EnumMember(Value = "FELICA")]
			Felica = 4,
			[EnumMember(Value = "RFU_3")]
			Rfu3 = 8,
			[EnumMember(Value = "TOPAZ")]
			Topaz = 16
		}

		[Flags]
		public enum PiccPollings : byte
		{
			[EnumMember(Value = "AUTO_PICC_POLLING")]
			AutoPiccPolling = 1,
			[EnumMember(Value = "TURN_OFF_ANTENNA_FIELD_IF_NO_PICC_FOUND")]
			TurnOffAntennaFieldIfNoPiccFound = 2,
			[EnumMember(Value = "TURN_OFF_ANTENNA_FIELD_IF_PICC_INACTIVE")]
			TurnOffAntennaFieldIfPiccInactive = 4,
			[EnumMember(Value = "ACTIVATE_PICC_WHEN_DETECTED")]
			ActivatePiccWhenDetected = 8,
			/// <summary>
			/// This member is zero, so HasFlag(PiccPollInterval250Ms) is true for every value. Read
			/// the interval by masking with 48: 143 &amp; 48 = 0 gives 250 ms, and 48 gives 2500
			/// ms.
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
			Enforce14443APart4 = 128
		}
	}
}
