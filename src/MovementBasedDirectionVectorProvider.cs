/*
 * Registers itself as the observer's movement consumer and reports the last movement it received
 * as the direction vector. The vector is not normalized, and it stays zero until the first
 * movement arrives.
 */
using UnityEngine;

public class MovementBasedDirectionVectorProvider : IDirectionVectorProvider, IMovementConsumer
{
	private Vector3 _currentMovementDirection = Vector3.zero;
	
	public MovementBasedDirectionVectorProvider (IMovementObserver movementObserver)
	{
		movementObserver.SetMovementConsumer (this);
	}

	public void NewMovementObserved (GameObject observedObject,
	                                 Vector3 movement)
	{
		_currentMovementDirection = movement;
	}
	
	public Vector3 GetCurrentDirectionVector ()
	{
		return _currentMovementDirection;
	}
}
