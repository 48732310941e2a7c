using System.Collections.Generic;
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
		/// The PC/SC card-name codes of the cards CardName knows, with their tag technology.
		/// </summary>
		private static readonly Dictionary<int, (CardName Name, TagTechnology Technology)> Cards = new Dictionary<int, (CardName, TagTechnology)>
		{
			[0x0001] = (CardName.MifareStandard1K, TagTechnology.Mifare),
			[0x0002] = (CardName.MifareStandard4K, TagTechnology.Mifare),
			[0x0003] = (CardName.MifareUltralight, TagTechnology.Type2),
			[0x0014] = (CardName.IcodeSli, TagTechnology.Icode),
			[0x0026] = (CardName.MifareMini, TagTechnology.Mifare),
			[0x002F] = (CardName.Topaz, TagTechnology.Type1),
			[0x003A] = (CardName.MifareUltralightC, TagTechnology.Type2),
		};

		/// <summary>
		/// Keeps the bytes and reads a PC/SC contactless storage-card ATR: 3B 8F 80 01 80 4F 0C, the
		/// RID, the standard byte, the two card-name bytes (13 and 14), four RFU bytes and the check
		/// byte. Any other ATR, or none, leaves TagTechnology and CardName Unknown.
		/// </summary>
		internal ATR(byte[] value)
		{
			Value = value;

			if (value != null && value.Length >= 15 && value.ContainsBytes(PcscRid, 7)
				&& Cards.TryGetValue((value[13] << 8) | value[14], out var card))
			{
				CardName = card.Name;
				TagTechnology = card.Technology;
			}
		}
	}
}
