/*
 * Makes deep copies by serializing an object graph to bytes with BinaryFormatter and reading them
 * back, so every object reached must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DallaRia.Common
{
    public static class CloneHelper
    {
    	public static object Clone(object obj)
		{
    		if (obj == null)
    			return null;
    		
    		// The round trip builds a new graph, so the copy shares no references with the source.
    		return FromBinary(ToBinary(obj));
    	}
		
		
		public static T Clone<T>(T obj)
		{
    		return (T)Clone((object)obj);
    	}
		
		
		public static byte[] ToBinary(object obj)
		{
			if (obj == null)
				return null;
			
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				
				formatter.Serialize(stream, obj);
				
				return stream.ToArray();
			}
		}
		
		
		public static T FromBinary<T>(byte[] data)
		{
    		return (T)FromBinary(data);
    	}
		
		
		public static object FromBinary(byte[] data)
		{
			// An empty array is treated like null and is not passed to the formatter.
			if (data == null || data.Length == 0)
				return null;
			
			using (MemoryStream stream = new MemoryStream(data))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				
				stream.Position = 0;
				
				return (formatter.Deserialize(stream));
			}
		}
    }
}
