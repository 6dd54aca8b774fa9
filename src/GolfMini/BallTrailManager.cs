/*
 * Shows the ball trail from a hit until the ball stops or the level repositions or resets it. The
 * trail starts disabled. A hit enables it only if it is off. Stopping negates the trail time,
 * waits one millisecond, negates it back and disables the renderer.
 */
using UnityEngine;
using Talletra.Flows;
using Talletra.PubSub;

namespace GolfMini
{
	public class BallTrailManager
	{

		public BallTrailManager (
			IFlowBuilder f,
			IGameObjectSubject club,
			IGameObjectSubject ball,
			LevelController levelController,
			ClubControls clubControls,
			TrailRenderer ballTrailRenderer
		)
		{
			ballTrailRenderer.enabled = false;

			f.When (ball)
				.Stops ()
				.Or (levelController)
				.IsAboutToRepositionOrResetBall ()
				.And (() => ballTrailRenderer.enabled)
				.Do ()
				.Execute (() => {
					// Negating twice restores the original time value before the renderer is
					// disabled.
					ballTrailRenderer.time = -ballTrailRenderer.time;
				})
				.Then ().Do ().WaitFor (1f).Milliseconds ()
				.Then ().Do ()
				.Execute (() => {
					ballTrailRenderer.time = -ballTrailRenderer.time;
					ballTrailRenderer.enabled = false;
				});



			f.When (club)
				.Hits (ball)
				.And (() => !ballTrailRenderer.enabled)
				.Do ()
				.Execute (() => {
					ballTrailRenderer.enabled = true;
				});
		}


	}

}
