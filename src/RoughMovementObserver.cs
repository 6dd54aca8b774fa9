/*
 * Like a per-frame observer, but it reports a movement only when the object has moved more than
 * the threshold from the last reported position. The movement it reports is the full displacement
 * accumulated since that position. The object and the consumer have to be set before the first
 * Update.
 */
using Talletra;
using UnityEngine;

public class RoughMovementObserver : IMonoBehaviourEventConsumer, IUpdateConsumer, IMovementObserver
{
	private GameObject _observedGameObject;
	private Vector3 _lastPositionCloserThanThreshold;
	private float _distanceThreshold;
	private bool _firstUpdateHasHappened = false;
	private IMovementConsumer _movementConsumer;
	
	public RoughMovementObserver (IMonoBehaviourEventDispatcher mbed, float distanceThreshold)
	{
		_distanceThreshold = distanceThreshold;
		mbed.AutoSubscribe (this);
	}

	public void SetMovementConsumer (IMovementConsumer movementConsumer)
	{
		_movementConsumer = movementConsumer;
	}
	
	public void SetObservedGameObject (GameObject gameObject)
	{
		_observedGameObject = gameObject;
	}
	
	public void Update ()
	{
		var newPosition = _observedGameObject.transform.position;
		if (!_firstUpdateHasHappened)
		{
			_firstUpdateHasHappened = true;
			_lastPositionCloserThanThreshold = newPosition;
		}
		var movement = newPosition - _lastPositionCloserThanThreshold;
		var currentDistance = movement.magnitude;
		// Example with a threshold of 1 and 0.4 units of movement per frame: frames one and two
		// report nothing (0.4, then 0.8). Frame three reports 1.2 and moves the anchor. The
		// comparison is strict, so exactly 1 is not reported.
		if (currentDistance > _distanceThreshold)
		{
			_movementConsumer.NewMovementObserved (_observedGameObject, movement);
			_lastPositionCloserThanThreshold = newPosition;
		}
	}
}
