/*
 * Drives the training-mode HUD for one lane, and Init must run first. Init stores the level and
 * training controllers and wires a flow that opens the lane-finished panel when the ball goes in.
 * It also adds translation and back-button subscriptions. The button handlers then forward to
 * those controllers: retry and restart reset the ball, the pause menu pauses and resumes the
 * level, lane changes go through TrackSelectionView, and exit aborts the training.
 */
using UnityEngine;
using Talletra.Flows;
using Talletra.PubSub;
using GolfMini.Model;
using GolfMini.Flow;
using UnityEngine.UI;
using System;

namespace GolfMini
{
	public class TrainingView : MonoBehaviour
	{
		LevelController _levelController;
		TrainingController _trainingController;

		public GameObject LaneFinishedPanel;
		public GameObject PauseMenu;
		public GameObject WatchReplayButton;
		public GameObject ToolbarHUD;
		public TrackSelectionView TrackSelectionView;
        public Text LaneNameLabel;

		RootModel _rootModel;
        BackButtonManager _backButtonManager;
        EveryplayHelper _everyplayHelper;

        public void Init(LevelController levelController, TrainingController trainingController, TrainingLaneRulesController laneRulesController, TrainingLanePlay laneModel, IFlowBuilder f,
            RootModel rootModel, BackButtonManager backButtonManager, EveryplayHelper everyplayHelper)
        {
            // Starts hidden, and the ball-in-hole flow below is what shows it.
            LaneFinishedPanel.SetActive(false);

            _levelController = levelController;
            _trainingController = trainingController;
            _rootModel = rootModel;
            _backButtonManager = backButtonManager;
            _everyplayHelper = everyplayHelper;

            TrackSelectionView.Refresh(laneModel.Training.CurrentCourse.Lanes);

            f
                .When(laneRulesController.BallGotInHole)
                .Do(() =>
                    {
                        LaneFinishedPanel.SetActive(true);
                        // The replay button appears only when the helper reports that an automatic
                        // replay is available.
                        WatchReplayButton.SetActive(everyplayHelper.AutoReplayAvailable);
                    })
                .Execute();

            ToolbarHUD.SetActive(true);
            PauseMenu.SetActive(false);
            TrackSelectionView.gameObject.SetActive(false);

            TrackSelectionView.OnOpenLane += TrackSelectionView_OnOpenLane;

            // Set now and again on every translation update, so the label follows the current
            // translations.
            setLaneNameText(laneModel);

            Translation.OnTranslationsUpdated.Subscribe(() => {
                setLaneNameText(laneModel);
            });


            _backButtonManager.BackHitWithoutForegroundWindow.Subscribe(() =>
                {
                    ExitTraining();
                });
        }

        private void setLaneNameText(TrainingLanePlay laneModel)
        {
            // Shows the lane number one-based: with CurrentLaneIndex 0 the label reads "1 - "
            // followed by the lane's display name.
            LaneNameLabel.SetText(string.Format("{0} - {1}", laneModel.Training.CurrentLaneIndex + 1, laneModel.Training.CurrentLane.DisplayName));  
        }

        void TrackSelectionView_OnOpenLane(int laneIndex)
		{
            Talletra.Logging.Logger.Current.Info("OnOpenLane log info: _trainingController null? {0}, _rootModel.CurrentTraining null? {1}, laneIndex: {2}",
                                            _trainingController == null, _rootModel.CurrentTraining == null, laneIndex);

            // Recovers when no training is active by building one from the course shown in the
            // selection view, so the IndexOf lookup below has a course to find.
            if (_rootModel.CurrentTraining == null)
            {
                _rootModel.CurrentTraining = new Training() { CurrentCourse = TrackSelectionView.Course, };
                Debug.LogError("mitigated error in training OnOpenLane, CurrentTraining was null and has been recreated");
            }

			// SwitchToLane takes the course as its position in AllCourses, not as the course
			// object.
			_trainingController.SwitchToLane(_rootModel.AllCourses.IndexOf(_rootModel.CurrentTraining.CurrentCourse), laneIndex);
		}	

		
		/// <summary>
		/// Same as RestartLane, and also hides the lane-finished panel for retries made from it.
		/// </summary>
		public void Retry ()
		{
			leavePauseMenu ();
			_levelController.ResetBall ();
			LaneFinishedPanel.SetActive (false);
		}
		
		public void NextLane ()
		{
			_trainingController.LoadNextLevel ();
		}
		
		public void ChooseOtherLane ()
		{
            TrackSelectionView.gameObject.SetActive(true);
			_backButtonManager.AddNewlyOpenedForegroundWindow(TrackSelectionView.gameObject);
		}

		public void Pause()
		{
			_levelController.PauseLevel ();
			PauseMenu.SetActive(true);

			// A back press on the open pause menu resumes the level, and the callback returns
			// true.
			_backButtonManager.AddNewlyOpenedForegroundWindow(PauseMenu, () =>
				{
					Resume();
					return true;
				});
		}

		public void Resume()
		{
			leavePauseMenu ();
			_levelController.ResumeLevel ();
		}

		/// <summary>
		/// Only restores the HUD and hides the menu; resuming the level is left to Resume.
		/// </summary>
		void leavePauseMenu()
		{
			ToolbarHUD.SetActive(true);	
			PauseMenu.SetActive(false);
		}

		public void RestartLane()
		{
			leavePauseMenu ();
			_levelController.ResetBall ();
		}
		
		public void ExitTraining()
		{
			_trainingController.AbortTraining ();
		}
				
		public void WatchReplay()
		{
			_everyplayHelper.WatchLastReplay ();
		}
	}
}
