using DallaRia.Common.Serialization;
using Newtonsoft.Json;
using System;

namespace DallaRia.Common
{
	/// <summary>
	/// Base for serializable objects that can be cloned and written as JSON
	/// </summary>
	[Serializable]
	public class BaseObject
	{
		/// <summary>
		/// Both binary and JSON serialization skip this field, so Clone has to copy the reference
		/// back by hand.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		protected JsonSerializerSettings JsonSerializerSettings;


		public BaseObject()
		{
		}


		public string ToJson(bool pretty = false)
		{
			return JsonHelper.ToJson(this, pretty, JsonSerializerSettings);
		}


		public object Clone()
		{
			BaseObject copy = CloneHelper.Clone<BaseObject>(this);

			// The binary round trip leaves this field null. Without this line the copy would
			// serialize with default settings.
			copy.JsonSerializerSettings = JsonSerializerSettings;

			return copy;
		}
	}//BaseObject
}//DallaRia.Common
