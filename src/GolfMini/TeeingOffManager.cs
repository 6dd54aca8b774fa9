/*
 * Lets the player move the ball before teeing off by dragging the pointer, but only while the
 * observed placement flag is true. Drag deltas are scaled by screen height and the placement speed
 * preference, then mapped onto the world X and Z axes. On square tee areas the ball is clamped to
 * the area collider's bounds, and collisions with that area are ignored. On other lanes, any move
 * whose path hits a collider is cancelled.
 */
using Talletra;
using Talletra.PubSub;
using UnityEngine;
using GolfMini;
using GolfMini.Model;
using Talletra.Extensions;


namespace GolfMini
{
    /// <summary>
    /// Manage ball movement during the teeing off phase.
    /// </summary>
    public class TeeingOffManager
    {
        GameObject _ball;
        bool _enabled = false;
        GamePlayPreferences _gamePlayPrefs;
        GameObject _teeingOffAreaObject;
        bool _isSquareTeeingOff;
        int _ballLayer;
        GameObject _ballCenterPoint;

        public TeeingOffManager(IPointingDevice pointingDevice, GameObject ball, GameObject ballCenterPoint, GamePlayPreferences gamePlayPrefs, GameObject teeingOffAreaObject, ObjectObservable<bool> isTeeingOffPlacementEnabled, Lane currentLane)
        {
            _ball = ball;
            _ballCenterPoint = ballCenterPoint;
            // Read once at construction, so the clamping mode stays fixed for this manager's
            // lifetime.
            _isSquareTeeingOff = currentLane.IsSquareTeeingOff;
            pointingDevice.OnDrag += pointingDevice_OnDrag;
            _gamePlayPrefs = gamePlayPrefs;
            _teeingOffAreaObject = teeingOffAreaObject;

            if (_isSquareTeeingOff)
            {
                Talletra.Logging.Logger.Current.Info("_ball.collider null?", _ball.collider);
                Talletra.Logging.Logger.Current.Info("_ballCenterPoint.collider null?", _ballCenterPoint.collider);
                Talletra.Logging.Logger.Current.Info("teeingOffAreaObject.collider null?", teeingOffAreaObject.collider);
                // With these collisions ignored, the ball and its center point can sit inside the
                // area's collider without colliding with it.
                Physics.IgnoreCollision(_ball.collider, teeingOffAreaObject.collider);
                Physics.IgnoreCollision(_ballCenterPoint.collider, teeingOffAreaObject.collider);
            }

            isTeeingOffPlacementEnabled.OnChange(val => {
                _enabled = val;
            });
        }

        void pointingDevice_OnDrag(Vector2 deltaPos)
        {
            if (_enabled)
            {
                // Dividing by screen height keeps the move independent of resolution: a 540 pixel
                // drag on a 1080 pixel screen with speed 2 moves 1 world unit.
                deltaPos = deltaPos / (float)Screen.height * _gamePlayPrefs.TeeingOffPlacementSpeed.Value;
                //Real-world axes: pointer X axis = "correct for golf platform orientation" and Y axis = "correct for hole position in map" (this is NOT the Unity Y axis).
                var pos = new Vector3(_ball.transform.position.x - deltaPos.y, _ball.transform.position.y, _ball.transform.position.z + deltaPos.x);

                if (_isSquareTeeingOff)
                {
                    // Y is left unclamped; only X and Z are held within the area's axis-aligned
                    // bounds.
                    var bounds = _teeingOffAreaObject.collider.bounds;
                    if (pos.x < bounds.min.x) pos.x = bounds.min.x;
                    if (pos.x > bounds.max.x) pos.x = bounds.max.x;
                    if (pos.z < bounds.min.z) pos.z = bounds.min.z;
                    if (pos.z > bounds.max.z) pos.z = bounds.max.z;
                }
                else
                {
                    var currentPos = _ball.transform.position;
                    var direction = pos - currentPos;
                    RaycastHit hit;
                    // Any collider within the move distance along the path keeps the ball where it
                    // was, rather than moving it to the hit point.
                    if (Physics.Raycast(currentPos, direction, out hit, direction.magnitude))
                    {
                        pos = currentPos;
                    }
                }

                _ball.transform.position = pos;
            }
        }
    }
}
