/*
 * Base for PC/SC readers that turns a reader's card events and status into TagInformation objects.
 * Every card operation opens a connection through SmartCardDevice, issues commands via
 * CardReaderCommands, and closes the connection in a finally block. Card insertions arrive through
 * the monitor's CardInserted event, and GetTags gives an on-demand poll. Dispose unhooks the
 * monitor's events before releasing it and the reader.
 */
using System;
using DallaRia.Common;
using DallaRia.Common.Errors;
using PCSC;
using PCSC.Iso7816;

namespace DallaRia.Nfc.Devices.PCSC
{
	public abstract partial class PcscDevice : SmartCardDevice
	{
		#region Variables

		private static readonly IContextFactory _contextFactory = ContextFactory.Instance;
		private SCardMonitor _monitor;

		#endregion

		#region Properties

		public override int ReadBlockSize => AppConstants.PCSC_ReadBlockSize;

		public override bool HasTagBuzzer => true;

		#endregion

		#region Methods

		/// <summary>
		/// Unsubscribes all four handlers before disposing the monitor so no event reaches a
		/// half-disposed device, then lets the base release the reader.
		/// </summary>
		public override void Dispose()
		{
			if (Disposed)
			{
				return;
			}

			if (_monitor != null)
			{
				_monitor.MonitorException -= MonitorException;
				_monitor.StatusChanged -= StatusChanged;
				_monitor.CardInserted -= CardInserted;
				_monitor.CardRemoved -= CardRemoved;
				_monitor.Dispose();
				_monitor = null;
			}

			base.Dispose();
		}

		public override void StartListenTags()
		{
			_monitor.Start(DeviceName);
		}

		public override void StopListenTags()
		{
			if (_monitor != null)
			{
				_monitor.Cancel();
			}
		}

		private void MonitorException(object sender, PCSCException ex)
		{
		}

		private void StatusChanged(object sender, StatusChangeEventArgs args)
		{
		}

		private void CardRemoved(object sender, CardStatusEventArgs args)
		{
		}

		/// <summary>
		/// Builds the tag while connected, then closes the connection before raising OnTagFound.
		/// The outer finally calls CloseConnection again, which only disconnects if a connection is
		/// still open.
		/// </summary>
		private void CardInserted(object sender, CardStatusEventArgs args)
		{
			ATR atr = null;

			try
			{
				TagInformation tag = null;

				try
				{
					OpenConnection();

					// The cast throws InvalidCastException if the event arguments are not
					// CardEventArgs; the inner finally still closes the connection.
					CardEventArgs ev = (CardEventArgs) args;
					atr = new ATR(ev.Atr);
					tag = new TagInformation(CardReaderCommands.GetUid(Reader), atr);
				}
				finally
				{
					CloseConnection();
				}

				OnTagFound(tag);
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>
		/// NfcException, including the tag-lost case when the card state is not Present, propagates
		/// to the caller; any other failure yields an empty array. The connection is closed in
		/// every case.
		/// </summary>
		public override TagInformation[] GetTags()
		{
			TagInformation[] tags;

			try
			{
				OpenConnection();

				CardStatus status = CardReaderCommands.GetStatus(Reader);
				if (status.State != SCardState.Present)
				{
					throw new NfcException(Severity.Error, AppMessages.Nfc_Scan_TagLost,
						string.Format(AppMessages.Nfc_Scan_TagState, status.State));
				}

				tags = new TagInformation[] {new TagInformation(CardReaderCommands.GetUid(Reader), status.Atr)};
			}
			catch (NfcException)
			{
				throw;
			}
			catch (Exception)
			{
				tags = new TagInformation[] {};
			}
			finally
			{
				CloseConnection();
			}

			return tags;
		}

		internal override byte[] ReadBlock(int page)
		{
			return CardReaderCommands.ReadBinary(Reader, page);
		}

		internal override void WriteBlock(int page, byte[] data)
		{
			CardReaderCommands.UpdateBinary(Reader, page, data);
		}

		/// <summary>
		/// Runs the action on a direct-mode connection and closes it afterwards, even when the
		/// action throws.
		/// </summary>
		protected void RunUsingDirectConnection(Action action)
		{
			ConnectExclusive();

			try
			{
				action();
			}
			finally
			{
				CloseConnection();
			}
		}

		#endregion
	}
}
