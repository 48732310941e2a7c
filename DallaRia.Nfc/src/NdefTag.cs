using System.Linq;
using DallaRia.Common;
using DallaRia.Nfc;
using DallaRia.Nfc.Devices;
using DallaRia.Nfc.TagTech;

/// <summary>
/// Tag driver for NFC Forum Type 2 tags: 4-byte pages, the static lock bytes in page 2, the
/// capability container in page 3 and the data area from page 4 on. Block addresses are counted
/// in pages from the start of the data area. Reads go through the device's ReadBlock and the
/// TagMemoryStream, writes through the device's WriteBlock.
/// </summary>
internal sealed class NdefTag : DeviceTagSession
{
    private const int PageSize = 4;
    private const int LockPage = 2;
    private const int CapabilityContainerPage = 3;
    private const int DataPage = 4;

    private Type2CapabilityContainer capabilityContainer;

    internal NdefTag(Device device, TagInformation tagInfo)
        : base(device, tagInfo)
    {
    }

    public override TagTechnology Technology => TagInfo.Atr.TagTechnology;

    internal override int BlockSize => PageSize;

    public override bool CanFormat => CurrentTag != null && !CurrentTag.Locked;

    public override bool CanLock => CurrentTag != null && CurrentTag.CanLock;

    /// <summary>
    /// Reads the capability container and describes the tag from it.
    /// </summary>
    protected override void InitializeCore()
    {
        ResetStream();
        CurrentTag = new Tag(TagInfo);
        capabilityContainer = new Type2CapabilityContainer(ConnectedDevice.ReadBlock(CapabilityContainerPage).Subbyte(0, PageSize));
        CurrentTag.MemorySize = capabilityContainer.MemorySize;
        CurrentTag.Formatted = capabilityContainer.FormatState == CapabilityContainer.FormatType.Formatted;
        CurrentTag.Locked = capabilityContainer.IsLocked;
        CurrentTag.CanLock = CurrentTag.CanLock && !CurrentTag.Locked;
    }

    /// <summary>
    /// Writes an empty NDEF message: its TLV with no value, then the terminator TLV.
    /// </summary>
    public override void FormatCore()
    {
        byte[] message = new RawNdefRecord(RawNdefRecord.RecordFormat.NdefMessage, new byte[0]).Serialize();
        WriteBlock(message.Concat(RawNdefRecord.TerminatorRecord.Serialize()).ToArray());
    }

    /// <summary>
    /// Sets the locked flag of the capability container; permanent also sets the static lock bytes,
    /// which nothing can clear again.
    /// </summary>
    public override void LockCore(bool permanent = true)
    {
        capabilityContainer.SetLocked();
        ConnectedDevice.WriteBlock(CapabilityContainerPage, capabilityContainer.Value);

        if (permanent)
        {
            byte[] lockBytes = ConnectedDevice.ReadBlock(LockPage).Subbyte(0, PageSize);
            lockBytes[2] = 0xFF;
            lockBytes[3] = 0xFF;
            ConnectedDevice.WriteBlock(LockPage, lockBytes);
        }

        CurrentTag.Locked = true;
        CurrentTag.CanLock = false;
    }

    /// <summary>
    /// Reads amount bytes of the data area (all of it by default); trimEnd drops trailing zeros.
    /// </summary>
    internal override byte[] ReadData(int? amount = null, bool trimEnd = true)
    {
        int count = amount ?? CurrentTag.MemorySize;
        if (TagStream == null)
        {
            TagStream = new TagMemoryStream(this);
        }

        TagStream.Position = 0;
        byte[] data = new byte[count];
        int length = TagStream.Read(data, 0, count);
        if (trimEnd)
        {
            while (length > 0 && data[length - 1] == 0)
            {
                length--;
            }
        }

        return data.Subbyte(0, length);
    }

    internal override byte[] ReadBlock(int address)
    {
        return ConnectedDevice.ReadBlock(DataPage + address);
    }

    /// <summary>
    /// Writes the data page by page from the start of the data area; a last short page is padded
    /// with zeros.
    /// </summary>
    internal override void WriteBlock(byte[] data)
    {
        for (int offset = 0; offset < data.Length; offset += PageSize)
        {
            ConnectedDevice.WriteBlock(DataPage + offset / PageSize, data.Subbyte(offset, PageSize));
        }

        ResetStream();
    }

    /// <summary>
    /// Overwrites the whole data area with zeros.
    /// </summary>
    internal override void EraseCore()
    {
        WriteBlock(new byte[CurrentTag.MemorySize]);
    }

    /// <summary>
    /// Drops what the stream read before, so the next read comes from the tag.
    /// </summary>
    private void ResetStream()
    {
        TagStream?.Dispose();
        TagStream = null;
    }
}
