/*
 * Int extensions that build TimeSpans: 500.ms() is half a second, and 2.s() is 2000 milliseconds.
 */
using System;

namespace Talletra.Flows
{
	public static class TimeSpanExtensions
	{
		public static TimeSpan		ms(this int durationInMilliseconds)
		{
			return new TimeSpan(0, 0, 0, 0, durationInMilliseconds);
		}
		
		public static TimeSpan		s(this int durationInSeconds)
		{
			return new TimeSpan(0, 0, 0, 0, durationInSeconds * 1000);
		}
	}
}
