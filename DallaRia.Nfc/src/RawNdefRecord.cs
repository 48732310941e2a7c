/*
 * Reads and writes the type-length-value blocks stored in tag memory. Each block is one format
 * byte, then for most formats a length of one byte or 0xFF plus two bytes, then that many value
 * bytes. ReadRecords walks the session's TagStream from position 0 and collects blocks until the
 * stream ends or a Terminator appears, optionally stopping after an NDEF message block. Serialize
 * writes one block back in the same layout. Equality and hashing compare serialized bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DallaRia.Common;

sealed class RawNdefRecord : BaseObject
{
    /// <summary>
    /// A first length byte equal to this marker means the real length follows in the next two
    /// bytes.
    /// </summary>
    private const byte LongLengthMarker = 0xFF;

    public RawNdefRecord(RecordFormat format, byte[] payload)
    {
        Format = format;
        Payload = payload;
    }

    public static IEnumerable<RawNdefRecord> ReadRecords(DeviceTagSession session, bool stopAfterNdefMessage = false)
    {
        byte[] length = null;

        // The device read size must be a whole number of tag blocks, or the method throws before
        // touching the stream.
        if (session.ConnectedDevice.ReadBlockSize % session.BlockSize != 0)
            throw new InvalidOperationException(string.Format("{0} must be a multiple of {1}", "ReadBlockSize", "BlockSize"));

        var result = new List<RawNdefRecord>();
        // An existing TagStream is reused and rewound, so repeated calls parse from the start of
        // tag memory.
        if (session.TagStream == null)
        {
            session.TagStream = new TagMemoryStream(session);
        }
        else
        {
            session.TagStream.Position = 0;
        }

        var done = false;
        while (!done)
        {
            int v = session.TagStream.ReadByte();
            if (v == -1)
                break;
            var format = (RecordFormat)(byte)v;

            switch (format)
            {
                case RecordFormat.Empty:
                    // Empty bytes are padding with no length, so the loop moves straight to the
                    // next format byte.
                    continue;

                case RecordFormat.LockControl:
                case RecordFormat.MemoryControl:
                case RecordFormat.NdefMessage:
                case RecordFormat.Proprietary:
                    break;

                // A Terminator byte ends parsing without reading a length.
                case RecordFormat.Terminator:
                    done = true;
                    continue;

                default:
                    throw new System.IO.InvalidDataException(string.Format("Datatype '{0}', not supported", format));
            }

            int valueLength = session.TagStream.ReadByte();
            if (valueLength == LongLengthMarker)
            {
                length = new byte[2];
                session.TagStream.ReadExactly(length, 0, length.Length);
                // The two bytes are read high byte first: 0xFF 0x01 0x2C gives 0x01*256 + 0x2C =
                // 300.
                valueLength = (length[0] << 8) + length[1];
            }
            var value = new byte[valueLength];
            session.TagStream.ReadExactly(value, 0, value.Length);
            result.Add(new RawNdefRecord(format, value));
            // An NdefMessage block stops reading only when stopAfterNdefMessage is true; otherwise
            // parsing continues to the end of the stream or a Terminator byte.
            if (format == RecordFormat.NdefMessage)
                done = stopAfterNdefMessage;
        }

        // All blocks are read before returning, so callers get a finished list, not a lazy
        // sequence.
        return result.AsEnumerable();
    }

    /// <summary>
    /// Serializes to just the format byte, since Terminator carries no length or payload.
    /// </summary>
    public static RawNdefRecord TerminatorRecord { get { return new RawNdefRecord(RecordFormat.Terminator, null); } }

    RecordFormat format;
    public RecordFormat Format
    {
        get { return format; }
        private set { format = value; }
    }

    byte[] payload;
    public byte[] Payload
    {
        get { return payload; }
        private set { this.payload = value; }
    }

    public byte[] Serialize()
    {
        // The format byte always comes first; Empty and Terminator stop there with no length or
        // value.
        var data = new List<byte>() { (byte)Format };
        switch (Format)
        {
            case RecordFormat.Empty:
            case RecordFormat.Terminator:
                break;

            case RecordFormat.LockControl:
            case RecordFormat.MemoryControl:
                // LockControl and MemoryControl values must be exactly 3 bytes.
                if (Payload.Length != 3)
                    throw new InvalidOperationException(string.Format("{0} length is invalid for format {1}", nameof(Payload), Format));
                data.Add((byte)Payload.Length);
                data.AddRange(Payload);
                break;

            case RecordFormat.NdefMessage:
            case RecordFormat.Proprietary:
                // Payloads of 254 bytes or fewer fit in one length byte. At 255 or more the code
                // switches to 0xFF plus a two-byte length, so a 300-byte payload serializes as
                // 0xFF, two length bytes, then 300 bytes, 303 in all.
                if (Payload.Length < LongLengthMarker)
                {
                    data.Add((byte)Payload.Length);
                }
                else
                {
                    data.Add(LongLengthMarker);
                    if (Payload.Length >= ushort.MaxValue)
                        throw new InvalidOperationException(string.Format("{0} is too long", nameof(Payload)));
                    else
                        data.AddRange(NetworkBitConveter.GetBytes((ushort)Payload.Length));
                }
                data.AddRange(Payload);
                break;

            default:
                throw new System.IO.InvalidDataException(string.Format("Datatype '{0}', not supported", Format));
        }
        return data.ToArray();
    }

    public override bool Equals(object obj)
    {
        // Serialize throws for a bad payload length, so comparing or hashing such a record throws
        // the same exception.
        if (Equality.Type<RawNdefRecord>(this, obj) == false)
            return false;
        var other = obj as RawNdefRecord;
        return Equality.Enumerable(this.Serialize(), other.Serialize());
    }

    public override int GetHashCode()
    {
        var binary = Serialize();
        if (binary == null)
            return base.GetHashCode();
        unchecked
        {
            int hash = 17;
            foreach (var b in binary)
                hash = hash * 31 + b;
            return hash;
        }
    }

    /// <summary>
    /// Values are the format bytes as stored on the tag; any byte outside this set makes
    /// ReadRecords and Serialize throw InvalidDataException.
    /// </summary>
    public enum RecordFormat : byte
    {
        Empty = 0,
        LockControl = 1,
        MemoryControl = 2,
        NdefMessage = 3,
        Proprietary = 253,
        Terminator = 254,
    }
}
