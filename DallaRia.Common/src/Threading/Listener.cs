using DallaRia.Common.Errors;
using System;
using System.Threading;

namespace DallaRia.Common.Threading
{
	/// <summary>
	/// Provides a "tick" timer that invokes an event at a regular interval.
	/// </summary>
	public sealed class Listener:DisposableBaseObject
	{
		public Listener()
		{
			Interval=TimeSpan.FromSeconds(1);
			// The timer starts disarmed, and its period is always Infinite, so each tick is a
			// one-shot callback that is re-armed only after the handlers finish. Ticks therefore
			// never overlap.
			timer=new Timer(OnTimerTick, null, Timeout.Infinite, Timeout.Infinite);
		}

		public override void Dispose()
		{
			if(Disposed) return;
			// Stop first so the timer is disarmed before it is disposed.
			this.Stop();

			lock(syncRoot)
			{
				if(timer!=null) timer.Dispose();
			}
			base.Dispose();
		}

		/// <summary>
		/// Occurs at a regular interval, set by <see cref="Interval"/>.
		/// </summary>
		public event EventHandler<EventArgs> Tick;

		/// <summary>
		/// Gets or sets the interval at which the <see cref="Tick"/> event occurs, use 
		/// <see cref="Timeout.Infinite"/> to disable interval.
		/// </summary>
		public TimeSpan Interval
		{
			get{ return this.interval; }
			set{ this.interval=value; }
		}

		/// <summary>
		/// Determines whether this instance is running.
		/// </summary>
		public bool IsRunning()
		{
			return this.isRunning;
		}

		/// <summary>
		/// Starts the <see cref="Listener"/> instance.
		/// </summary>
		public void Start()
		{
			if(this.IsRunning()) return;
			this.CreateTimer();
			this.isRunning=true;
		}

		/// <summary>
		/// Stops the <see cref="Listener"/> instance.
		/// </summary>
		public void Stop()
		{
			if(!this.IsRunning()) return;
			lock(this.syncRoot)
			{
				if(this.IsRunning())
				{
					this.DestroyTimer();
					this.isRunning=false;
				}
			}
		}

		private void OnTimerTick(object state)
		{
			if(Disposed) return;
			if(!this.IsRunning()) return;
			// Disarm before raising Tick so a slow handler cannot receive another callback while
			// it is still running.
			this.DestroyTimer();

			if(this.Tick!=null)
			{
				if(!Disposed)
				{
					// Handler exceptions go to TickException and are not rethrown, so the tick
					// loop keeps going. They are dropped if no one subscribes.
					try{ this.Tick(this, new EventArgs()); }
					catch(Exception x){ this.OnTickException(x); }
				}
			}
			// Re-arm only if Stop was not called during the handlers. Interval is read again here,
			// so a change takes effect on the next tick.
			if(this.IsRunning()) this.CreateTimer();
		}

		private void CreateTimer()
		{
			// Fractional milliseconds are truncated, so 1.5 s becomes 1500 ms. In the designer the
			// timer is never armed and Tick never fires.
			lock(this.syncRoot) if(!Helper.IsDesigner()) this.timer.Change((Int64)Interval.TotalMilliseconds, Timeout.Infinite);
		}

		private void DestroyTimer()
		{
			lock(this.syncRoot) this.timer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		private Timer timer;
		private TimeSpan interval;
		private bool isRunning;

		/// <summary>
		/// Occurs when an exception is thrown during the tick event.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> TickException;
		private void OnTickException(Exception ex)
		{
			EventHandler<ExceptionEventArgs> handler=this.TickException;
			if(handler!=null)
				handler(this, new ExceptionEventArgs(ex));
		}
		private readonly object syncRoot=new object();
	}
}
