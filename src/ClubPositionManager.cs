/*
 * Positions the club relative to the ball and sets its yaw. The constructor captures two offsets,
 * from the ball to the orientation anchor and from the anchor to the club. MoveClubNextToBall
 * reuses both offsets, so the club keeps the same geometry at the ball's new position.
 */
using UnityEngine;

public class ClubPositionManager 
{
	private GameObject _ball;
	private GameObject _club;
	private GameObject _orientationAnchorPoint;
	private FixedJoint _orientationFixedJoint;
	private GameObject _pitchRollAnchorPoint;
	private GameObject _yawAnchorPoint;
	private float _orientationAnchorPointYOffsetFromBall;
	private Vector3 _anchorPointsToClubOffset;

	public ClubPositionManager(
		GameObject club,
		GameObject orientationAnchorPoint,
		GameObject pitchRollAnchorPoint,
		GameObject yawAnchorPoint,
		GameObject ball
	)
	{
		_club = club;
		_orientationAnchorPoint = orientationAnchorPoint;
		_pitchRollAnchorPoint = pitchRollAnchorPoint;
		_yawAnchorPoint = yawAnchorPoint;
		_ball = ball;

		// Example: anchor at y 1.2 and ball at y 0.2 give an offset of 1.0, so a ball later at y 3
		// puts the anchor at y 4.
		_orientationAnchorPointYOffsetFromBall = _orientationAnchorPoint.transform.position.y - 
			ball.transform.position.y;

		_orientationFixedJoint = (FixedJoint) _orientationAnchorPoint.GetComponent(typeof(FixedJoint));

		_anchorPointsToClubOffset = club.transform.position - _orientationAnchorPoint.transform.position;
	}

	public void MoveClubNextToBall() 
	{
		_orientationAnchorPoint.transform.position = new Vector3(
			_ball.transform.position.x, _ball.transform.position.y + _orientationAnchorPointYOffsetFromBall,
			_ball.transform.position.z
		);

		_pitchRollAnchorPoint.transform.position = _orientationAnchorPoint.transform.position;
		_yawAnchorPoint.transform.position = _orientationAnchorPoint.transform.position;

		// All three anchors now share one position, so the club ends up at the anchor plus its
		// captured offset.
		_club.transform.position = _pitchRollAnchorPoint.transform.position + _anchorPointsToClubOffset;

		StateSync.Instance.NotifyState(StateName.ClubAnchorPointPosition, _orientationAnchorPoint.transform.position);
	}

	public void SetClubYRotation(float yRotation) {
		YRotation = yRotation;
		updateOrientationConfigJointTargetRotation(yRotation);
	}

	private void updateOrientationConfigJointTargetRotation(float yRotation)
	{
		// The joint was fetched from the orientation anchor, so this rotates that anchor; X and Z
		// rotation become 0.
		_orientationFixedJoint.transform.rotation = Quaternion.Euler(0, yRotation, 0);
	}

	public float YRotation { 
		get;
		private set;
	}
}
