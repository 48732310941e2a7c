using DallaRia.Common;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;


namespace DallaRia.Common
{
	/// <summary>
	/// An object that has been implemented to be disposable
	/// </summary>
	[Serializable]
	public class DisposableBaseObject : BaseObject, IDisposable
	{
		/// <summary>
		/// The base Dispose only sets this flag. Releasing any resources is left to overrides.
		/// </summary>
		private bool _disposed;


		/// <summary>
		/// Shows if this object has been disposed
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		[NotMapped]
		[Browsable(false)]
		public bool Disposed
		{
			get
			{
				return _disposed;
			}
			private set
			{
				_disposed = value;
			}
		}


		#region Constructor
		public DisposableBaseObject()
		{
		}
		#endregion Constructor


		#region Methods
			#region Public
				
			/// <summary>
			/// Disposes of unmanaged resources included within this object.
			/// </summary>
			public virtual void Dispose()
			{
				// A second call does nothing, so Dispose may be called any number of times.
				if (Disposed)
					return;
			
				Disposed = true;
			}
			#endregion Public
		#endregion Methods
	}//DisposableBaseObject
}//DallaRia.Common
