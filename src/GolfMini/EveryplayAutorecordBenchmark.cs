/*
 * Takes one frame-rate sample per level for the benchmark run by EveryplayHelper. Init creates a
 * separate FPSCounter object and subscribes to it, and the first value that counter reports is
 * passed to OnAutorecordBenchmarkResults. Later values are ignored. If a recording is still
 * running when this component is destroyed, it is stopped.
 */
using Talletra.Logging;
using UnityEngine;

namespace GolfMini
{
	public class EveryplayAutorecordBenchmark : MonoBehaviour
	{
		private enum BenchmarkPhase
		{
			MeasuringFPSWithoutRecording,
			EveryplayStartRecord,
			WaitingForFPSWhileRecording,
			Done
		};

		private EveryplayHelper _everyplayHelper;
		private FPSCounter _fpsCounter;
		private float _benchmarkStartTime = -1f;
		private float _previousFPS = -100f;
		private BenchmarkPhase _currentPhase;
		private float _currentPhaseStartTime;
		private ILogger _log;
		private float _fpsWithoutRecording;
		private bool _benchmarkResultsSentForLevel = false;


		public void Init(EveryplayHelper everyplayHelper)
		{
			_everyplayHelper = everyplayHelper;
			_fpsCounter = new GameObject("EveryplayBenchmarkFPSCounter").AddComponent<FPSCounter> ();
			_fpsCounter.OnNewFPSValue+= onNewFPSValue;
			_log = Logger.Current;
		}

		private void Awake()
		{
			
		}

		private void onNewFPSValue(float fps)
		{
			// The flag is never cleared, so each instance forwards exactly one measurement.
			if (!_benchmarkResultsSentForLevel)
			{
				_everyplayHelper.OnAutorecordBenchmarkResults(fps);
				_benchmarkResultsSentForLevel = true;
			}
		}

		private void moveOnToNextPhase()
		{
			_currentPhase = _currentPhase + 1;
			_currentPhaseStartTime = Time.unscaledTime;
		}
		
		private void OnDestroy()
		{
			if (Everyplay.IsRecording ())
			{

				Everyplay.StopRecording();
			}
		}
	}
}
