using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DallaRia.Common;
using DallaRia.Common.Threading;
using DallaRia.Common.Errors;
using PCSC;

namespace DallaRia.Nfc.Devices
{
	/// <summary>
	///     Creates Nfc Device instances.
	/// </summary>
	public sealed class DeviceManager : DisposableBaseObject
	{
		/// <summary>
		///     Gets the singleton instance of DeviceManager.
		/// </summary>
		public static DeviceManager Instance => _instance;

		// PCSC Smart Card Context used to query attached NFC devices
		internal SCardContext CardContext { get; private set; }

		// A list of NFC Devices currently attached
		private List<Device> _devices;

		// Used to poll the PCSC driver for changes to the atached devices
		private readonly Listener _listener;

		// Lock used when firing device change events and changing the listening state
		private readonly object _devicechangefiredlock = new object();

		// Lock used when reading or changing the devices list, so refreshes and Dispose never overlap
		private readonly object _deviceslock = new object();

		// Checks every so often to look for changes to the attached devices
		private static TimeSpan _attacheddevice_checkinterval = TimeSpan.FromSeconds( 5 );

		// Indicates that the devices already known should be reported once after listening starts
		private bool _devicechangesfireonce;

		// Indicates that device change events should be triggered while listening
		private bool _devicechangesfire;

		/// <summary>
		/// This field must stay after _attacheddevice_checkinterval. Static initializers run in
		/// textual order, and the constructor reads that interval, so moving this line above it
		/// would give the listener a zero interval.
		/// </summary>
		private static readonly DeviceManager _instance = new DeviceManager();
		private static readonly Destructor _destructor = new Destructor( () => Instance.Dispose() );

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceManager"/> class.
		/// </summary>
		private DeviceManager()
		{
			// This runs inside the static initializer, so a failure here reaches callers wrapped
			// in a TypeInitializationException on first use of DeviceManager.
			NfcHelper.ValidateLicense();

			// Initialize the collection
			_devices = new List<Device>();

			// Establish the context for the first time
			CardContext = new SCardContext();
			CardContext.Establish( SCardScope.System );

			// Initialize to listen to attached device changes
			// see http://stackoverflow.com/questions/12804020/how-to-handle-reader-connect-with-pc-sc
			_listener = new Listener();
			_listener.Interval = _attacheddevice_checkinterval;

			// In the designer no handlers are attached, so ticks never refresh the devices.
			if( !DallaRia.Common.Helper.IsDesigner() )
			{
				_listener.Tick += ListenerTick;
				_listener.TickException += ListenerException;
			}
		}

		#region Events

		/// <summary>
		///     Invoked when an new device is attached.
		/// </summary>
		public event TypedEventHandler<DeviceManager, Device> DeviceAdded;

		/// <summary>
		///     Invoked when an device is detached.
		/// </summary>
		public event TypedEventHandler<DeviceManager, Device> DeviceRemoved;

		#endregion

		#region Methods

		/// <summary>
		///     Gets a list of NFC Devices currently attached.
		/// </summary>
		/// <returns>An IEnumerable of NFC devices as an IENumerable.</returns>
		public IEnumerable<Device> GetDevices()
		{
			// Refresh devices
			RefreshDevices();

			// Return a copy of the devices, which later refreshes leave unchanged
			lock( _deviceslock )
				return _devices.ToList();
		}

		/// <summary>
		///     Gets a list of NFC Devices currently attached.
		/// </summary>
		/// <returns>An IEnumerable of NFC devices as a task.</returns>
		public async Task<IEnumerable<Device>> GetDevicesAsync()
		{
			// Callers get a copy of the list, which later refreshes leave unchanged.
			await Task.Run(() => RefreshDevices() );
			lock( _deviceslock )
				return _devices.ToList();
		}

		/// <summary>
		///     Actual internal implementation to refresh the devices list local to this object.
		/// </summary>
		private void RefreshDevices()
		{
			// One refresh at a time, and never while Dispose runs
			lock( _deviceslock )
			{
				// Nothing to do once disposed
				if( Disposed )
					return;

				// Re-establish the context if it is no longer valid
				if( !CardContext.IsValid() )
					CardContext.ReEstablish();

				// Get set of all device names attached, and difference in current device
				var cur = CardContext.GetReaders().ToList();
				// Snapshot taken before any change, so attached, removed and unchanged all compare
				// against the same state. Except and Intersect use the default case-sensitive string
				// comparison.
				var last = _devices.Select( (x) => x.DeviceName ).ToList();

				// What was attached? (last doesn't contain the device names from current)
				var attached = cur.Except( last ).ToList();

				// What was removed? (cur doesn't contain the device names from last)
				var removed = last.Except( cur ).ToList();

				// What was unchanged? (removed and attached are removed from both sets)
				var unchanged = cur.Intersect( last ).ToList();

				// Stop the cert prop service when an attached device occurs
				if( attached.Any() )
				{
					// This runs on every refresh that sees a new name, even if Device.Create returns
					// null. Names that fail to create are never added, so they show up as attached
					// again on each later refresh.
					NfcHelper.StopCertPropSvc();

					// Process attached devices
					foreach( var deviceName in attached )
					{
						// Create Device instance
						var device = Device.Create( deviceName );

						// Ensure all is ok
						if( device != null )
						{
							// Add device
							_devices.Add( device );

							// Invoke events
							if( _devicechangesfire )
							{
								// Handlers run on the listener's thread or the Task.Run thread, never
								// on the caller's thread.
								DeviceAdded?.Invoke( this, device );
							}
						}
					}
				}

				// Process removed devices
				if( removed.Any() )
				{
					foreach( var deviceName in removed )
					{
						// Get the device
						var device = _devices.SingleOrDefault( (x) => x.DeviceName == deviceName );

						if( device != null )
						{
							// Remove the device
							_devices.Remove( device );

							// Invoke events
							if( _devicechangesfire )
							{
								// The device is raised before it is disposed, so handlers can still
								// read it here.
								DeviceRemoved?.Invoke( this, device );
							}

							// Dispose of removed device
							device.Dispose();
						}
					}
				}

				// Specified in start to report the already known devices once
				lock( _devicechangefiredlock )
				{
					// Process unchanged devices
					if( _devicechangesfireonce )
					{
						// Unchanged was computed before this refresh added anything, so devices
						// attached in the same pass are not reported a second time; they already got
						// DeviceAdded above.
						foreach( var deviceName2 in unchanged )
						{
							// Get the device
							var device2 = _devices.SingleOrDefault( (x) => x.DeviceName == deviceName2 );

							// Invoke DeviceAdded
							if( device2 != null )
							{
								// This fires even when _devicechangesfire is false. It runs under the
								// lock, so Start and Stop calls wait until these handlers return.
								DeviceAdded?.Invoke( this, device2 );
							}
						}

						// Was this the first fire?
						_devicechangesfireonce = false;
					}
				}
			}
		}

		/// <summary>
		///     Begins to listen to the PCSC driver for any changes to attached NFC devices.
		/// </summary>
		public void StartListenDevices()
		{
			// Don't let any other call affect the state
			lock( _devicechangefiredlock )
			{
				// If not listening, start listenening
				if( !_listener.IsRunning() )
				{
					// Set flag to report the known devices once
					_devicechangesfireonce = true;

					// Set flag to fire device change events
					_devicechangesfire = true;

					// Start listening
					_listener.Start();
				}
			}
		}

		/// <summary>
		///     Stops listening to the PCSC driver for any changes to attached NFC devices.
		/// </summary>
		public void StopListenDevices()
		{
			// Don't let any other call affect the state
			lock( _devicechangefiredlock )
			{
				_devicechangesfire = false;

				// Only _devicechangesfire is cleared; a pending one-time report stays set for the
				// next refresh.
				_listener.Stop();
			}
		}

		/// <summary>
		///     Invokes upon each tick to look for changes to the attached NFC Devices.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">Parameter not used.</param>
		private void ListenerTick( object sender, EventArgs e )
		{
			RefreshDevices();
		}

		/// <summary>
		///     Invokes upon any exceptions occuring while looking for changes to the attached NFC Devices.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">Exception args containing the exception.</param>
		private void ListenerException( object sender, ExceptionEventArgs e )
		{
			// Throw native appexception directly
			if( e.Exception is AppException )
				throw e.Exception;

			// Anything else wrap as severe
			throw new NfcException( Severity.Severe, e.Exception );
		}

		#endregion

		#region IDisposable

		/// <summary>
		///     Disposes of managed and unmanaged resources.
		/// </summary>
		public override void Dispose()
		{
			// Waits for a running refresh, and a later one sees Disposed
			lock( _deviceslock )
			{
				// Prevent multiple calls
				if( Disposed )
					return;

				// Dispose of context
				CardContext?.Dispose();
				CardContext = null;

				// Dispose of listener
				if( _listener != null )
				{
					// Stop listenening to event updates
					_listener.Stop();
					// Unsubscribe so the listener cannot call back into this disposed manager.
					_listener.Tick -= ListenerTick;
					_listener.TickException -= ListenerException;
					_listener.Dispose();
				}

				// Dispose of devices
				if( _devices != null )
				{
					// The list is not cleared after its devices are disposed.
					foreach( var device in _devices )
						device.Dispose();
				}

				base.Dispose();
			}
		}

		#endregion
	}
}
