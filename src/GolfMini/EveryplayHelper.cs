/*
 * Decides once per device whether automatic gameplay recording is cheap enough to enable, and then
 * runs it. On each ready level, OnLevelReadyForEveryplayBenchmark spawns a benchmark component
 * that reports one FPS sample to OnAutorecordBenchmarkResults. Unrecorded samples pile up until
 * two in a row agree within 1%. After that, each level records while it samples. Once two recorded
 * samples agree, the relative FPS loss is compared with a 3% limit and the verdict is saved to
 * PlayerPrefs. Scene switches stop any autorecording and attach the lane metadata gathered on
 * entering the lane.
 */
using System.Collections.Generic;
using Talletra.Logging;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
	public class EveryplayHelper
	{
		private bool _everyplayInitLogicExecuted;
		/// <summary>
		/// Loaded in the constructor. When set, no benchmark is spawned and the saved verdict is
		/// read during init instead.
		/// </summary>
		private bool _autorecordBenchmarkDoneOnDevice = false;
		private string _autorecordBenchmarkDonePrefKey = "EveryplayAutoRecordBenchmarkDone";
		private string _autorecordEnabledPrefKey = "EveryplayAutoRecordEnabled";
		private bool _recordingSupported;
		private bool _autorecordEnabled;

		private List<float> _fpsMeasuresWhileRecording = new List<float> ();
		private List<float> _fpsMeasuresWithoutRecording = new List<float> ();
		private RootModel _rootModel;
		/// <summary>
		/// Keys are overwritten but never removed here. The whole dictionary is attached to a
		/// recording when StopAutoRecording stops it.
		/// </summary>
		private Dictionary<string, object> _currentAutorecordMetadata = new Dictionary<string, object>();
		private bool _autoReplayAvailable;
		/// <summary>
		/// Set once two consecutive unrecorded samples agree, and never cleared afterwards. From
		/// then on, benchmark levels start recording before sampling.
		/// </summary>
		private bool _isSecondBenchmarkPhaseInProgress;
		/// <summary>
		/// Largest fraction of FPS recording may cost. A drop from 60 to 58.2 fps (ratio 0.03)
		/// still passes, but a drop to 58 (about 0.033) disables autorecord.
		/// </summary>
		private float _autoreplayMaxAllowedFPSCost = 0.03f;
		private bool _isAutorecordInProgress;
		private ILogger _log;
		private APISocket _socket;

		public EveryplayHelper(RootModel rootModel, SceneSwitcher sceneSwitcher, APISocket socket)
		{
			_rootModel = rootModel;
			_socket = socket;
			_log = Logger.Current;
			Everyplay.SetDisableSingleCoreDevices(true);
			Everyplay.ReadyForRecording += Everyplay_ReadyForRecording;
			_autorecordBenchmarkDoneOnDevice = PlayerPrefs.GetInt(_autorecordBenchmarkDonePrefKey, 0) > 0;
			sceneSwitcher.OnBeforeSwitchingScene += sceneSwitcher_OnBeforeSwitchingScene;
			sceneSwitcher.OnBeforeSwitchingToLane += sceneSwitcher_OnBeforeSwitchingToLane;

		}

		private void sceneSwitcher_OnBeforeSwitchingToLane(Lane lane)
		{
			if (shouldAutoRecordInThisGameMode())
			{
				// Names are stored in English whatever the UI language, and laneNumber is 1-based.
				SetAutorecordReplayMetadata("course", Translation.GetInLanguage(lane.Course.TranslationKey, LanguageCode.EN));
				SetAutorecordReplayMetadata("lane", Translation.GetInLanguage(lane.TranslationKey, LanguageCode.EN));
				SetAutorecordReplayMetadata("laneNumber", lane.Course.Lanes.IndexOf(lane) + 1);
			}
		}

		private void sceneSwitcher_OnBeforeSwitchingScene()
		{
			StopAutoRecording();
		}

		private void Everyplay_ReadyForRecording(bool enabled)
		{
			// The event may fire more than once; the init logic runs only on the first call.
			if (!_everyplayInitLogicExecuted)
			{
				_everyplayInitLogicExecuted = true;
				doEveryplayRecordingInitLogic();
			}
		}

		
		public bool AutoRecordEnabled
		{
			get { return _autorecordEnabled; }
		}

		public bool AutoReplayAvailable
		{
			get { return _autoReplayAvailable; }
		}

		private void doEveryplayRecordingInitLogic()
		{
			if (Everyplay.IsSupported() && Everyplay.IsRecordingSupported())
			{
				_recordingSupported = true;
				// Until the benchmark is done, autorecord stays off here;
				// OnAutorecordBenchmarkResults sets it when the benchmark finishes.
				if (_autorecordBenchmarkDoneOnDevice)
				{
					_autorecordEnabled = PlayerPrefs.GetInt(_autorecordEnabledPrefKey, 0) == 1;
					Logger.Current.Info("Autorecord replay enabled: ", _autorecordEnabled);
				}
			}
		}
		




		public void OnLevelReadyForEveryplayBenchmark()
		{
			// Cleared every level, so a replay is offered only after StartAutoRecording runs
			// again.
			_autoReplayAvailable = false;
			// No benchmark during tutorials, when recording was not found supported at init, or
			// once a verdict exists.
			if (_rootModel.CurrentTutorial == null && _recordingSupported && (!_autorecordBenchmarkDoneOnDevice))
			{
				Analytics.CustomEvent("AutoRecordBenchMarkStarted", null, true);
				new GameObject("EveryplayAutorecordBenchmark").AddComponent<EveryplayAutorecordBenchmark>().Init(this);
				// In the second phase, recording starts here so that the new component's sample is
				// taken while recording. OnAutorecordBenchmarkResults then stops it.
				if (_isSecondBenchmarkPhaseInProgress)
				{
					Everyplay.StartRecording();
				}
			}
		}

		private bool shouldAutoRecordInThisGameMode()
		{
			return ((_rootModel.CurrentLocalGame != null) || (_rootModel.CurrentTraining != null && _rootModel.CurrentLadderMatch == null));
		}

		public void StartAutoRecording()
		{
			if (_autorecordEnabled && shouldAutoRecordInThisGameMode())
			{
				// A previous autorecording that is still running is stopped first, so the new
				// recording begins at this call.
				if (_isAutorecordInProgress && Everyplay.IsRecording())
				{
					Everyplay.StopRecording();
				}
				_isAutorecordInProgress = true;
				Everyplay.StartRecording();
				_autoReplayAvailable = true;
			}
		}

		public void StopAutoRecording()
		{
			if (_autorecordEnabled && Everyplay.IsRecording() && _isAutorecordInProgress)
			{
				Everyplay.StopRecording();
				Everyplay.SetMetadata(_currentAutorecordMetadata);
			}
			// Cleared even when nothing was stopped, so a later call will not stop a recording
			// this class did not start.
			_isAutorecordInProgress = false;
		}

		public void WatchLastReplay()
		{
			Everyplay.PlayLastRecording ();
		}

		public void OnAutorecordBenchmarkResults(float fps)
		{
			

			// Whether Everyplay is recording decides which list the sample joins. A benchmark
			// recording is stopped right after its sample.
			if (Everyplay.IsRecording())
			{
				_log.Info("FPS Measure while recording: {0}", fps);
				_fpsMeasuresWhileRecording.Add (fps);
				Everyplay.StopRecording ();
			}
			else
			{
				_log.Info("FPS Measure without recording: {0}", fps);
				_fpsMeasuresWithoutRecording.Add (fps);
			}


			// Phase one checks only the unrecorded list. Phase two finishes only when two recorded
			// samples agree, so each phase needs at least two levels.
			if (!_isSecondBenchmarkPhaseInProgress)
			{
				bool lastTwoMeasuresCloseEnough = checkIfLast2MeasuresAreCloseEnough(_fpsMeasuresWithoutRecording);
				_isSecondBenchmarkPhaseInProgress = lastTwoMeasuresCloseEnough;
				if (_isSecondBenchmarkPhaseInProgress)
				{
					_log.Info ("We got two subsequent equivalent fps measures while not recording, we'll start the second phase and measure fps while recording");
				}
			}
			else if (checkIfLast2MeasuresAreCloseEnough(_fpsMeasuresWhileRecording))
			{
				_autorecordBenchmarkDoneOnDevice = true;
				PlayerPrefs.SetInt(_autorecordBenchmarkDonePrefKey, 1);
				
				float currentFPSAverage = getAverageFPSOfLatestMeasures(_fpsMeasuresWhileRecording);
				float fpsWithoutRecordingAverage = getAverageFPSOfLatestMeasures(_fpsMeasuresWithoutRecording);
				// Example: 50 fps unrecorded and 48 fps recorded give (50 - 48) / 50 = 0.04, which
				// is above 0.03, so autorecord is disabled.
				float ratioOfFPSLost = (fpsWithoutRecordingAverage - currentFPSAverage) / fpsWithoutRecordingAverage;
				bool tooMuchFPSLost = ratioOfFPSLost > _autoreplayMaxAllowedFPSCost;
				_autorecordEnabled = !tooMuchFPSLost;
				PlayerPrefs.SetInt(_autorecordEnabledPrefKey, _autorecordEnabled ? 1 : 0);
				PlayerPrefs.Save();

				Analytics.CustomEvent("AutoRecordBenchMarkFinished", new Dictionary<string, object>()
				{
					{"AutoRecordEnabled", _autorecordEnabled},
					{"AvgFpsWithoutRecording", fpsWithoutRecordingAverage},
					{"AvgFpsWhileRecording", currentFPSAverage},
					{"AutoRecordLossRatio", ratioOfFPSLost},
				}, false);
				_socket.Send("ar benchmark results", new SocketTuple<bool,float,float,float>(_autorecordEnabled,fpsWithoutRecordingAverage,currentFPSAverage,ratioOfFPSLost));
				
				_log.Info ("AutoRecord benchmark results: avgFPSWhileRecording = {0}, avgFpsWithoutRecording = {1}, lossRatio = {2} => _autorecordEnabled = {3} ", currentFPSAverage, fpsWithoutRecordingAverage, ratioOfFPSLost, _autorecordEnabled);
			}
		}

		private float getAverageFPSOfLatestMeasures(List<float> fpsMeasures)
		{
			// Reached only after checkIfLast2MeasuresAreCloseEnough has passed on both lists, so
			// each list holds at least two entries.
			float lastFPS = fpsMeasures[fpsMeasures.Count - 1];
			float secondToLastFPS = fpsMeasures[fpsMeasures.Count - 2];
			return (secondToLastFPS + lastFPS) / 2f;
		}

		private bool checkIfLast2MeasuresAreCloseEnough(List<float> fpsMeasures)
		{
			bool areCloseEnough = false;
			if (fpsMeasures.Count >= 2)
			{
				float lastFPS = fpsMeasures [fpsMeasures.Count - 1];
				float secondToLastFPS = fpsMeasures [fpsMeasures.Count - 2];
				// The difference is taken relative to the newest sample. 60 then 60.5 gives 0.5 /
				// 60.5 ≈ 0.008, which is close enough; 60 then 61 gives about 0.016, which is not.
				areCloseEnough = (System.Math.Abs(lastFPS - secondToLastFPS) / lastFPS) < 0.01f;
			}
			return areCloseEnough;
		}

		public void SetAutorecordReplayMetadata(string key, object value)
		{
			_currentAutorecordMetadata [key] = value;
		}
	}
}
