/*
 * Wraps the raw ATR bytes a card reports, alongside its tag technology and card name, and gives
 * value equality over those bytes. Equality and hashing both use only the byte contents, so two
 * instances holding equal byte sequences compare equal, and ToString renders them as hex.
 */
using System.Collections;
using DallaRia.Common;
using DallaRia.Nfc.TagTech;

namespace DallaRia.Nfc.Devices.PCSC
{
	public sealed partial class ATR : BaseObject
	{
		#region Variables

		private byte[] _value;
		private TagTechnology _tagTechnology;
		private CardName _cardName;

		#endregion

		#region Properties

		public byte[] Value
		{
			get { return _value; }
			private set { _value = value; }
		}

		public TagTechnology TagTechnology
		{
			get { return _tagTechnology; }
			private set { _tagTechnology = value; }
		}

		public CardName CardName
		{
			get { return _cardName; }
			private set { _cardName = value; }
		}

		#endregion

		internal ATR()
		{
		}

		#region Methods

		/// <summary>
		/// Returns false for anything that fails the type check, then compares the two Value
		/// sequences element by element.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (Equality.Type<ATR>(this, obj) == false)
			{
				return false;
			}

			ATR other = obj as ATR;
			return Equality.Enumerable<byte>(Value, other.Value);
		}

		/// <summary>
		/// Hashes the array contents rather than its reference, so it matches Equals; a null Value
		/// falls back to the object hash.
		/// </summary>
		public override int GetHashCode()
		{
			if (Value == null)
			{
				return base.GetHashCode();
			}

			return StructuralComparisons.StructuralEqualityComparer.GetHashCode(Value);
		}

		public override string ToString()
		{
			return StringHelper.TrimNull(PrimitiveHelper.ToHexString(Value, true));
		}

		#endregion
	}
}
