/*
 * Slides iGUI elements in from a screen edge, out past one, or to a given position, easing every
 * frame through the MonoBehaviour event dispatcher. UIAnim's factory methods create a UIAnimation,
 * and its fluent setters adjust timing before a deferred call builds one ElementAnimator per
 * element and starts them. Each ElementAnimator waits out the delay, fixes its start, target and
 * final positions, then moves on each update until done. All animations of a UIAnim share one
 * counter of running element animators, which blocks new animations while non-zero and backs
 * AnimationsInProgress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using iGUI;

namespace Talletra.UI.IGUI {
	public class UIAnim : FluentClass {
		public enum AnimationType {
			In,
			Out,
			To
		}

		public enum AnimationDirection {
			Top,
			Right,
			Bottom,
			Left
		}

		public class UIAnimation : FluentClass {
			/// <summary>
			/// Element i runs for _baseDuration + i times this value; with both defaults three
			/// elements take 0.3, 0.45 and 0.6 s, all starting together and finishing staggered.
			/// </summary>
			private float _durationOffsetBetweenControls = 0.15f;
			private float _baseDuration = 0.3f;
			private iGUIElement[] _elements;
			/// <summary>
			/// Null only for To, which never calls getExteriorPosition.
			/// </summary>
			private AnimationDirection? _animationDirection;
			private iTweeniGUI.EaseType _easeType;
			private float _delay;
			private UIAnim _parentAnimator;
			private Action _callbackWhenFinished;
			private List<ElementAnimator> _elementAnimators;
			private AnimationType _animationType;
			private Vector2? _destinationPosition;

			public UIAnimation(UIAnim animator, iGUIElement[] elements, AnimationType animationType, iTweeniGUI.EaseType easeType, AnimationDirection? animationDirection = null, Vector2? destinationPosition = null) {
				_elementAnimators = new List<ElementAnimator>();
				_parentAnimator = animator;
				_elements = elements;
				_animationType = animationType;
				_easeType = easeType;
				_animationDirection = animationDirection;
				_destinationPosition = destinationPosition;
				
				// While any element animator of this UIAnim is counted as running, nothing is
				// scheduled and this animation never plays. The counter only rises in
				// ElementAnimator.Start, which runs from the deferred call, so animations created
				// in the same frame all pass this check.
				if (animator._animationsInProgress == 0) {

					// In elements are hidden at once and re-enabled one by one when
					// ElementAnimator.Start begins their movement.
					if (this._animationType == AnimationType.In) {
						foreach (iGUIElement el in elements) {
							el.setEnabled(false);
						}
					}

					// Deferred by 0.001 s so that fluent calls chained onto the constructor are
					// already applied when the durations, the delay and the finish callback are
					// read.
					animator._delayedMethodInvoker.InvokeLater(() => {
						refreshElementAnimators();
						startAnimation();
					}, 0.001f);
				}
			}

			/// <summary>
			/// These setters, like the offset and sequencing methods below, only take effect if
			/// called before the deferred start runs.
			/// </summary>
			public UIAnimation WithEaseType(iTweeniGUI.EaseType easeType) {
				_easeType = easeType;
				return this;
			}

			public UIAnimation WithBaseDuration(float baseDuration) {
				_baseDuration = baseDuration;
				return this;
			}

			public UIAnimation WithDurationOffsetBetweenControls(float offset) {
				_durationOffsetBetweenControls = offset;
				return this;
			}

			public UIAnimation WithDelay(float delay) {
				_delay = delay;
				return this;
			}

			/// <summary>
			/// WithOffsetFrom adjusts this animation from the other's timing and returns this;
			/// Offset adjusts the other from this one's timing and returns the other.
			/// </summary>
			public UIAnimation WithOffsetFrom(UIAnimation otherAnimation) {
				return offsetAnimation(otherAnimation, this);
			}

			public UIAnimation Offset(UIAnimation otherAnimation) {
				return offsetAnimation(this, otherAnimation);
			}

			private UIAnimation offsetAnimation(UIAnimation baseAnim, UIAnimation offsetAnim) {
				// offsetAnim copies baseAnim's delay but gets longer durations: with defaults and
				// three elements in baseAnim, offsetAnim's first element lasts 0.3 + 3 × 0.15 +
				// 0.15 = 0.9 s and its next 1.05 s.
				offsetAnim._baseDuration = baseAnim._baseDuration + baseAnim._elements.Length * baseAnim._durationOffsetBetweenControls + offsetAnim._durationOffsetBetweenControls;
				offsetAnim._delay = baseAnim._delay;
				return offsetAnim;
			}

			public UIAnimation StartAfter(UIAnimation otherAnimation, float delay = 0) {
				// E.g. other with delay 0.2, default timings and two elements gives 0.2 + 0.3 + 2
				// × 0.15 = 0.8 s, plus the extra delay.
				_delay = otherAnimation._delay + otherAnimation._baseDuration + otherAnimation._elements.Length * otherAnimation._durationOffsetBetweenControls + delay;
				return this;
			}

			public UIAnimation Then(UIAnimation otherAnimation, float delay = 0) {
				// Same sum as StartAfter with the roles swapped; returning the other lets a chain
				// continue on the later animation.
				otherAnimation._delay = this._delay + this._baseDuration + this._elements.Length * this._durationOffsetBetweenControls + delay;
				return otherAnimation;
			}

			public UIAnimation CallbackWhenFinished(Action action) {
				_callbackWhenFinished = action;
				return this;
			}

			private void startAnimation() {
				foreach (ElementAnimator animator in _elementAnimators) {
					animator.Start();
				}
			}

			private void refreshElementAnimators() {
				_elementAnimators.Clear();
				for (int i = 0; i < _elements.Length; i++) {
					Action goalCallback = null;
					// Only the last element carries the finish callback; with a non-negative
					// offset it has the longest duration, so it ends last.
					if (i == _elements.Length - 1) {
						goalCallback = _callbackWhenFinished;
					}
					_elementAnimators.Add(new ElementAnimator(this, _elements[i], _baseDuration + i * _durationOffsetBetweenControls, goalCallback));
				}
			}



			/// <summary>
			/// Drives one element: Start schedules the setup after the delay and subscribes to
			/// updates, then Update advances progress until it reaches 1, where it finalizes and
			/// unsubscribes.
			/// </summary>
			private class ElementAnimator : IMonoBehaviourEventConsumer, IUpdateConsumer {
				/// <summary>
				/// Start never begins movement before 0.1 s after the level loaded, whatever _delay
				/// is.
				/// </summary>
				private const float _minimumDelayBeforeFirstAnimation = 0.1f;

				private float _currentAnimationMovementProgress;
				private UIAnimation _parentAnimation;
				private iGUIElement _element;
				private Vector2 _startPosition;
				private Vector2 _targetPosition;
				private Action _callbackWhenElementAnimationFinished;
				/// <summary>
				/// Where the element is left on finishing: its own pre-animation position for In
				/// and Out, the destination for To.
				/// </summary>
				private Vector2 _positionAfterAnimation;
				private float _duration;
				private float _rate;

				public ElementAnimator(UIAnimation parentAnimation, iGUIElement element, float duration, Action callbackWhenFinished) {
					_parentAnimation = parentAnimation;
					_element = element;
					_callbackWhenElementAnimationFinished = callbackWhenFinished;
					_duration = duration;
					_rate = 1 / _duration;
				}

				void IUpdateConsumer.Update() {
					// With duration 0.3 the rate is about 3.33, so at 60 frames a second progress
					// rises about 0.056 per frame and reaches 1 after about 18 frames.
					_currentAnimationMovementProgress += Time.deltaTime * _rate;

					// Clamping sends the last frame to the else branch, which puts the element
					// exactly at _positionAfterAnimation instead of at an interpolated point.
					if (_currentAnimationMovementProgress > 1f) {
						_currentAnimationMovementProgress = 1f;
					}

					if (_currentAnimationMovementProgress < 1) {
						Vector2 animPos;
						float easedValue = calcEasedProgress();
						animPos = Vector2.Lerp(_startPosition, _targetPosition, easedValue);

						// Any coordinate Between -2 and 0 or 0 and 2, other than 0, is snapped to
						// 0, e.g. (1.4, 50) becomes (0, 50). This keeps in-flight positions off 1
						// and 0.5, which iguiPosToAnimPos treats as alignment markers.
						animPos = ruleOutRelative(animPos);

						_element.setPosition(animPos);
					} else {
						_parentAnimation._parentAnimator._mbed.UnSubscribeUpdate(this);

						// Out elements end hidden and are then put back at their pre-animation
						// position, so a later In reads their normal layout as its target.
						if (_parentAnimation._animationType == AnimationType.Out) {
							_element.setEnabled(false);
						}
						_element.setPosition(_positionAfterAnimation);

						// Lowered once per element; the counter only returns to zero after every
						// started element of every animation on this UIAnim has finished.
						_parentAnimation._parentAnimator._animationsInProgress--;

						if (_callbackWhenElementAnimationFinished != null) {
							_callbackWhenElementAnimationFinished();
						}
					}
				}

				public void Start() {   
					// Counted before the delay, so AnimationsInProgress is already true while
					// elements wait to move.
					_parentAnimation._parentAnimator._animationsInProgress++;

					// E.g. _delay 0 with the level loaded 0.04 s ago waits 0.06 s; once 0.1 s have
					// passed since load, only _delay counts.
					float delayBeforeFirstAnimation = Mathf.Max(_parentAnimation._delay, (_minimumDelayBeforeFirstAnimation - Time.timeSinceLevelLoad));

					_parentAnimation._parentAnimator._delayedMethodInvoker.InvokeLater(() => {
						// The position is read after the delay, not at construction, and becomes
						// both the In target and the place Out elements return to.
						Vector2 iguiPosition = new Vector2(_element.positionAndSize.x, _element.positionAndSize.y);
						_positionAfterAnimation = iguiPosition;
						Vector2 iguiPositionInAnimPosition = iguiPosToAnimPos(iguiPosition);

						switch (_parentAnimation._animationType) {
							case AnimationType.In:
							_element.setEnabled(true);
							_startPosition = getExteriorPosition();
							_targetPosition = iguiPositionInAnimPosition;
							break;
							
							case AnimationType.Out:
							_startPosition = iguiPositionInAnimPosition;
							_targetPosition = getExteriorPosition();
							break;
							
							case AnimationType.To:
							_startPosition = iguiPositionInAnimPosition;
							// The destination also goes through iguiPosToAnimPos, so a 1 or 0.5 in
							// it acts as alignment.
							_targetPosition = iguiPosToAnimPos(_parentAnimation._destinationPosition.Value);
							_positionAfterAnimation = _parentAnimation._destinationPosition.Value;
							break;


							default:
							throw new NotImplementedException ();
						}

						// Placed at the start before subscribing, so a re-enabled In element first
						// appears at its exterior position rather than at its final spot.
						_element.setPosition(_startPosition);
						_currentAnimationMovementProgress = 0;

						_parentAnimation._parentAnimator._mbed.SubscribeUpdate(this, false);
					}, delayBeforeFirstAnimation);
				}

				private Vector2 getExteriorPosition() {
					Rect containerRect = this._element.containerRect;
					Vector2 screenResCompatibleWithDPIScale = getScreenResolutionCompatibleWithDPIScale();
					Vector2 exteriorPos;
					switch (_parentAnimation._animationDirection) {
						case AnimationDirection.Top:
							// Top: y = -(absolute y) - height, e.g. absolute y 120 and height 40
							// give -160; x keeps the element's own layout value.
							exteriorPos = new Vector2(this._element.positionAndSize.x, -getElementAbsoluteRect().y - this._element.rect.height);
							break;

						case AnimationDirection.Right:
							float containerWidth = containerRect.width;
							// Right: the sum equals screen width - container x; e.g. width 1000,
							// container x 200 and width 600 give 600 + 200 = 800.
							float spaceRightOfContainer = screenResCompatibleWithDPIScale.x - (containerRect.x + containerRect.width);
							exteriorPos = new Vector2(containerWidth + spaceRightOfContainer, this._element.positionAndSize.y);
							break;

						case AnimationDirection.Bottom:
							float containerHeight = containerRect.height;
							float spaceBelowContainer = screenResCompatibleWithDPIScale.y - (containerRect.y + containerRect.height);
							// Bottom: the same sum vertically, equal to screen height - container
							// y.
							exteriorPos = new Vector2(this._element.positionAndSize.x, containerHeight + spaceBelowContainer);
							break;

						case AnimationDirection.Left:
							// Left: x = -(absolute x) - width, mirroring Top.
							exteriorPos = new Vector2(-getElementAbsoluteRect().x - this._element.rect.width, this._element.positionAndSize.y);
							break;

						default:
							throw new NotImplementedException ();
					}

					// Converted like a layout position, so an x or y of 1 or 0.5 kept from
					// positionAndSize also becomes pixels.
					exteriorPos = iguiPosToAnimPos(exteriorPos);

					return exteriorPos;
				}

				private Rect getElementAbsoluteRect() {
					return this._element.getAbsoluteRectNonScaled();
				}

				private Vector2 getScreenResolutionCompatibleWithDPIScale() {
					// Screen pixels divided by dpiScale, e.g. 2048 wide at scale 2 gives 1024.
					float dpiScale = this._element.root.dpiScale;
					return new Vector2(Screen.width / dpiScale, Screen.height / dpiScale);
				}

				private Vector2 iguiPosToAnimPos(Vector2 pos) {
					// Determines the element setting bottom and right alignement
					if (pos.x == 1) {
						// E.g. container width 800 and element width 200: an x of 1 becomes 600
						// and an x of 0.5 becomes 300; y works the same with heights.
						pos.x = this._element.containerRect.width - getElementAbsoluteRect().width;
					}
					if (pos.x == 0.5f) {
						pos.x = this._element.containerRect.width / 2 - getElementAbsoluteRect().width / 2;
					}
					if (pos.y == 1) {
						pos.y = this._element.containerRect.height - getElementAbsoluteRect().height;
					}
					if (pos.y == 0.5f) {
						pos.y = this._element.containerRect.height / 2 - getElementAbsoluteRect().height / 2;
					}
					return pos;
				}

				private float ruleOutRelative(float value) {
					if (value != 0 && value.Between(-2, 0)) {
						return 0;
					} else if (value != 0 && value.Between(0, 2)) {
						return 0;
					} else {
						return value;
					}
				}

				private Vector2 ruleOutRelative(Vector2 value) {
					return new Vector2(ruleOutRelative(value.x), ruleOutRelative(value.y));
				}

				/// <summary>
				/// Every case passes progress with the constant arguments 0, 1, 1, and the result
				/// is the Lerp factor used in Update; linear returns progress unchanged.
				/// </summary>
				private float calcEasedProgress() {
					float easedValue;
					switch (_parentAnimation._easeType) {
						case iTweeniGUI.EaseType.easeInBack:
						easedValue = Back.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInBounce:
						easedValue = Bounce.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInCirc:
						easedValue = Circ.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInCubic:
						easedValue = Cubic.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInElastic:
						easedValue = Elastic.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInExpo:
						easedValue = Expo.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInQuad:
						easedValue = Quad.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInQuart:
						easedValue = Quart.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInQuint:
						easedValue = Quint.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInSine:
						easedValue = Sine.EaseIn(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutBack:
						easedValue = Back.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutBounce:
						easedValue = Bounce.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutCirc:
						easedValue = Circ.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutCubic:
						easedValue = Cubic.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutElastic:
						easedValue = Elastic.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutExpo:
						easedValue = Expo.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutQuad:
						easedValue = Quad.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutQuart:
						easedValue = Quart.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutQuint:
						easedValue = Quint.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeInOutSine:
						easedValue = Sine.EaseInOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutBack:
						easedValue = Back.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutBounce:
						easedValue = Bounce.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutCirc:
						easedValue = Circ.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutCubic:
						easedValue = Cubic.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutElastic:
						easedValue = Elastic.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutExpo:
						easedValue = Expo.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutQuad:
						easedValue = Quad.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutQuart:
						easedValue = Quart.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutQuint:
						easedValue = Quint.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.easeOutSine:
						easedValue = Sine.EaseOut(_currentAnimationMovementProgress, 0, 1, 1);
						break;

						case iTweeniGUI.EaseType.linear:
						easedValue = _currentAnimationMovementProgress;
						break;

						// An EaseType not listed here throws inside Update on the first moving
						// frame.
						default:
						throw new NotImplementedException ();
					}

					return easedValue;
				}
			}
		}

		private IDelayedMethodInvoker _delayedMethodInvoker;
		private IMonoBehaviourEventDispatcher _mbed;
		/// <summary>
		/// Element animators started but not yet finished, across all animations of this UIAnim;
		/// raised in Start and lowered at each finish.
		/// </summary>
		private int _animationsInProgress;

		public UIAnim(IDelayedMethodInvoker delayedMethodInvoker, IMonoBehaviourEventDispatcher mbed) {
			_delayedMethodInvoker = delayedMethodInvoker;
			_mbed = mbed;
		}
		
		public bool AnimationsInProgress {
			get {
				return this._animationsInProgress > 0;
			}
		}

		/// <summary>
		/// In animations default to easeOutExpo, except InTop with easeOutBounce; Out animations
		/// and To default to easeInExpo; WithEaseType overrides any of them.
		/// </summary>
		public UIAnimation InTop(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.In, iTweeniGUI.EaseType.easeOutBounce, AnimationDirection.Top);
		}
		
		public UIAnimation InRight(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.In, iTweeniGUI.EaseType.easeOutExpo, AnimationDirection.Right);
		}
		
		public UIAnimation InBottom(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.In, iTweeniGUI.EaseType.easeOutExpo, AnimationDirection.Bottom);
		}
		
		public UIAnimation InLeft(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.In, iTweeniGUI.EaseType.easeOutExpo, AnimationDirection.Left);
		}


		public UIAnimation OutTop(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.Out, iTweeniGUI.EaseType.easeInExpo, AnimationDirection.Top);
		}
		
		public UIAnimation OutRight(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.Out, iTweeniGUI.EaseType.easeInExpo, AnimationDirection.Right);
		}
		
		public UIAnimation OutBottom(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.Out, iTweeniGUI.EaseType.easeInExpo, AnimationDirection.Bottom);
		}
		
		public UIAnimation OutLeft(params iGUIElement[] controls) {
			return new UIAnimation(this, controls, AnimationType.Out, iTweeniGUI.EaseType.easeInExpo, AnimationDirection.Left);
		}


		/// <summary>
		/// Moves one element from its current position to destinationPosition and leaves it there,
		/// still enabled.
		/// </summary>
		public UIAnimation To(iGUIElement control, Vector2 destinationPosition) {
			return new UIAnimation(this, new [] { control }, AnimationType.To, iTweeniGUI.EaseType.easeInExpo, null, destinationPosition);
		}
	}
}
