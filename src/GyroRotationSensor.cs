/*
 * Reads the device attitude from the gyroscope as Euler angles in degrees.
 */
using UnityEngine;

public class GyroRotationSensor : IRotationSensor
{
	public Vector3 GetCurrentRotation ()
	{
		return Input.gyro.attitude.eulerAngles;
	}
}
