/*
 * Rules for a training lane: a thin LaneRulesController subclass that passes every dependency to
 * the base and overrides only what happens when the ball drops. Because of that override, a holed
 * ball doesn't trigger the base's hole handling, so no result is recorded.
 */
using Talletra.Flows;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
	public class TrainingLaneRulesController : LaneRulesController
	{
		LevelController _levelController;
		
		/// <summary>
		/// The base takes its arguments in a different order from this constructor: hole, plateau
		/// and hole path come before club, ball and near plane. The arguments are positional, so
		/// changing either list means checking that the subjects still line up.
		/// </summary>
		public TrainingLaneRulesController(
			LevelController levelController,
			IClubInfoProvider clubInfoProvider,
			ClubOrientationManager clubOrientationManager,
			AreaIncludeExcludeEngine borderLineAreaEngine,
			AreaIncludeExcludeEngine repoLineAreaEngine,
			ObstaclePath obstaclePath,
			LineRepoPointFinder lineRepoPointFinder,
			GameObject resetArea,
			TrainingLanePlay trainingLaneModel,
			IFlowBuilder f,
			IGameObjectSubject club,
			IGameObjectSubject ball,
			IGameObjectSubject nearPlane,
			IGameObjectSubject hole,
			IGameObjectSubject logicalPlateau,
			ObstaclePath holePath,
			Vector3 holeTargetPositionForOrientingClub,
			ICollisionDetector collisionDetector)
			: base(levelController,
			       clubInfoProvider,
			       clubOrientationManager,
			       borderLineAreaEngine,
			       repoLineAreaEngine,
			       obstaclePath,
			       lineRepoPointFinder,
			       resetArea,
			       f,
			       hole,
			       logicalPlateau,
			       holePath,
			       club,
			       ball,
			       nearPlane,
			       trainingLaneModel,
			       holeTargetPositionForOrientingClub,
			       collisionDetector
			)
		{
			_levelController = levelController;
		}
		
		protected override void ballGotInHole()
		{
			// we don't do anything here because we don't want to update results after a training hole
		}
	}
}
