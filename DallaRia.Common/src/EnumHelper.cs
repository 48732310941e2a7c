using DallaRia.Common.Globalization;
using System;
using System.ComponentModel;

namespace DallaRia.Common
{
	public static class EnumHelper
	{
		/// <summary>
		/// With localize true, the Description text is returned, looked up in the current culture for
		/// a LocalizedDescriptionAttribute. With localize false, a LocalizedDescriptionAttribute
		/// gives its neutral-language text and a plain DescriptionAttribute its own text.
		/// </summary>
		public static string GetDescription(this Enum e, bool localize = true)
		{
			var descAttr = e.GetDescriptionAttribute();

			if (descAttr != null)
			{
				if (localize)
				{
					return descAttr.Description;
				}

				var locDescAttr = descAttr as LocalizedDescriptionAttribute;//AKA core invariant desc attr

				if (locDescAttr != null)
				{
					return locDescAttr.NeutralLanguageDescription;
				}

				return descAttr.Description;
			}

			return e.ToString();
		}
		
		
		public static DescriptionAttribute GetDescriptionAttribute(this Enum e)
		{
			return e.GetAttribute<DescriptionAttribute>();
		}


		public static T GetAttribute<T>(this Enum e) where T : class
		{
			// e must be a single named member. Combined flags and undefined numbers have no field
			// with that name. When several attributes match, the first one wins.
			var attributes = e.GetType().GetField(e.ToString()).GetCustomAttributes(typeof(T), false) as T[];
			
			if (attributes != null && attributes.Length > 0)
			{
				return attributes[0];
			}
			
			return default(T);
		}
	}//EnumHelper
}//DallaRia.Common
