namespace DallaRia.Nfc.TagTech
{
    /// <summary>
    /// The capability container of an NFC Forum Type 2 tag, its page 3: magic number, version,
    /// size of the data area in units of 8 bytes, and access conditions.
    /// </summary>
    internal sealed class Type2CapabilityContainer : CapabilityContainer
    {
        internal Type2CapabilityContainer(byte[] value)
            : base(value)
        {
        }

        public override int MemorySize => Value[2] * 8;

        /// <summary>
        /// Sets the write-access bits, which makes the data area read-only.
        /// </summary>
        internal void SetLocked() => Value[3] |= LockedFlag;
    }
}
