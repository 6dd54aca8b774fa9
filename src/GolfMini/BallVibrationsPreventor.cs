/*
 * Turns off ground bounciness while the ball rests on the ground and restores it, reduced by the
 * current energy loss, once the ball leaves. Original values are saved at construction, and
 * bounciness starts disabled. A ground collision disables it, leaving the ground restores it, and
 * a change in energy loss reapplies it for the current ground state.
 */
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;
using GolfMini.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GolfMini
{
	public class BallVibrationsPreventor : ICollisionConsumer
	{
		GameObject _ball;
		/// <summary>
		/// Matches the ground object list by index, so that list must keep its order and count
		/// after construction.
		/// </summary>
		List<float> _bouncinessBackups;
		bool _boucinessIsDisabled;
		List<GameObject> _groundObjects;
		BallOnGroundDetector _ballOnGroundDetector;
		ObjectObservable<float> _bounceEnergyLoss;

		public BallVibrationsPreventor(BallOnGroundDetector ballOnGroundDetector, IFlowBuilder f, ICollisionDetector collisionDetector, ObjectObservable<float> bounceEnergyLoss, GameObject ball, List<GameObject> groundObjects)
		{
			_ball = ball;
			_groundObjects = groundObjects;
			_ballOnGroundDetector = ballOnGroundDetector;
			_bouncinessBackups = new List<float>();

			_bounceEnergyLoss = bounceEnergyLoss;

			for (int i=0; i<groundObjects.Count; i++) {
				var mat = groundObjects[i].collider.material;
				_bouncinessBackups.Add (mat.bounciness);
			}
			updateBounciness (true);

			// Only leaving the ground is handled here; landing is caught by the collision handler.
			f.When (ballOnGroundDetector.BallIsOnGroundChanged).Do(() => {
				if (!ballOnGroundDetector.IsBallOnTheGround) {
					updateBounciness(false);
				}
			}).Execute ();

			_bounceEnergyLoss.OnChange (val => {
				updateBounciness(ballOnGroundDetector.IsBallOnTheGround);
			});

			collisionDetector.DetectCollisionsFor (ball, this);
		}

		void ICollisionConsumer.HandleCollisionEnter(GameObject baseObject, Collision collision)
		{
			// Collisions with anything outside the ground list leave bounciness untouched.
			if (_groundObjects.Contains (collision.gameObject)) {
				updateBounciness(true);
			}
		}

		void ICollisionConsumer.HandleCollisionExit(GameObject baseObject, Collision collision)
		{
		}

		float applyBounceEnergyLoss(float originalBounciness)
		{
			// Example: original 0.8 with an energy loss of 0.25 gives 0.6; a loss of 1 gives 0.
			return originalBounciness * (1f - _bounceEnergyLoss.Get ());
		}

		void updateBounciness(bool bouncinessShouldBeDisabled)
		{
			// Skips the material writes when bounciness stays off. While it is on, they are done
			// again, so a new energy loss value takes effect at once.
			if (bouncinessShouldBeDisabled != _boucinessIsDisabled || !bouncinessShouldBeDisabled) {
				
				if (bouncinessShouldBeDisabled) {
					foreach (var groundObj in _groundObjects) {
						var groundMat = groundObj.collider.material;
						groundMat.bounciness = 0;
						groundObj.collider.material = groundMat;
					}
				} else {
					for (int i=0; i<_groundObjects.Count; i++) {
						var groundMat = _groundObjects[i].collider.material;
						groundMat.bounciness = applyBounceEnergyLoss(_bouncinessBackups[i]);
						_groundObjects[i].collider.material = groundMat;
					}
				}

				_boucinessIsDisabled = bouncinessShouldBeDisabled;
			}
		}
	}
}
