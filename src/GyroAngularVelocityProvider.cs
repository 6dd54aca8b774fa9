/*
 * Reports angular velocity from the unbiased gyroscope rate with its sign reversed, and always
 * reports that the user is giving input.
 */
using UnityEngine;

public class GyroAngularVelocityProvider : IClubSwingControls, IUIControls
{
	Vector3 IClubSwingControls.GetCurrentAngularVelocity ()
	{
		return -Input.gyro.rotationRateUnbiased;
	}
	
	bool IUIControls.IsUserGivingInput ()
	{
		return true;
	}
}
