using System;
using System.Collections.Generic;
using System.Linq;

namespace DallaRia.Nfc.Devices
{
    public abstract partial class Device
    {
        /// <summary>
        /// The chip types a reader supports unless it names its own: every known chip type.
        /// </summary>
        internal static IEnumerable<ChipType> ChipTypes => Enum.GetValues<ChipType>().Where(chipType => chipType != ChipType.Unknown);
    }
}
