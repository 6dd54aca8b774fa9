/*
 * Runs the first tutorial step, which teaches the swing gesture with three UI checkpoints
 * (backswing start, backswing end, forward-swing end) and two areas that flag a crooked drag.
 * Pointer events on these zones set the checkpoint flags. Lane-rule events (club touches ball,
 * ball in hole, hole missed) and the mouse release in Update then judge the attempt. Every mistake
 * goes through notifyMistake, which disables the tutorial and shows a message. It then waits for
 * the mouse button to be released before resetSwingTut re-arms the checkpoints and, if the ball
 * has moved, resets it. Swinging stays disabled until the first intro message sequence ends. Init
 * must run before any of these handlers fire.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using GolfMini;
using Talletra;
using Talletra.Flows;

namespace GolfMini {
	public class TutorialStep1View : MonoBehaviour {
		public Color CheckpointReachedColor;


		public PointerZone BackgroundZone;

		public GameObject BackswingStartCheckpoint;
		public GameObject BackswingOffDetectorArea;
		public GameObject ForwardswingOffDetectorArea;
		public GameObject BackswingEndCheckpoint;
		public GameObject ForwardSwingEndCheckpoint;


		public GameObject Hand;
		public Animator HandAnimator;

		private Image _backswingStartCheckpointImage;
		private PointerZone _backswingStartCheckpointZone;

		private Image _backswingEndCheckpointImage;
		private PointerZone _backswingEndCheckpointZone;

		private Color _swingImagesStartColor;

		private Image _forwardSwingEndCheckpointImage;
		private PointerZone _forwardSwingEndCheckpointZone;

		/// <summary>
		/// True while an attempt is being judged; mistake checks in Update, the background press
		/// and the club or hole handlers apply only while it is set.
		/// </summary>
		private bool _swingTutActive;

		private bool _firstCheckpointReached;
		private bool _secondCheckpointReached;
		private bool _thirdCheckpointReached;

		private bool _ballWasHit;

		private LevelController _levelController;

		private bool _mistakeNotificationInProgress;
		/// <summary>
		/// Set when a mistake is shown while the button is still held, so Update can finish the
		/// notification on release.
		/// </summary>
		private bool _waitForMouseReleaseAfterNotification;

		private IDelayedMethodInvoker _delayed;

		private CommonTutorialView _commonTutView;
		protected TutorialStep1LaneRulesController _laneRules;
		private bool _firstMultimessagesWasShown;


		public void Init(TutorialStep1LaneRulesController laneRules, LevelController levelController, IDelayedMethodInvoker delayed, CommonTutorialView commonTutView) {
			_commonTutView = commonTutView;
			_laneRules = laneRules;
			_levelController = levelController;
			_delayed = delayed;

			_backswingStartCheckpointImage = BackswingStartCheckpoint.GetComponent<Image>();
			_backswingStartCheckpointZone = BackswingStartCheckpoint.GetComponent<PointerZone>();
			_backswingEndCheckpointImage = BackswingEndCheckpoint.GetComponent<Image>();
			_backswingEndCheckpointZone = BackswingEndCheckpoint.GetComponent<PointerZone>();
			_forwardSwingEndCheckpointImage = ForwardSwingEndCheckpoint.GetComponent<Image>();
			_forwardSwingEndCheckpointZone = ForwardSwingEndCheckpoint.GetComponent<PointerZone>();

			_commonTutView.OnRetryStep += onRetryStep;

			// The start checkpoint's initial colour is reused to restore all three checkpoints on
			// reset.
			_swingImagesStartColor = _backswingStartCheckpointImage.color;

			// Everything stays hidden and swinging stays off until the intro messages finish.
			_swingTutActive = false;
			BackswingStartCheckpoint.SetActive(false);
			BackswingOffDetectorArea.SetActive(false);
			ForwardswingOffDetectorArea.SetActive(false);
			BackswingEndCheckpoint.SetActive(false);
			ForwardSwingEndCheckpoint.SetActive(false);
			Hand.SetActive(false);

			BackgroundZone.PointerDown += backgroundZone_PointerDown;


			laneRules.SwingEnabled = false;


			_backswingStartCheckpointZone.PointerDown += (PointerEventData e) => {
				_commonTutView.HideCurrentTutorialMessage();

				// Maps the press's share of the screen width onto the checkpoint's width. Example:
				// a press at x 250 on a 1000-pixel screen with a 200-wide checkpoint gives 50. The
				// backswing end, the forward-swing end and the hand are all moved to that x so
				// they line up with the finger.
				float posX = e.position.x;
				float maxCheckpointWidth = ((RectTransform)BackswingStartCheckpoint.transform).rect.width;
				float posXAbsolute = Mathf.Abs(posX / Screen.width);
				float posAbsoluteInCheckpoint = posXAbsolute * maxCheckpointWidth;

				_firstCheckpointReached = true;
				setCheckpointColor(_backswingStartCheckpointImage, CheckpointReachedColor);
				BackswingOffDetectorArea.SetActive(true);
				BackswingEndCheckpoint.SetActive(true);

				var backswingEndTransform = (RectTransform)BackswingEndCheckpoint.transform;
				backswingEndTransform.anchoredPosition = backswingEndTransform.anchoredPosition.ChangeX(posAbsoluteInCheckpoint);

				var forwardSwingEndTransform = (RectTransform)ForwardSwingEndCheckpoint.transform;
				forwardSwingEndTransform.anchoredPosition = forwardSwingEndTransform.anchoredPosition.ChangeX(posAbsoluteInCheckpoint);

				var handTransform = (RectTransform)Hand.transform;
				handTransform.anchoredPosition = handTransform.anchoredPosition.ChangeX(posAbsoluteInCheckpoint);
				Hand.SetActive(false);
			};

			// The two off-areas are active only after their checkpoint phase begins, so drags into
			// them count only during that phase.
			BackswingOffDetectorArea.GetComponent<PointerZone>().DragEnter += (e) => {
				notifyMistake(Translation.Get("TUT_MISTAKE_BACKSWING_NOTSTRAIGHT"));
			};

			ForwardswingOffDetectorArea.GetComponent<PointerZone>().DragEnter += (e) => {
				notifyMistake(Translation.Get("TUT_MISTAKE_FORWARDSWING_NOTSTRAIGHT"));
			};

			_backswingEndCheckpointZone.DragEnter += (e) => {
				_secondCheckpointReached = true;
				// Reaching the backswing end swaps the start checkpoint for the forward-swing
				// target and its off-area.
				BackswingStartCheckpoint.SetActive(false);
				ForwardSwingEndCheckpoint.SetActive(true);
				ForwardswingOffDetectorArea.SetActive(true);
				setCheckpointColor(_backswingEndCheckpointImage, CheckpointReachedColor);
			};

			_forwardSwingEndCheckpointZone.DragEnter += (e) => {
				_thirdCheckpointReached = true;
				setCheckpointColor(_forwardSwingEndCheckpointImage, CheckpointReachedColor);
			};

			laneRules.OnHoleWasMissed += onHoleWasMissed;
			laneRules.OnBallInHole += laneRules_OnBallInHole;
			laneRules.OnLevelReady += laneRules_OnLevelReady;
			laneRules.OnClubTouchedBall += laneRules_OnClubTouchedBall;

			_commonTutView.OnLastMessageShown += _commonTutView_OnLastMessageShown;

			Analytics.CustomEvent("TutorialStep", new Dictionary<string, object> {
				{"Action", "Start"},
				{"StepNumber", 1}
			}, false);
		}

		private void _commonTutView_OnLastMessageShown() {
			// Runs only for the first message sequence; later mistake messages re-arm through
			// onInputReleasedAfterNotification instead.
			if (!_firstMultimessagesWasShown) {
				_laneRules.SwingEnabled = true;
				_firstMultimessagesWasShown = true;
				resetSwingTut();
			}
		}

		private void onRetryStep() {
			resetSwingTut();
			_laneRules.ResetBall();
		}

		private void Update() {
			if (Input.GetMouseButtonUp(0)) {
				// On release after starting, stopping before the backswing end is "not far
				// enough", and passing it without hitting the ball is "released too early".
				if (_swingTutActive && _firstCheckpointReached) {
					if (!_secondCheckpointReached) {
						notifyMistake(Translation.Get("TUT_MISTAKE_BACKSWING_NOTFARENOUGH"));
					} else if (!_ballWasHit) {
						notifyMistake(Translation.Get("TUT_MISTAKE_RELEASETOOEARLY"));
					}
				}

				if (_waitForMouseReleaseAfterNotification) {
					onInputReleasedAfterNotification();
				}
			}
		}

		private void backgroundZone_PointerDown(PointerEventData obj) {
			if (_swingTutActive) {
				notifyMistake(Translation.Get("TUT_MISTAKE_STARTONZONE"));
			}
		}

		private void notifyMistake(string message) {
			// The flag prevents messages from stacking until the current one is dismissed on
			// release. disableSwingTut clears the active flag, so the other checks stop firing.
			if (!_mistakeNotificationInProgress) {
				_mistakeNotificationInProgress = true;
				disableSwingTut();
				_commonTutView.ShowTutorialMessage(new[] { message });
				waitForInputReleasedAfterNotification();
			}
		}

		private void waitForInputReleasedAfterNotification() {
			if (Input.GetMouseButton(0)) {
				_waitForMouseReleaseAfterNotification = true;
			} else {
				onInputReleasedAfterNotification();
			}
		}

		private void onInputReleasedAfterNotification() {
			_waitForMouseReleaseAfterNotification = false;
			_mistakeNotificationInProgress = false;

			resetSwingTut();

			// The ball is reset after a 0.25 s delay, and only when it is not already near its
			// start.
			if (!_levelController.IsBallRoughlyAtInitialPositionForResets) {
				_delayed.InvokeLater(() => _laneRules.ResetBall(), 0.25f);
			}
		}

		private void setCheckpointColor(Image imageItem, Color newColor) {
			float alphaBeforeChange = imageItem.color.a;
			// Only the RGB changes; the image keeps its own alpha.
			imageItem.color = new Color(newColor.r, newColor.g, newColor.b, alphaBeforeChange);
		}

		


		private void laneRules_OnLevelReady() {
			_commonTutView.ShowTutorialMessage_Translate("TUT_INTRO_STEP1", false, true);
			_commonTutView.LevelIsReady();
		}

		private void laneRules_OnBallInHole() {
			if (_swingTutActive) {
				// A sunk ball still counts as a mistake unless the forward swing reached its end
				// checkpoint.
				if (_thirdCheckpointReached) {
					disableSwingTut();
					_commonTutView.ShowStepFinishedMessage(Translation.Get("TUT_STEP1_FINISHMESSAGE"));
				} else {
					notifyMistake(Translation.Get("TUT_STEP1_MISTAKE_FORWARDSWING_NOTFARENOUGH_BUTINHOLE"));
				}
			}
		}

		private void onHoleWasMissed() {
			// The checks run in priority order: an incomplete forward swing is reported before any
			// verdict on hit strength, and a plain miss is the fallback.
			string mistakeMessage;

			if (!_thirdCheckpointReached) {
				mistakeMessage = Translation.Get("TUT_STEP1_MISTAKE_FORWARDSWING_NOTFARENOUGH");
			} else if (_laneRules.LastHitWasWayTooHard) {
				mistakeMessage = Translation.Get("TUT_STEP1_MISTAKE_WAYTOOHARD");
			} else if (_laneRules.LastHitWasABitTooHard) {
				mistakeMessage = Translation.Get("TUT_STEP1_MISTAKE_TOOHARD");
			} else if (!_laneRules.LastHitWasHardEnough) {
				mistakeMessage = Translation.Get("TUT_STEP1_MISTAKE_TOOSOFT");
			} else {
				mistakeMessage = Translation.Get("TUT_STEP1_MISTAKE_MISSED");
			}
			
			notifyMistake(mistakeMessage);
		}

		private void laneRules_OnClubTouchedBall() {
			if (_swingTutActive) {
				_ballWasHit = true;

				// Touching the ball before the backswing end is reached is a mistake.
				if (!_secondCheckpointReached) {
					notifyMistake(Translation.Get("TUT_MISTAKE_BACKSWING_NOTFARENOUGH"));
				}
			}
		}

		private void resetSwingTut() {
			// Also clears the lane rules' last-hit verdicts, so an earlier shot does not affect
			// the next judgement.
			_laneRules.ResetLastHitVars();

			_ballWasHit = false;

			_firstCheckpointReached = false;
			_secondCheckpointReached = false;
			_thirdCheckpointReached = false;

			_swingTutActive = true;

			setCheckpointColor(_backswingStartCheckpointImage, _swingImagesStartColor);
			setCheckpointColor(_backswingEndCheckpointImage, _swingImagesStartColor);
			setCheckpointColor(_forwardSwingEndCheckpointImage, _swingImagesStartColor);

			BackswingStartCheckpoint.SetActive(true);
			BackswingEndCheckpoint.SetActive(false);
			ForwardswingOffDetectorArea.SetActive(false);
			BackswingOffDetectorArea.SetActive(false);
			ForwardSwingEndCheckpoint.SetActive(false);
			Hand.SetActive(true);
		}

		private void disableSwingTut() {
			// Reuses the reset to clear the flags and colours, then clears the active flag and
			// hides the start checkpoint and the hand.
			resetSwingTut();
			_swingTutActive = false;
			BackswingStartCheckpoint.SetActive(false);
			BackswingEndCheckpoint.SetActive(false);
			Hand.SetActive(false);
		}
	}
}
