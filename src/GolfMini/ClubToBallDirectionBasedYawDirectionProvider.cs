/*
 * Wraps another direction provider to give the unit club-to-ball direction. During a detected
 * forward swing it keeps returning the last direction taken outside one, so the yaw stays fixed
 * while the club moves toward the ball. ForceRefreshClubToBallDirectionVector makes it take live
 * values for a span of frame time regardless.
 */
using UnityEngine;

namespace GolfMini
{
    public class ClubToBallDirectionBasedYawDirectionProvider : IDirectionVectorProvider
    {
        private IDirectionVectorProvider _clubToBallDirectionProvider;
        private ForwardSwingDetector _forwardSwingDetector;
        private float _directionDiffThreshold = 1;

        /// <summary>
        /// Starts at 0, and since the check uses &gt;= 0, the first call always takes the live
        /// direction before the counter goes negative.
        /// </summary>
        private float _forceRefreshClubToBallDirectionVectorForDuration = 0;
        private Vector3 _clubToBallDirectionFarEnoughFromBall = Vector3.zero;

        public ClubToBallDirectionBasedYawDirectionProvider(IDirectionVectorProvider clubToBallDirectionProvider, ForwardSwingDetector forwardSwingDetector)
        {
            _clubToBallDirectionProvider = clubToBallDirectionProvider;
            _forwardSwingDetector = forwardSwingDetector;
        }

        public void ForceRefreshClubToBallDirectionVector(float forDuration)
        {
            _forceRefreshClubToBallDirectionVectorForDuration = forDuration;
        }

        public Vector3 GetCurrentDirectionVector()
        {
            var clubToBallDirectionVector = _clubToBallDirectionProvider.GetCurrentDirectionVector();

            bool shouldReturnCurrentClubToBallDirection = !_forwardSwingDetector.IsForwardSwing;

            if (_forceRefreshClubToBallDirectionVectorForDuration >= 0)
            {
                shouldReturnCurrentClubToBallDirection = true;
                // Counts down by frame time, e.g. 0.05 with 1/60 s frames covers about three or
                // four calls.
                _forceRefreshClubToBallDirectionVectorForDuration -= Time.deltaTime;
            }

            if (shouldReturnCurrentClubToBallDirection)
            {
                _clubToBallDirectionFarEnoughFromBall = clubToBallDirectionVector;
            }
            else
            {
                clubToBallDirectionVector = _clubToBallDirectionFarEnoughFromBall;
            }

            // A zero vector normalizes to zero in Unity.
            return clubToBallDirectionVector.normalized;
        }
    }
}
