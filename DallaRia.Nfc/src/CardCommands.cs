/*
 * Builds card-reader command APDUs, sends each one through CardReaderCommands.ControlCommand, and
 * cuts a body out of the reply in TransmitResponseBody, which every method except ParseVersion
 * uses. The command methods share the same CLA, Instruction and P1 and differ mainly in P2 and in
 * whether they send a data field. ParseVersion turns text, such as ReadFirmware's result, into a
 * Version.
 */
using DallaRia.Common;
using PCSC;
using PCSC.Iso7816;
using System;
using System.Text;
using System.Text.RegularExpressions;

internal static class CardCommands
{
    /// <summary>
    /// Decodes the whole response body as ASCII, then passes the text through StringHelper.TrimNull
    /// before returning it.
    /// </summary>
    public static string ReadFirmware(SCardReader reader)
    {
        CommandApdu command = new CommandApdu((IsoCase)Bits.oy(2), reader.ActiveProtocol);
        command.CLA = (byte)Bits.oy(63);
        command.Instruction = (InstructionCode)Bits.oy(0);
        command.P1 = (byte)Bits.oy(0);
        command.P2 = (byte)Bits.oy(46);
        command.Le = Bits.oy(0);
        byte[] response = TransmitResponseBody(reader, command);
        return StringHelper.TrimNull(Encoding.ASCII.GetString(response));
    }

    /// <summary>
    /// Only the regex match is parsed, so text around it is ignored. No match gives null, and a
    /// match that is not a valid version makes Version.Parse throw a FormatException.
    /// </summary>
    public static Version ParseVersion(string text)
    {
        Regex regex = new Regex(ResourceStrings.GetCachedString(33152));
        Match match = regex.Match(text);
        if (match.Success)
        {
            return Version.Parse(match.Value);
        }
        return null;
    }

    /// <summary>
    /// Uses the same header as ReadFirmware except that the caller picks P2, Le is not set, and the
    /// raw body bytes are returned undecoded.
    /// </summary>
    public static byte[] SendCommandWithP2(SCardReader reader, byte p2)
    {
        CommandApdu command = new CommandApdu((IsoCase)Bits.oy(2), reader.ActiveProtocol) { CLA = (byte)Bits.oy(63), Instruction = (InstructionCode)Bits.oy(0), P1 = (byte)Bits.oy(0), P2 = p2 };
        return TransmitResponseBody(reader, command);
    }

    public static byte SendPiccOperatingParameter(SCardReader reader, byte value)
    {
        CommandApdu command = new CommandApdu((IsoCase)Bits.oy(1), reader.ActiveProtocol);
        command.CLA = (byte)Bits.oy(63);
        command.Instruction = (InstructionCode)Bits.oy(0);
        command.P1 = (byte)Bits.oy(0);
        command.P2 = (byte)Bits.oy(52);
        command.Le = Bits.oy(2);
        byte[] data = new byte[Bits.oy(2)];
        // Only the first data byte carries the value. Any further bytes of the new array are
        // sent as zero.
        data[Bits.oy(0)] = value;
        command.Data = data;
        // Only the first body byte is returned, so an empty body throws an
        // IndexOutOfRangeException here.
        return TransmitResponseBody(reader, command)[Bits.oy(0)];
    }

    /// <summary>
    /// Builds the same command as SendPiccOperatingParameter except for P2.
    /// </summary>
    public static byte SendPiccPolling(SCardReader reader, byte value)
    {
        CommandApdu command = new CommandApdu((IsoCase)Bits.oy(1), reader.ActiveProtocol);
        command.CLA = (byte)Bits.oy(63);
        command.Instruction = (InstructionCode)Bits.oy(0);
        command.P1 = (byte)Bits.oy(0);
        command.P2 = (byte)Bits.oy(55);
        command.Le = Bits.oy(2);
        byte[] data = new byte[Bits.oy(2)];
        data[Bits.oy(0)] = value;
        command.Data = data;
        return TransmitResponseBody(reader, command)[Bits.oy(0)];
    }

    /// <summary>
    /// Builds the same command as SendPiccOperatingParameter except for P2.
    /// </summary>
    public static byte SendLedBuzzerBehavior(SCardReader reader, byte value)
    {
        CommandApdu command = new CommandApdu((IsoCase)Bits.oy(1), reader.ActiveProtocol);
        command.CLA = (byte)Bits.oy(63);
        command.Instruction = (InstructionCode)Bits.oy(0);
        command.P1 = (byte)Bits.oy(0);
        command.P2 = (byte)Bits.oy(53);
        command.Le = Bits.oy(2);
        byte[] data = new byte[Bits.oy(2)];
        data[Bits.oy(0)] = value;
        command.Data = data;
        return TransmitResponseBody(reader, command)[Bits.oy(0)];
    }

    public static byte ReadFirstResponseByte(SCardReader reader)
    {
        CommandApdu command = new CommandApdu((IsoCase)Bits.oy(1), reader.ActiveProtocol);
        command.CLA = (byte)Bits.oy(63);
        command.Instruction = (InstructionCode)Bits.oy(0);
        command.P1 = (byte)Bits.oy(0);
        // This uses the same P2 as SendLedBuzzerBehavior but sends no value byte.
        command.P2 = (byte)Bits.oy(53);
        // The data field is an empty array, and the first body byte is the result.
        command.Data = new byte[Bits.oy(0)];
        return TransmitResponseBody(reader, command)[Bits.oy(0)];
    }

    /// <summary>
    /// The body length is read from a fixed position in the raw reply, and that many bytes are then
    /// copied from a fixed start offset. For example, a length byte of 5 yields the five bytes from
    /// that offset. Because the length is a byte, the body can be at most 255 bytes.
    /// </summary>
    internal static byte[] TransmitResponseBody(SCardReader reader, CommandApdu command)
    {
        byte[] response = CardReaderCommands.ControlCommand(reader, command);
        byte length = response[Bits.oy(3)];
        return PrimitiveHelper.Subbyte(response, Bits.oy(15), (int)length);
    }
}
