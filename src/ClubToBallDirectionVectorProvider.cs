/*
 * Gives the direction from the club base to the ball as the average of the vectors from the club's
 * right and left base points to the ball, which equals the vector from their midpoint to the ball.
 * The result is cached per Time.time value, so repeated calls within one frame reuse it.
 */
using UnityEngine;

public class ClubToBallDirectionVectorProvider : IDirectionVectorProvider
{
    private float _timeOfLastUpdate = -1;
    private Vector3 _clubToBallDirectionVector;

    private Transform _ballTransform;
    private Transform _clubBaseRightSideTransform;
    private Transform _clubBaseLeftSideTransform;

    public ClubToBallDirectionVectorProvider(GameObject ball, GameObject clubBaseRightSide, GameObject clubBaseLeftSide)
    {
        _ballTransform = ball.transform;
        _clubBaseRightSideTransform = clubBaseRightSide.transform;
        _clubBaseLeftSideTransform = clubBaseLeftSide.transform;
    }

    public Vector3 GetCurrentDirectionVector()
    {
        var currentTime = Time.time;
        if(currentTime > _timeOfLastUpdate)
        {            
            var rightSideToBall = _ballTransform.position - _clubBaseRightSideTransform.position;
            var leftSideToBall = _ballTransform.position - _clubBaseLeftSideTransform.position;
            _clubToBallDirectionVector = (rightSideToBall + leftSideToBall) / 2;
            _timeOfLastUpdate = currentTime;
        }

        return _clubToBallDirectionVector;
    }
}
