/*
 * Finds the track surface height below a point by casting a downward ray against each stored track
 * collider, with a fallback value or an exception when none is hit.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace GolfMini
{
    public class LaneElevationProcessor
    {
        private List<Collider> _trackColiders;

        public LaneElevationProcessor(List<GameObject> trackObjects)
        {
            _trackColiders = trackObjects.ConvertAll(o => o.collider);
        }

        public float GetLaneElevationUnderPosition(Vector3 position, float? defaultElevation = null, float raycastDistance = 100)
        {
            RaycastHit hit;
            // Colliders are tried in the order of the constructor's list, and the first hit wins,
            // not the nearest.
            foreach (var trackCollider in _trackColiders) {
                if (trackCollider.Raycast(new Ray(position, Vector3.down), out hit, raycastDistance)) {
                    return hit.point.y;
                }
            }
            if (defaultElevation.HasValue) {
                return defaultElevation.Value;
            }
            throw new Exception("Trying to retrieve lane height at a point outside of the lane and no default elevation was provided");
        }
    }
}
