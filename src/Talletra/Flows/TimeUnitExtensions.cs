/*
 * Unit steps for time values, with multipliers measured in milliseconds. Each sets the multiplier,
 * then returns the wrapped object.
 */
using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows
{
	public static class TimeUnitExtensions
	{
		public static TExposedType Milliseconds<TExposedType>(this ITimeUnitConnector<TExposedType> timeUnitExpect)
		{
			timeUnitExpect.SetTimeUnitMultiplier(1f);
			return timeUnitExpect.GetExposedObject();
		}

		public static TExposedType Seconds<TExposedType>(this ITimeUnitConnector<TExposedType> timeUnitExpect)
		{
			timeUnitExpect.SetTimeUnitMultiplier(1000f);
			return timeUnitExpect.GetExposedObject();
		}

		public static TExposedType Minutes<TExposedType>(this ITimeUnitConnector<TExposedType> timeUnitExpect)
		{
			// 60 seconds times 1000 milliseconds gives 60000.
			timeUnitExpect.SetTimeUnitMultiplier(60000f);
			return timeUnitExpect.GetExposedObject();
		}
	}
}
