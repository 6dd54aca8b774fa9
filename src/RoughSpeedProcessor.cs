using Talletra;
using UnityEngine;

/// <summary>
/// Turns the movements reported by an observer into a speed, and registers itself as that
/// observer's consumer. The speed is the length of a movement divided by the game time since the
/// previous report, so it changes only when a report arrives.
/// </summary>
public class RoughSpeedProcessor : IMovementConsumer, ISpeedProcessor
{
	private float? _currentVelocity;
	private float? _timeOfLastMovement;
	private IMovementObserver _movementObserver;
	
	public RoughSpeedProcessor (IMovementObserver movementObserver)
	{
		movementObserver.SetMovementConsumer (this);
		_movementObserver = movementObserver;
	}

	public void SetObservedGameObject (GameObject gameObject)
	{
		_movementObserver.SetObservedGameObject (gameObject);
	}
	
	public void NewMovementObserved (GameObject observedObject,
	                                 Vector3 movement)
	{
		var currentTime = Time.time;
		// The first report only stores its time, so GetCurrentVelocity returns null until a second
		// report arrives. For example, reports at t=1.0 and t=1.5 with a movement length of 1.2
		// give 2.4.
		if (_timeOfLastMovement != null)
		{
			var timeBetweenMovements = currentTime - (float)_timeOfLastMovement;
			_currentVelocity = movement.magnitude / timeBetweenMovements;
		}
		_timeOfLastMovement = currentTime;
	}
	
	public float? GetCurrentVelocity ()
	{
		return _currentVelocity;
	}
}
