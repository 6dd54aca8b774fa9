/*
 * Advances a follower that decays exponentially toward a target moving linearly between two
 * samples. With a still target it returns targetNew plus the old gap times exp(-rate·deltaTime).
 * Rate and deltaTime must be non-zero, because their product is a divisor.
 */
using UnityEngine;

public static class SuperSmoothLerp
{
	public static float			Step
	(
		float followerOld,
		float targetOld,
		float targetNew,
		float deltaTime,
		float rate
	)
	{
		float	targetDelta = (targetNew - targetOld) / (rate * deltaTime);
		float	followerDelta = followerOld - targetOld + targetDelta;
		
		return targetNew - targetDelta + followerDelta * Mathf.Exp(- rate * deltaTime);
	}
	
	
	public static Vector3		Step
	(
	    Vector3 followerOld,
	    Vector3 targetOld,
	    Vector3 targetNew,
	    float deltaTime,
	    float rate
	)
	{
	    Vector3	targetDelta = (targetNew - targetOld) / (rate * deltaTime);
	    Vector3 followerDelta = followerOld - targetOld + targetDelta;
	
	    return targetNew - targetDelta + followerDelta * Mathf.Exp(- rate * deltaTime);
	}
}
