/*
 * Registers for Update events with the dispatcher. On every Update, it passes the observed
 * object's displacement since the previous Update to the movement consumer. SetObservedGameObject
 * and SetMovementConsumer must both be called before the first Update runs.
 */
using Talletra;
using UnityEngine;

public class MovementObserver : IMonoBehaviourEventConsumer, IUpdateConsumer, IMovementObserver
{
	private GameObject _observedGameObject;
	private bool _firstUpdateHasHappened = false;
	private IMovementConsumer _movementConsumer;
	private Vector3 _lastPosition;
	
	public MovementObserver (IMonoBehaviourEventDispatcher mbed)
	{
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
		// On the first Update the last position is set to the current one, so the first report is
		// a zero movement.
		if (!_firstUpdateHasHappened)
		{
			_firstUpdateHasHappened = true;
			_lastPosition = newPosition;
		}
		var movement = newPosition - _lastPosition;
		_movementConsumer.NewMovementObserved (_observedGameObject, movement);
		_lastPosition = newPosition;

	}
}
