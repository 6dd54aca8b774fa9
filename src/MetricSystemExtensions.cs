/*
 * Int extensions that return meters as floats: centimeters are divided by 100, so
 * 150.Centimeters() gives 1.5, and degrees pass through unchanged.
 */
using UnityEngine;

public static class MetricSystemExtensions
{
	public static float					Centimeters(this int distanceInCentimeters)
	{
		return distanceInCentimeters / 100.0f;
	}
	   

	public static float					Meters(this int distanceInMeters)
	{
		return distanceInMeters;
	}
	
	public static float					Degrees(this int degrees)
	{
		return degrees;
	}
}
