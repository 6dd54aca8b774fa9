using UnityEngine;

public class GyroAngularVelocityProvider : IClubSwingControls, IUIControls
{
	Vector3 IClubSwingControls.GetCurrentAngularVelocity ()
	{
		// Sign is flipped from the gyro's unbiased rotation rate.
		var angularVelocity = -Input.gyro.rotationRateUnbiased;

		return angularVelocity;
	}
	
	bool IUIControls.IsUserGivingInput ()
	{
		return true;
	}
}
