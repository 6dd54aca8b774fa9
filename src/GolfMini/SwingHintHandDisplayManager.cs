/*
 * Animates a hint hand that follows the swing. The hand is shown when the tutorial's swing hint
 * starts, and hidden and moved back to its start position when the hint ends. While the swing
 * controls overrider intercepts input and reports the user giving input, each Update moves the
 * hand by the overridden angular velocity scaled by 0.7. The constructor subscribes to both hint
 * events and registers this object with the dispatcher so that it receives Update calls.
 */
using Talletra;
using UnityEngine;

namespace GolfMini
{
    public class SwingHintHandDisplayManager : IMonoBehaviourEventConsumer, IUpdateConsumer
    {
        const float _handSpeed = 0.7f;
        GameObject _handGO;
        RectTransform _handTransform;
        ISwingControlsOverrider _swingControlsOverrider;
        Vector3 _initialHandPosition = Vector3.zero;

        public SwingHintHandDisplayManager(GameObject handGO, ISwingControlsOverrider swingControlsOverrider, IMonoBehaviourEventDispatcher mbed, TutorialSwingHintController tutorialSwingHintController)
        {
            _handGO = handGO;
            _handTransform = handGO.GetComponent<RectTransform>();

            _swingControlsOverrider = swingControlsOverrider;

            tutorialSwingHintController.OnSwingHintStarting += () => 
            {
                // The start position is captured on the first hint only, so each hint ends with
                // the hand back at that position and not where the previous hint left it.
                if(_initialHandPosition == Vector3.zero)
                {
                    _initialHandPosition = _handTransform.position;
                }

                _handGO.SetActive(true);
            };

            tutorialSwingHintController.OnSwingHintEnds += () => 
            {
                _handGO.SetActive(false);
                _handTransform.position = _initialHandPosition;
            };

            mbed.AutoSubscribe(this);
        }

        void IUpdateConsumer.Update()
        {
            if(_swingControlsOverrider.InterceptionEnabled && _swingControlsOverrider.OverridenIsUserGivingInput)
            {
                var handVelocity = _swingControlsOverrider.OverridenAngularVelocity * _handSpeed;
                _handTransform.position = 
                    _handTransform.position.ChangeX(x => x + handVelocity.x).ChangeY(y => y + handVelocity.y);
            }
        }
    }
}
