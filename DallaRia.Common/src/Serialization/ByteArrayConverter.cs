using Newtonsoft.Json;
using System;
using DallaRia.Common.Properties;

namespace DallaRia.Common.Serialization
{
	/// <summary>
	/// Writes byte arrays as hex text instead of Json.NET's default base64, and reads them back the
	/// same way.
	/// </summary>
	public sealed class ByteArrayConverter:JsonConverter
	{
		/// <summary>
		/// Determines whether this instance can convert the specified object type.
		/// </summary>
		/// <param name="objectType">Type of the object.</param>
		/// <returns>
		///   <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanConvert(Type objectType)
		{
			// Exact type match only. Other collection types of bytes are not handled.
			return objectType==typeof(byte[]);
		}

		/// <summary>
		/// Writes the JSON representation of the object.
		/// </summary>
		/// <param name="writer"><see cref="JsonWriter"/> to write to.</param>
		/// <param name="value">The value.</param>
		/// <param name="serializer">The calling serializer.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// A null array is written as JSON null, and ReadJson maps null back to null.
			if(value==null)
			{
				writer.WriteNull();
				return;
			}
			// ToHexString gives null for an empty array, which is written as "" so it reads back empty.
			string hexString=PrimitiveHelper.ToHexString((byte[])value) ?? string.Empty;
			writer.WriteValue(hexString);
		}

		/// <summary>
		/// Reads the JSON representation of the object.
		/// </summary>
		/// <param name="reader"><see cref="JsonReader"/> to read from.</param>
		/// <param name="objectType">Type of the object.</param>
		/// <param name="existingValue">The existing value of object being read.</param>
		/// <param name="serializer">The calling serializer.</param>
		/// <returns>The object value.</returns>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if(reader.TokenType==JsonToken.Null) return null;
			// Only null and string tokens are accepted. Anything else, such as a number array,
			// throws with the token type in the message.
			if(reader.TokenType!=JsonToken.String) throw new JsonSerializationException(String.Format(Resources.BYTE_ARRAY__ERROR_READING, reader.TokenType));
			return StringHelper.FromHexString(StringHelper.TrimNull((string)reader.Value));
		}
	}
}
