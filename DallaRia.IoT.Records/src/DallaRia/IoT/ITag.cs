namespace DallaRia.IoT
{
	/// <summary>
	/// The text encoding of a text record.
	/// </summary>
	public enum EncodingType
	{
		UTF8,

		UTF16
	}

	/// <summary>
	/// The radio technology a tag is read with.
	/// </summary>
	public enum TagTech
	{
		NfcA
	}

	/// <summary>
	/// A tag and the records it holds.
	/// </summary>
	public interface ITag
	{
		TagTech Technology { get; }

		string ToJson(bool pretty);
	}
}
