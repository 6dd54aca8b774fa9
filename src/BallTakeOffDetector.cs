/*
 * Detects when the ball leaves the club after contact. A club collision with the ball starts
 * per-physics-step polling through the dispatcher. Each step measures the club-to-ball vector, and
 * once its length exceeds the threshold every subscribed observer is told the ball was hit and
 * polling stops. The flow registered in the constructor also stops polling when the level is about
 * to reposition or reset the ball. The waiting flag keeps subscribe and unsubscribe calls paired,
 * so repeated collisions don't add duplicate subscriptions.
 */
using System.Collections.Generic;
using Talletra;
using Talletra.Flows;
using UnityEngine;

public class BallTakeOffDetector : IFixedUpdateConsumer, IMonoBehaviourEventConsumer, ICollisionConsumer
{
	IDirectionVectorProvider _clubToBallDirectionVectorProvider;
	GameObject _ball;

	bool _isWaitingForBallToTakeOff;
	float _clubToBall_HitDistanceThreshold;
	
	List<IClubHitObserver> _observersList = new List<IClubHitObserver>();
	IMonoBehaviourEventDispatcher _mbed;

	public BallTakeOffDetector (IMonoBehaviourEventDispatcher mbed, IDirectionVectorProvider clubToBallDirectionVectorProvider, 
		ICollisionDetector collisionDetector, IFlowBuilder f, LevelController levelController, GameObject club, 
		GameObject ball, float clubToBall_HitDistanceThreshold)
	{			
		_ball = ball;
		_clubToBallDirectionVectorProvider = clubToBallDirectionVectorProvider;
		_mbed = mbed;
		
		// Hands the club to the collision detector with this object as consumer;
		// HandleCollisionEnter then reacts only when the other object is the ball.
		collisionDetector.DetectCollisionsFor(club, this);
		
		_clubToBall_HitDistanceThreshold = clubToBall_HitDistanceThreshold;
		
		f.When(levelController.IsAboutToRepositionOrResetBall)
			.Do().Execute ( stopWaitingForBallToTakeOff );
	}
	
	void ICollisionConsumer.HandleCollisionEnter (GameObject baseObject, Collision collision)
	{
		if (collision.gameObject == _ball)
			startWaitingForBallToTakeOff();
	}
	
	void ICollisionConsumer.HandleCollisionExit (GameObject baseObject, Collision collision)
	{
	}
	
	void IFixedUpdateConsumer.FixedUpdate ()
	{ 
		float distToBall = _clubToBallDirectionVectorProvider.GetCurrentDirectionVector().magnitude;
		// Strict comparison: with a threshold of 0.3, a distance of exactly 0.3 keeps waiting
		// while 0.31 reports the hit.
		if (distToBall > _clubToBall_HitDistanceThreshold)
		{
			notifyBallHit();
			stopWaitingForBallToTakeOff();
		}
	}

	public void Subscribe (IClubHitObserver clubHitObserver)
	{
		_observersList.Add (clubHitObserver);
	}
	
	/// <summary>
	/// Notifies observers without starting or stopping the polling.
	/// </summary>
	public void ForceNotifyHit()
	{
		notifyBallHit();
	}
	
	void startWaitingForBallToTakeOff()
	{
		if (!_isWaitingForBallToTakeOff)
		{
			_isWaitingForBallToTakeOff = true;
			_mbed.SubscribeFixedUpdate(this, false);
		}
	}
	
	void stopWaitingForBallToTakeOff()
	{
		if (_isWaitingForBallToTakeOff)
		{
			_isWaitingForBallToTakeOff = false;
			_mbed.UnSubscribeFixedUpdate(this, false);
		}
	}

	void notifyBallHit()
	{
		foreach (IClubHitObserver observer in _observersList)
		{
			observer.BallWasJustHit ();
		}
	}
}
