/*
 * Assigns a new value only when it differs from the current one, and returns whether it changed.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	/// <summary>
	/// Utility functions for setting property structs.
	/// </summary>
	internal static class SetPropertyUtility_Custom
	{
		public static bool SetColor(ref Color currentValue, Color newValue)
		{
			if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
			{
				return false;
			}
			currentValue = newValue;
			return true;
		}

		public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
		{
			if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
				return false;

			currentValue = newValue;
			return true;
		}

		public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
		{
			// Two nulls count as equal; otherwise a non-null current value's own Equals decides.
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
				return false;

			currentValue = newValue;
			return true;
		}
	}
}
