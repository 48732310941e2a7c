using DallaRia.Common.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DallaRia.Common
{
	public static class Equality
	{
		/// <summary>
		/// The JIT should preform a smart enough compile-time check and inline out the shortcut checks (Object.ReferenceEqual or so to the default equality comparers for a given type(;
		/// </summary>
		public static bool Type<T>(T objThis, object obj)
		{
			// The left operand must not be null, or this throws.
			if (objThis == null)
				throw new ArgumentNullException(Resources.EQUALITY_THIS_CANT_BE_NULL);

			if (ReferenceEquals(objThis, obj))
				return true;

			if (obj == null)
				return false;

			// Runtime types must match exactly, so a subclass instance is never equal. Members are
			// not compared here.
			if (objThis.GetType() != obj.GetType())
				return false;

			return true;
		}

		public static bool Value<T>(T x, T y)
		{
			// Two nulls are equal. Otherwise x.Equals(y) decides.
			if (x != null)
			{
				if (!x.Equals(y))
					return false;

				return true;
			}
			else if(y != null)
			{
				return false;
			}
			
			return true;
		}

		public static bool Enumerable<T>(IEnumerable<T> x, IEnumerable<T> y)
		{
			// Order and count must match. A null sequence throws ArgumentNullException.
			return System.Linq.Enumerable.SequenceEqual(x, y);

		}
	}//Equality
}//DallaRia.Common
