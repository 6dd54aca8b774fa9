/*
 * Decides whether the club is swinging toward the ball by comparing the angle between the club's
 * movement direction and the club-to-ball direction with a threshold. The result is cached per
 * Time.time value, so every caller in a frame sees the same answer.
 */
using UnityEngine;

namespace GolfMini
{
    public class ForwardSwingDetector
    {
        private float _maxAngleDiff;
        private float _timeOfLastUpdate;
        private bool _isForwardSwing;
        private IDirectionVectorProvider _clubMovementObserver;
        private IDirectionVectorProvider _clubToBallDirectionProvider;

        public ForwardSwingDetector(IDirectionVectorProvider clubMovementObserver, IDirectionVectorProvider clubToBallDirectionProvider, float maxAngleDiff)
        {
            _clubMovementObserver = clubMovementObserver;
            _clubToBallDirectionProvider = clubToBallDirectionProvider;

            _maxAngleDiff = maxAngleDiff;
        }

        public bool IsForwardSwing
        {
            get
            {
                var currentTime = Time.time;
                if (currentTime > _timeOfLastUpdate)
                {
                    var ballDirectionVector = _clubToBallDirectionProvider.GetCurrentDirectionVector();
                    var clubMovementVector = _clubMovementObserver.GetCurrentDirectionVector();

                    float angle = Vector3.Angle(clubMovementVector, ballDirectionVector);
                    // An angle of exactly _maxAngleDiff counts as not forward; e.g. with a
                    // threshold of 45, a 30 degree angle is forward.
                    _isForwardSwing = angle < _maxAngleDiff;
                    _timeOfLastUpdate = currentTime;
                }

                return _isForwardSwing;
            }
        }
    }
}
