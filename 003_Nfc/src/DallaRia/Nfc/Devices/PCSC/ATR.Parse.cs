using DallaRia.Common;
using DallaRia.Nfc.TagTech;

namespace DallaRia.Nfc.Devices.PCSC
{
	public sealed partial class ATR
	{
		/// <summary>
		/// The registered application provider id of PC/SC, which a contactless storage card's ATR
		/// carries from byte 7 on.
		/// </summary>
		private static readonly byte[] PcscRid = { 0xA0, 0x00, 0x00, 0x03, 0x06 };

		/// <summary>
		/// Keeps the bytes and reads a PC/SC contactless storage-card ATR: 3B 8F 80 01 80 4F 0C, the
		/// RID, the standard byte, the two card-name bytes (13 and 14), four RFU bytes and the check
		/// byte. Any other ATR, or none, leaves TagTechnology and CardName Unknown.
		/// </summary>
		internal ATR(byte[] value)
		{
			Value = value;

			if (value == null || value.Length < 15 || !value.ContainsBytes(PcscRid, 7))
			{
				return;
			}

			switch ((value[13] << 8) | value[14])
			{
				case 0x0001:
					CardName = CardName.MifareStandard1K;
					TagTechnology = TagTechnology.Mifare;
					break;
				case 0x0002:
					CardName = CardName.MifareStandard4K;
					TagTechnology = TagTechnology.Mifare;
					break;
				case 0x0003:
					CardName = CardName.MifareUltralight;
					TagTechnology = TagTechnology.Type2;
					break;
				case 0x0014:
					CardName = CardName.IcodeSli;
					TagTechnology = TagTechnology.Icode;
					break;
				case 0x0026:
					CardName = CardName.MifareMini;
					TagTechnology = TagTechnology.Mifare;
					break;
				case 0x002F:
					CardName = CardName.Topaz;
					TagTechnology = TagTechnology.Type1;
					break;
				case 0x003A:
					CardName = CardName.MifareUltralightC;
					TagTechnology = TagTechnology.Type2;
					break;
			}
		}
	}
}
