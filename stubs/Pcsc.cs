// Stand-in for PCSC and PCSC.Iso7816, the PC/SC smart-card service and its readers, which these
// machines lack. It holds only the members DallaRia.Nfc calls. No reader is attached: the context
// lists no readers and a connect finds no card. CommandApdu builds the real short-APDU bytes.
using System;
using System.Collections.Generic;

namespace PCSC
{
    public enum SCardError
    {
        Success = 0,
        NoSmartcard = unchecked((int)0x8010000C)
    }

    public enum SCardScope
    {
        System = 2
    }

    public enum SCardShareMode
    {
        Shared = 2,
        Direct = 3
    }

    public enum SCardProtocol
    {
        Unset = 0,
        T0 = 1,
        T1 = 2,
        Any = T0 | T1
    }

    public enum SCardReaderDisposition
    {
        Leave = 0
    }

    public enum SCardState
    {
        Unknown = 0,
        Absent = 1,
        Present = 2
    }

    public static class SCardHelper
    {
        public static string StringifyError(SCardError error)
        {
            return error == SCardError.NoSmartcard ? "No smart card is present in the reader." : error.ToString();
        }
    }

    public class PCSCException : Exception
    {
        public PCSCException(SCardError error) : base(SCardHelper.StringifyError(error))
        {
            SCardError = error;
        }

        public SCardError SCardError { get; }
    }

    public class SCardContext : IDisposable
    {
        private bool established;

        /// <summary>
        /// Ignores the scope and always succeeds, whereas the real context asks the PC/SC service
        /// and fails when that service is not running.
        /// </summary>
        public SCardError Establish(SCardScope scope)
        {
            established = true;
            return SCardError.Success;
        }

        public bool IsValid() => established;

        public SCardError ReEstablish() => Establish(SCardScope.System);

        /// <summary>No PC/SC reader is attached to this machine.</summary>
        public string[] GetReaders() => new string[0];

        public void Dispose() => established = false;
    }

    public interface IContextFactory
    {
        SCardContext Establish(SCardScope scope);
    }

    public sealed class ContextFactory : IContextFactory
    {
        public static readonly ContextFactory Instance = new ContextFactory();

        public SCardContext Establish(SCardScope scope)
        {
            var context = new SCardContext();
            context.Establish(scope);
            return context;
        }
    }

    public class SCardReader : IDisposable
    {
        public SCardReader(SCardContext context)
        {
            Context = context;
        }

        public SCardContext Context { get; }

        /// <summary>Never true here: no card is ever found.</summary>
        public bool IsConnected { get; private set; }

        public SCardProtocol ActiveProtocol { get; private set; }

        /// <summary>
        /// Ignores its arguments and always answers NoSmartcard, so IsConnected stays false and
        /// Transmit and Control fail; the real SCardReader connects when a card lies on the named
        /// reader.
        /// </summary>
        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol) => SCardError.NoSmartcard;

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            IsConnected = false;
            ActiveProtocol = SCardProtocol.Unset;
            return SCardError.Success;
        }

        public SCardError Control(IntPtr controlCode, byte[] sendBuffer, ref byte[] receiveBuffer)
            => IsConnected ? SCardError.Success : SCardError.NoSmartcard;

        public SCardError Status(out string[] readerNames, out SCardState state, out SCardProtocol protocol, out byte[] atr)
        {
            readerNames = new string[0];
            state = SCardState.Absent;
            protocol = SCardProtocol.Unset;
            atr = new byte[0];
            return SCardError.NoSmartcard;
        }

        internal SCardError Transmit(byte[] command, out byte[] response)
        {
            response = new byte[0];
            return IsConnected ? SCardError.Success : SCardError.NoSmartcard;
        }

        public void Dispose() => Disconnect(SCardReaderDisposition.Leave);
    }

    public class StatusChangeEventArgs : EventArgs
    {
        public string ReaderName { get; set; }
        public SCardState LastState { get; set; }
        public SCardState NewState { get; set; }
    }

    public class CardStatusEventArgs : EventArgs
    {
        public string ReaderName { get; set; }
        public SCardState State { get; set; }
    }

    public class CardEventArgs : CardStatusEventArgs
    {
        public byte[] Atr { get; set; }
    }

    /// <summary>
    /// Watches a reader for cards. With no reader attached, it never sees one and raises no event.
    /// </summary>
    public class SCardMonitor : IDisposable
    {
        private readonly IContextFactory factory;
        private readonly SCardScope scope;
        private SCardContext context;

        public SCardMonitor(IContextFactory contextFactory, SCardScope scope)
        {
            factory = contextFactory;
            this.scope = scope;
        }

        public event EventHandler<PCSCException> MonitorException;
        public event EventHandler<StatusChangeEventArgs> StatusChanged;
        public event EventHandler<CardStatusEventArgs> CardInserted;
        public event EventHandler<CardStatusEventArgs> CardRemoved;

        public bool IsMonitoring => context != null;

        /// <summary>
        /// Only opens a context, so that IsMonitoring turns true, and ignores the reader name; the
        /// real monitor watches that reader on its own thread and raises the events above.
        /// </summary>
        public void Start(string readerName)
        {
            Cancel();
            context = factory.Establish(scope);
        }

        public void Cancel()
        {
            context?.Dispose();
            context = null;
        }

        public void Dispose() => Cancel();
    }
}

namespace PCSC.Iso7816
{
    public enum IsoCase
    {
        Case1 = 0,
        Case2Short = 1,
        Case3Short = 2,
        Case4Short = 3
    }

    public enum InstructionCode : byte
    {
        Unknown = 0x00,
        ReadBinary = 0xB0,
        GetData = 0xCA,
        UpdateBinary = 0xD6
    }

    public class CommandApdu
    {
        public CommandApdu(IsoCase isoCase, SCardProtocol protocol)
        {
            Case = isoCase;
            Protocol = protocol;
        }

        public IsoCase Case { get; }
        public SCardProtocol Protocol { get; }
        public byte CLA { get; set; }
        public InstructionCode Instruction { get; set; }
        public byte P1 { get; set; }
        public byte P2 { get; set; }
        /// <summary>Expected response length, 1 to 256; 256 is sent as 00.</summary>
        public int Le { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// The short APDU: CLA INS P1 P2, then Lc and the data (cases 3 and 4), then Le (cases 2 and 4).
        /// </summary>
        public byte[] ToArray()
        {
            var bytes = new List<byte> { CLA, (byte)Instruction, P1, P2 };
            if (Case == IsoCase.Case3Short || Case == IsoCase.Case4Short)
            {
                byte[] data = Data ?? new byte[0];
                if (data.Length == 0 || data.Length > 255)
                    throw new InvalidOperationException("A short APDU carries 1 to 255 data bytes.");
                bytes.Add((byte)data.Length);
                bytes.AddRange(data);
            }
            if (Case == IsoCase.Case2Short || Case == IsoCase.Case4Short)
            {
                if (Le < 0 || Le > 256)
                    throw new InvalidOperationException("A short APDU expects 0 to 256 bytes.");
                bytes.Add((byte)Le);
            }
            return bytes.ToArray();
        }
    }

    public class Response
    {
        public Response(byte[] bytes)
        {
            Bytes = bytes ?? new byte[0];
        }

        public byte[] Bytes { get; }

        /// <summary>The response minus its two status bytes SW1 SW2.</summary>
        public bool HasData => Bytes.Length > 2;

        public byte[] GetData()
        {
            byte[] data = new byte[Math.Max(0, Bytes.Length - 2)];
            Array.Copy(Bytes, data, data.Length);
            return data;
        }
    }

    public class IsoReader : IDisposable
    {
        private readonly SCardReader reader;

        /// <summary>
        /// releaseReaderOnDisposing is ignored and Dispose does nothing, whereas the real IsoReader
        /// releases the reader on disposal when asked to.
        /// </summary>
        public IsoReader(SCardReader reader, bool releaseReaderOnDisposing)
        {
            this.reader = reader;
        }

        /// <summary>Sends the APDU; fails with the reader's error when no card answers.</summary>
        public Response Transmit(CommandApdu apdu)
        {
            SCardError error = reader.Transmit(apdu.ToArray(), out byte[] response);
            if (error != SCardError.Success)
                throw new PCSCException(error);
            return new Response(response);
        }

        public void Dispose()
        {
        }
    }
}
