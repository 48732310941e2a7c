using System.Collections.Generic;
using DallaRia.IoT.Records;
using DallaRia.Common;

namespace DallaRia.IoT
{
	public class Tag : BaseObject, ITag
	{
		string id;

		/// <summary>
		/// Gets or sets the tag identifier.
		/// </summary>
		/// <value>The tag identifier.</value>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		bool locked;

		/// <summary>
		/// Gets or sets whether this tag is locked or not.
		/// </summary>
		/// <value>A bool value indicating whether this tag is locked or not.</value>
		public bool Locked
		{
			get { return locked; }
			set { locked = value; }
		}

		IEnumerable<Record> records;

		/// <summary>
		/// Gets or sets the records.
		/// </summary>
		/// <value>The records.</value>
		public IEnumerable<Record> Records
		{
			get { return records; }
			set { records = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Tag"/> class.
		/// </summary>
		/// <param name="id">The tag identifier.</param>
		/// <param name="locked">
		/// A bool value indicating whether this tag is locked or not.
		/// </param>
		/// <param name="records">The records.</param>
		public Tag (string id, bool locked, IEnumerable<Record> records)
		{
			this.Id = id;
			this.Locked = locked;
			// The sequence is kept by reference, so a lazy query is re-evaluated on each
			// enumeration.
			this.Records = records;
		}

		/// <summary>
		/// Always reports NfcA whatever the tag holds; explicit, so reachable only through ITag.
		/// </summary>
		TagTech ITag.Technology
		{
			get { return TagTech.NfcA; }
		}

		/// <summary>
		/// Passes the pretty flag straight to the BaseObject serializer.
		/// </summary>
		string ITag.ToJson (bool pretty)
		{
			return base.ToJson (pretty);
		}
	}
}
