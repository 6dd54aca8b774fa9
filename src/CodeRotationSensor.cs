/*
 * Returns a zero rotation on most calls and, about once per second of game time, returns an
 * accumulated rotation whose x grows by 45 each time.
 */
using UnityEngine;

public class CodeRotationSensor : IRotationSensor
{
	private float _timeOfLastMeasure;
	private Vector3 _currentRotation = Vector3.zero;
	
	public Vector3 GetCurrentRotation ()
	{
		var result = Vector3.zero;
		// The first call records the current time. For example, with the first call at t=2, a call
		// at t=3 returns (45,0,0), and calls return zero again until t reaches 4.
		if (_timeOfLastMeasure == 0)
		{
			_timeOfLastMeasure = Time.time;
		}
		if (Time.time - _timeOfLastMeasure >= 1)
		{
			_currentRotation = new Vector3 (_currentRotation.x + 45, _currentRotation.y, _currentRotation.z);
			_timeOfLastMeasure = Time.time;
			result = _currentRotation;
		}
		return result;
	}
}
