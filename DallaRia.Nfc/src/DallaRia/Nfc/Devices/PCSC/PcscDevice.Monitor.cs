using PCSC;

namespace DallaRia.Nfc.Devices.PCSC
{
	public abstract partial class PcscDevice
	{
		/// <summary>
		/// The most bytes one short APDU can ask for; as a byte it reads 00, which a short APDU
		/// takes as 256.
		/// </summary>
		protected static readonly int MaxReadLength = 256;

		/// <summary>
		/// Builds the monitor that watches this reader for tags, with its handlers attached;
		/// StartListenTags starts it.
		/// </summary>
		protected PcscDevice(string deviceName, string id) : base(deviceName, id)
		{
			_monitor = new SCardMonitor(_contextFactory, SCardScope.System);
			_monitor.MonitorException += MonitorException;
			_monitor.StatusChanged += StatusChanged;
			_monitor.CardInserted += CardInserted;
			_monitor.CardRemoved += CardRemoved;
		}

		public override bool IsListenTags()
		{
			return _monitor != null && _monitor.IsMonitoring;
		}
	}
}
