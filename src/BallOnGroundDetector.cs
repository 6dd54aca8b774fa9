/*
 * Tracks whether the ball touches the ground by counting trigger enters and exits between the
 * ball's detector collider and a fixed list of ground colliders. The ball counts as grounded while
 * that count is above zero. It raises BallIsOnGroundChanged only when the value flips. The flag
 * starts as true before any trigger event arrives.
 */
using System;
using System.Collections.Generic;
using Talletra;
using Talletra.Logging;
using Talletra.Flows;
using UnityEngine;

public class BallOnGroundDetector : ITriggerConsumer
{

	private bool _isBallOnTheGround = true;
	private SimpleEvent _ballIsOnGroundChanged = new SimpleEvent ("ballIsOnGroundChanged");

	private List<Collider> _groundColliders;

	/// <summary>
	/// Counts the ground colliders the detector currently overlaps. With several overlapping
	/// surfaces, the ball stays grounded until the last one is exited.
	/// </summary>
	int _surfaceObjectsTouched = 0;

	public BallOnGroundDetector(
		List<GameObject> groundGameObjects,
		ICollisionDetector collisionDetector,
		GameObject ballGroundDetectorCollider,
		IFlowBuilder baseFlowBuilder,
		IGameObjectSubject ball,
		IMonoBehaviourEventDispatcher mbed
		)
	{
		collisionDetector.DetectTriggerCollisionsFor (ballGroundDetectorCollider, this);


		// Collider references are taken once here, so the list matches the colliders the ground
		// objects held at construction.
		_groundColliders = new List<Collider>(groundGameObjects.Count);

		foreach (var groundGameObject in groundGameObjects) {
			_groundColliders.Add (groundGameObject.collider);
		}

	}

	void ITriggerConsumer.HandleTriggerEnter (GameObject baseObject, Collider otherCollider)
	{
		if (_groundColliders.Contains (otherCollider)) {
			++_surfaceObjectsTouched;
		}

		// The check also runs for colliders that are not ground; the count is unchanged then, so
		// no event fires.
		checkBallOnGroundChanged ();
	}

	void ITriggerConsumer.HandleTriggerExit (GameObject baseObject, Collider otherCollider)
	{
		if (_groundColliders.Contains (otherCollider)) {
			--_surfaceObjectsTouched;
		}

		checkBallOnGroundChanged ();
	}

	void ITriggerConsumer.HandleTriggerStay (GameObject baseObject, Collider otherCollider)
	{

	}

	public IEvent BallIsOnGroundChanged {
		get { return _ballIsOnGroundChanged; }
	}


	public bool IsBallOnTheGround {
		get { return _isBallOnTheGround; }
	}


	void checkBallOnGroundChanged ()
	{
		var calculatedBallIsOnGround = _surfaceObjectsTouched > 0;
		// The event fires only on a transition, not on every enter or exit.
		if (calculatedBallIsOnGround != _isBallOnTheGround) {
			_isBallOnTheGround = calculatedBallIsOnGround;
			_ballIsOnGroundChanged.Trigger ();
		}
	}
}
