/*
 * Holds the PC/SC reader handle for a named device and maps open, close and disposal onto it.
 * OpenConnection connects in shared mode, ConnectExclusive in direct mode, and CloseConnection
 * disconnects only when the reader reports a connection.
 */
using DallaRia.Common;
using DallaRia.Nfc.TagTech;
using PCSC;

namespace DallaRia.Nfc.Devices.PCSC
{
	public abstract class SmartCardDevice : Device
	{
		#region Variables

		private SCardReader _reader;

		#endregion

		#region Properties

		internal SCardReader Reader
		{
			get { return _reader; }
			private set { _reader = value; }
		}

		#endregion

		protected SmartCardDevice(string deviceName, string id) :
			base(deviceName, id)
		{
			// The reader is bound to the card context held by DeviceManager.Instance, so that
			// context must exist before any device is constructed.
			Reader = new SCardReader(DeviceManager.Instance.CardContext);
		}

		#region Methods

		public override void Dispose()
		{
			if (Disposed)
			{
				return;
			}

			if (Reader != null)
			{
				Reader.Dispose();
				Reader = null;
			}

			// Sets Disposed itself, so a second Dispose call returns early.
			Disposed = true;
		}

		internal override bool IsOpen => Reader.IsConnected;

		internal override void OpenConnection()
		{
			CardReaderCommands.ConnectShared(Reader, DeviceName);
		}

		internal void ConnectExclusive()
		{
			CardReaderCommands.ConnectExclusive(Reader, DeviceName);
		}

		internal override void CloseConnection()
		{
			if (IsOpen)
			{
				CardReaderCommands.Disconnect(Reader);
			}
		}

		#endregion
	}
}
