/*
 * Finds the point on a repositioning line nearest to a given position. The line is made of the
 * container's child colliders whose names contain "repo", and the search casts one horizontal ray
 * per degree and keeps the closest hit on those colliders. Repo colliders whose names do not also
 * contain "area" are kept disabled, so they do not take part in play. They are enabled only for
 * the length of a search. Repo colliders that are also areas stay enabled all the time.
 */
using Talletra.Logging;
using UnityEngine;
using System.Collections.Generic;
using Talletra;

namespace GolfMini
{
	public class LineRepoPointFinder
	{
		private List<Collider> _repositionningLineColliders;

		public LineRepoPointFinder(GameObject repositionningLine)
		{
			_repositionningLineColliders = new List<Collider>();
			foreach (Transform repoTransform in repositionningLine.transform)
			{
				if (repoTransform.name.Contains("repo"))
				{
					_repositionningLineColliders.Add(repoTransform.collider);
				}
			}
			Logger.Current.Info("Found {0} repo colliders: {1}", _repositionningLineColliders.Count, string.Join(", ", _repositionningLineColliders.ConvertAll(x => x.name).ToArray()));
			
			// Disables the pure line colliders right away, so they only exist for raycasts during
			// a search.
			setEnabledStateForRepoCollidersWhichAreNotAreas(false);
			
			foreach (var collider in _repositionningLineColliders)
			{
				if (collider.name.Contains("area"))
				{
					// Only mesh colliders trigger the warning, because they are kept enabled in
					// play when they double as areas.
					if (collider is MeshCollider)
						Logger.Current.Warning("\"{0}\" is a mesh collider that won't be disabled because it is also used as an area (name contains \"area\"), consider using primitive colliders for the area and use the mesh collider only for finding closest point on repositionning line.", collider.name);
				}
			}
		}

		private void setEnabledStateForRepoCollidersWhichAreNotAreas(bool enabled)
		{
			foreach (var collider in _repositionningLineColliders)
			{
				if (!collider.name.Contains("area"))
					collider.enabled = enabled;
			}
		}
		
		public Vector3 GetClosestPointOnRepositionningLine(Vector3 basePosition)
		{
			setEnabledStateForRepoCollidersWhichAreNotAreas(true);

			// This starting value is replaced by the first hit. When nothing is hit, basePosition
			// is returned instead.
			var currentClosestPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue) / 4;
			float currentClosestDistance = float.MaxValue;
			bool foundAnyPoint = false;
			// Uses one ray for each whole angle value from 0 to 359, built by Matrix.RotateY from
			// Vector3.right.
			for (float angle = 0; angle < 360; angle++)
			{
				var rayDirection = Matrix.RotateY (angle).TransformVector(Vector3.right);
				// RaycastAll returns every collider along the ray, so hits on other colliders are
				// filtered out below.
				var hits = Physics.RaycastAll (basePosition, rayDirection);
				foreach (var hit in hits)
				{
					if (_repositionningLineColliders.Contains(hit.collider))
					{
						foundAnyPoint = true;
						float currentDistance = (hit.point - basePosition).magnitude;
						if (currentDistance < currentClosestDistance)
						{
							currentClosestPoint = hit.point;
							currentClosestDistance = currentDistance;
						}
					}
				}
			}
			// The exact comparison with 0.1 limits the retry to one level, because the recursive
			// call already has y equal to 0.1.
			if (!foundAnyPoint && basePosition.y != 0.1f)
			{
				Logger.Current.Warning("Didn't find closest point on repo line (basePosition = {0}), will look again by changing basePosition.y to 0.1", basePosition);
				// Retries once from height 0.1 with the colliders still enabled. The retry disables
				// them, and keeps the position when it finds no point either.
				return GetClosestPointOnRepositionningLine (basePosition.ChangeY (0.1f));
			}

			// Disables the line colliders again once the search is over, on every path that
			// returns from this call.
			setEnabledStateForRepoCollidersWhichAreNotAreas(false);

			return foundAnyPoint ? currentClosestPoint : basePosition;
		}
	}
}
