using DallaRia.Nfc.Devices;

namespace DallaRia.Nfc.Tech
{
    /// <summary>
    /// Represents an unformatted and unknown type of tag
    /// such that you have access to all the pages in memory
    /// and can write generic data to it.
    /// </summary>
    public class UnformattedTechnology : BaseTechnology
    {
        /// <summary>
        /// Constructs the new instance of UnformattedTechnology.
        /// </summary>
        /// <param name="device">Reader or Card.</param>
        /// <param name="tagInfo">Tag information.</param>
        internal UnformattedTechnology(Device device, TagInformation tagInfo)
            : base(device, tagInfo)
        {
        }

        /// <summary>
        /// Factory method for instantiating a connected
        /// NFC technology tag.
        /// </summary>
        /// <param name="device">Device representing reader or card.</param>
        /// <param name="tagInfo">Fully discovered and valid tag information.</param>
        /// <returns>The connected technology.</returns>
        public static UnformattedTechnology Connect(Device device, TagInformation tagInfo)
        {
            var nfc = new UnformattedTechnology(device, tagInfo);
            nfc.Connect();
            return nfc;
        }

        /// <summary>
        /// Reads all of the data from the tag.
        /// </summary>
        /// <returns>The data read from the tag.</returns>
        public byte[] ReadTagData()
        {
            return Driver.ReadData(Driver.CurrentTag.MemorySize, false);
        }

        /// <summary>
        /// Reads the provided size of bytes from
        /// the tag's memory area.
        /// </summary>
        /// <param name="size">Number of bytes to return.</param>
        /// <returns>Bytes read.</returns>
        public byte[] ReadTagData(int size)
        {
            // Zero and exactly MemorySize are both accepted.
            if (size > Driver.CurrentTag.MemorySize || size < 0)
                throw new System.ArgumentException(ResourceStrings.GetCachedString(34391));

            // Unlike the whole-memory read, the second argument here comes from Bits.Get(2) rather
            // than being fixed to false.
            return Driver.ReadData(size, Bits.Get(2) != 0);
        }

        /// <summary>
        /// Writes data to the tag.
        /// </summary>
        /// <param name="data">Data to write.</param>
        /// <param name="clear">If true then will null pad the remainder of the memory after the provided array. Defaults to true.</param>
        public void WriteTagData(byte[] data, bool clear = true)
        {
            // The lock check runs before the size check, so a locked tag throws
            // InvalidOperationException even for oversized data.
            if (Driver.CurrentTag.Locked)
                throw new System.InvalidOperationException(ResourceStrings.GetCachedString(34394));

            if (data.Length > Driver.CurrentTag.MemorySize)
                throw new System.ArgumentException(ResourceStrings.GetCachedString(34731));

            // Padding happens only when clear is set and data is shorter than memory, so stale
            // bytes past the data get zeroed. For example, with 100 bytes of memory and 10 of
            // data, 100 bytes are written and the last 90 are zero.
            if (clear && data.Length < Driver.CurrentTag.MemorySize)
            {
                var padded = new byte[Driver.CurrentTag.MemorySize];
                data.CopyTo(padded, 0);
                data = padded;
            }

            Driver.WriteBlock(data);
        }

        /// <summary>
        /// Locks the tag creating a read only tag.
        /// </summary>
        /// <remarks>It is impossible to unlock a tag once locked.</remarks>
        public override void Lock()
        {
            // This cannot be undone.
            Driver.LockCore(false);
        }
    }
}
