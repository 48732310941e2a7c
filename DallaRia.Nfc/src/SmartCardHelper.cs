/*
 * Wraps the raw PC/SC calls used by the devices: connect, disconnect, status, reader control, and
 * ISO 7816 APDU exchange. Every call that returns an SCardError throws on anything other than
 * Success. ConnectExclusive raises NfcException when no card is present and a plain Exception for
 * other errors. APDU helpers build a command from the reader's active protocol and send it through
 * Transmit, which returns only the response data.
 */
using System;
using System.Linq;
using DallaRia.Nfc;
using DallaRia.Nfc.Devices.PCSC;
using PCSC;
using PCSC.Iso7816;

internal struct CardStatus
{
	#region Properties

	public string ReaderName { get; }
	public SCardState State { get; }
	public SCardProtocol Protocol { get; }
	public ATR Atr { get; }

	#endregion

	#region Constructors

	public CardStatus(string[] readerNames, SCardState state, SCardProtocol protocol, byte[] atr)
	{
		// Takes the first reader name, or null when the array is empty.
		ReaderName = readerNames.FirstOrDefault();
		Atr = new ATR(atr);
		Protocol = protocol;
		State = state;
	}

	#endregion
}

internal sealed class CardReaderCommands
{
	#region Variables

	internal static readonly IntPtr ControlCode = new IntPtr(0x003136B0);

	#endregion

	#region Methods

	public static void ConnectShared(SCardReader reader, string device)
	{
		SCardError error = reader.Connect(device, SCardShareMode.Shared,
			SCardProtocol.Any);
		if (error == SCardError.Success)
		{
			return;
		}
		throw new Exception(SCardHelper.StringifyError(error));
	}

	public static void ConnectExclusive(SCardReader reader, string device)
	{
		SCardError error = reader.Connect(device, SCardShareMode.Direct, SCardProtocol.Unset);
		if (error == SCardError.Success)
		{
			return;
		}
		if (error == SCardError.NoSmartcard)
		{
			throw new NfcException(DallaRia.Common.Errors.Severity.Error, new InvalidOperationException(AppMessages.PCSC_General_NoCard));
		}
		throw new Exception(SCardHelper.StringifyError(error));
	}

	public static void Disconnect(SCardReader reader)
	{
		SCardError error = reader.Disconnect(SCardReaderDisposition.Leave);
		if (error != SCardError.Success)
		{
			throw new Exception(SCardHelper.StringifyError(error));
		}
	}

	/// <summary>
	///     Elementary Control Signal
	/// </summary>
	public static byte[] ControlCommand(SCardReader reader, CommandApdu apdu)
	{
		// The reply buffer is 256 bytes and is passed by reference, so the reader call may replace
		// it; that buffer is what the method returns.
		byte[] resultBuf = new byte[0x100];

		SCardError error = reader.Control(ControlCode, apdu.ToArray(), ref resultBuf);
		if (error != SCardError.Success)
		{
			throw new Exception(SCardHelper.StringifyError(error));
		}
		return resultBuf;
	}

	/// <summary>
	///     Higher Level Protocol on APDU layer
	/// </summary>
	public static byte[] Transmit(SCardReader reader, CommandApdu apdu)
	{
		// Stays null when the response carries no data, so callers such as GetUid and ReadBinary
		// can receive null.
		byte[] responseBuf = null;
		// The IsoReader is disposed after each exchange.
		using (var isoReader = new IsoReader(reader, false))
		{
			Response response = isoReader.Transmit(apdu);
			if (response.HasData)
			{
				responseBuf = response.GetData();
			}
		}
		return responseBuf;
	}

	public static byte[] GetUid(SCardReader reader)
	{
		// The UID is read with GET DATA using P1 = 0.
		return GetData(reader, 0);
	}

	public static byte[] GetData(SCardReader reader, byte p1)
	{
		CommandApdu apdu = new CommandApdu(IsoCase.Case2Short, reader.ActiveProtocol)
		{
			CLA = AppConstants.PCSC_CMDCLASS_GENERAL,
			Instruction = InstructionCode.GetData,
			P1 = p1,
			P2 = 0x00,
			Le = 0
		};

		return Transmit(reader, apdu);
	}

	public static byte[] ReadBinary(SCardReader reader, int page)
	{
		CommandApdu apdu = new CommandApdu(IsoCase.Case2Short, reader.ActiveProtocol)
		{
			CLA = AppConstants.PCSC_CMDCLASS_GENERAL,
			Instruction = InstructionCode.ReadBinary,
			P1 = 0x00,
			P2 = (byte) page,
			Le = AppConstants.PCSC_ReadBlockSize
		};

		return Transmit(reader, apdu);
	}

	public static void UpdateBinary(SCardReader reader, int page, byte[] data)
	{
		// Case 4 sends the data with the command; P1 keeps its default, and the page goes in P2 as
		// a byte, just as in ReadBinary.
		var apdu = new CommandApdu(IsoCase.Case4Short, reader.ActiveProtocol)
		{
			CLA = AppConstants.PCSC_CMDCLASS_GENERAL,
			Instruction = InstructionCode.UpdateBinary,
			P2 = (byte) page,
			Data = data
		};

		Transmit(reader, apdu);
	}

	public static CardStatus GetStatus(SCardReader reader)
	{
		string[] readerNames;
		SCardState state;
		SCardProtocol protocol;
		byte[] atr;

		// Reads the reader names, card state, protocol and ATR in one call and wraps them in a
		// CardStatus.
		SCardError error = reader.Status(out readerNames, out state, out protocol, out atr);
		if (error != SCardError.Success)
		{
			throw new Exception(SCardHelper.StringifyError(error));
		}
		return new CardStatus(readerNames, state, protocol, atr);
	}

	#endregion
}
