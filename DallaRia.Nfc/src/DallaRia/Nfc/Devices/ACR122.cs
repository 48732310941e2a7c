/*
 * Drives a PC/SC reader through control commands to the reader itself. Init reads the firmware
 * string and parses a Version from it, sends a PICC operating parameter byte, and then hands over
 * to base.Init. Each device command runs inside RunUsingDirectConnection as a parameterless
 * callback. Setters that need arguments build a small private state object holding this reader and
 * the value, then pass that object's method as the callback. Tag-buzzer support is gated on
 * FirmwareVersion against one threshold built from Bits.Get(5) and Bits.Get(17).
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using DallaRia.Common;
using DallaRia.Nfc.Devices.PCSC;
using Newtonsoft.Json;
using PCSC.Iso7816;

namespace DallaRia.Nfc.Devices
{
	public sealed class ACR122 : PcscDevice
	{
		/// <summary>
		/// Set once by the static constructor to an array with a single filled slot; the array
		/// length and the slot index both come from Bits constants.
		/// </summary>
		internal static string[] DeviceNames;

		/// <summary>
		/// All eight flags are set, so the byte is 1+2+4+8+16+32+64+128 = 255; Init does not send
		/// this constant but the byte from Bits.Get(31).
		/// </summary>
		public const PiccOperatingParameters DefaultPiccOperatingParameter = PiccOperatingParameters.Iso14443TypeA | PiccOperatingParameters.Iso14443TypeB | PiccOperatingParameters.Topaz | PiccOperatingParameters.Felica212 | PiccOperatingParameters.Felica424 | PiccOperatingParameters.PollingInterval250Ms | PiccOperatingParameters.AutoAtsGeneration | PiccOperatingParameters.AutoPiccPolling;

		private PiccOperatingParameters piccOperatingParameter;

		public override DeviceType DeviceType
		{
			get
			{
				return (DeviceType)Bits.Get(0);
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
				return ResourceStrings.GetCachedString(33042);
			}
		}

		internal ACR122(string deviceName, string id) : base(deviceName, id)
		{
		}

		protected override void Init()
		{
			ReadFirmware();
			// Runs after ReadFirmware and before base.Init; each of the two commands opens its own
			// direct connection.
			SetPiccOperatingParameter((PiccOperatingParameters)(byte)Bits.Get(31));
			base.Init();
		}

		/// <summary>
		/// Left out of Newtonsoft.Json output; only SendPiccOperatingParameter assigns it, with the
		/// byte the reader reports back.
		/// </summary>
		[JsonIgnore]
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

		/// <summary>
		/// With no firmware version the answer comes from Bits constants alone. With one, a first
		/// check compares the major part with the threshold major; if that passes, the full version
		/// must be strictly greater than the threshold that EnableTagBuzzer rejects at or below.
		/// </summary>
		public override bool HasTagBuzzer
		{
			get
			{
				Version firmwareVersion = FirmwareVersion;
				int majorSupported;
				if (firmwareVersion == null)
				{
					majorSupported = Bits.Get(0);
				}
				else
				{
					majorSupported = (firmwareVersion.Major < Bits.Get(5) ? 1 : 0) == Bits.Get(0) ? 1 : 0;
				}
				if (majorSupported == 0)
				{
					return Bits.Get(0) != 0;
				}
				Version version = FirmwareVersion;
				if (version == null)
				{
					return Bits.Get(0) != 0;
				}
				return version > new Version(Bits.Get(5), Bits.Get(17));
			}
		}

		private void ReadFirmware()
		{
			RunUsingDirectConnection(ReadFirmwareCore);
		}

		/// <summary>
		/// The state object carries the reader and the flags so the command can run as a callback
		/// with no arguments.
		/// </summary>
		public void SetPiccOperatingParameter(PiccOperatingParameters piccOperatingParameter)
		{
			OperatingParameterState state = new OperatingParameterState();
			state.Reader = this;
			state.OperatingParameter = piccOperatingParameter;
			RunUsingDirectConnection(state.SendPiccOperatingParameter);
		}

		public override void EnableTagBuzzer(bool enabled)
		{
			TagBuzzerState state = new TagBuzzerState();
			state.Reader = this;
			state.Enabled = enabled;
			// Only a known version at or below the threshold is refused; when FirmwareVersion is
			// null the command is still sent.
			if (FirmwareVersion != null && FirmwareVersion <= new Version(Bits.Get(5), Bits.Get(17)))
			{
				throw new NotSupportedException(ResourceStrings.GetCachedString(33055));
			}
			RunUsingDirectConnection(state.SendTagBuzzerCommand);
		}

		static ACR122()
		{
			string[] names = new string[Bits.Get(2)];
			names[Bits.Get(0)] = ResourceStrings.GetCachedString(36513);
			DeviceNames = names;
		}

		private void ReadFirmwareCore()
		{
			// The command goes to the reader as a control command, not to a card, and its ASCII
			// reply is the firmware string.
			CommandApdu apdu = new CommandApdu((IsoCase)Bits.Get(2), Reader.ActiveProtocol)
			{
				CLA = (byte)Bits.Get(31),
				Instruction = (InstructionCode)Bits.Get(0),
				P1 = (byte)Bits.Get(69),
				P2 = (byte)Bits.Get(0),
				Le = Bits.Get(0)
			};
			byte[] response = CardReaderCommands.ControlCommand(Reader, apdu);
			// Null characters are trimmed before the string is stored and matched.
			string firmware = StringHelper.TrimNull(System.Text.Encoding.ASCII.GetString(response));
			Firmware = firmware;
			// On no match FirmwareVersion keeps its earlier value; a null there counts as an
			// unknown version in HasTagBuzzer and EnableTagBuzzer.
			Match match = new Regex(ResourceStrings.GetCachedString(36491)).Match(firmware);
			if (match.Success)
			{
				char major = match.Value.First();
				// The major part is only the first character of the match, so a single digit; the
				// minor part is the rest from index Bits.Get(2). int.Parse throws FormatException
				// if either part is not numeric.
				FirmwareVersion = new Version(int.Parse(major.ToString()), int.Parse(match.Value.Substring(Bits.Get(2))));
			}
		}

		private sealed class OperatingParameterState
		{
			public PiccOperatingParameters OperatingParameter;

			public ACR122 Reader;

			internal void SendPiccOperatingParameter()
			{
				CommandApdu apdu = new CommandApdu((IsoCase)Bits.Get(2), Reader.Reader.ActiveProtocol)
				{
					CLA = (byte)Bits.Get(31),
					Instruction = (InstructionCode)Bits.Get(0),
					P1 = (byte)Bits.Get(70),
					P2 = (byte)OperatingParameter,
					Le = Bits.Get(0)
				};
				byte[] response = CardReaderCommands.ControlCommand(Reader.Reader, apdu);
				// The property takes the byte the reader returns, so it reflects the reader's
				// reported setting; a shorter reply throws IndexOutOfRangeException.
				Reader.PiccOperatingParameter = (PiccOperatingParameters)response[Bits.Get(2)];
			}
		}

		private sealed class TagBuzzerState
		{
			public bool Enabled;

			public ACR122 Reader;

			internal void SendTagBuzzerCommand()
			{
				CommandApdu apdu = new CommandApdu((IsoCase)Bits.Get(2), Reader.Reader.ActiveProtocol)
				{
					CLA = (byte)Bits.Get(31),
					Instruction = (InstructionCode)Bits.Get(0),
					P1 = (byte)Bits.Get(71)
				};
				// P2 is one of two Bits constants, chosen by Enabled.
				apdu.P2 = (byte)(Enabled ? Bits.Get(31) : Bits.Get(0));
				apdu.Le = Bits.Get(0);
				// The first reply byte must equal the Bits.Get(18) status byte; any other value
				// raises a plain Exception.
				if (CardReaderCommands.ControlCommand(Reader.Reader, apdu)[Bits.Get(0)] != Bits.Get(18))
				{
					throw new Exception(ResourceStrings.GetCachedString(36499));
				}
			}
		}

		/// <summary>
		/// Each member is one bit of the byte sent as P2, and the EnumMember values give the names
		/// written when the enum is serialised.
		/// </summary>
		[Flags]
		public enum PiccOperatingParameters : byte
		{
			[EnumMember(Value = "ISO14443_TYPE_A")]
			Iso14443TypeA = 1,
			[EnumMember(Value = "ISO14443_TYPE_B")]
			Iso14443TypeB = 2,
			[EnumMember(Value = "TOPAZ")]
			Topaz = 4,
			[EnumMember(Value = "FELICA_212")]
			Felica212 = 8,
			[EnumMember(Value = "FELICA_424")]
			Felica424 = 16,
			[EnumMember(Value = "POLLING_INTERVAL_250MS")]
			PollingInterval250Ms = 32,
			[EnumMember(Value = "AUTO_ATS_GENERATION")]
			AutoAtsGeneration = 64,
			[EnumMember(Value = "AUTO_PICC_POLLING")]
			AutoPiccPolling = 128
		}
	}
}
