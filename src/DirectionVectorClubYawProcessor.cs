/*
 * Turns a club-to-ball direction vector into a yaw angle from Atan2 of its negated x and z, offset
 * by 90; a zero vector yields 0.
 */
using UnityEngine;

public class DirectionVectorClubYawProcessor
{
    public DirectionVectorClubYawProcessor()
    { }

    public float ProcessYawAngleFromDirectionVector(Vector3 directionVector)
    {
        float yAngleToUse = 0;

        if (directionVector != Vector3.zero)
        {
            yAngleToUse = Mathf.Atan2(-directionVector.x, -directionVector.z) * 57.29578F - 90f;
        }

        return yAngleToUse;
    }    
}
