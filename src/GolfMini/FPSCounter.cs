/*
 * Counts frames over about three seconds of unscaled time, raises OnNewFPSValue with the average,
 * and then starts a new window.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace GolfMini{
	public class FPSCounter : MonoBehaviour
	{
		private float _timeLeft;
		private int _accumFrames;
		private float _interval = 3f;
		private float _latestFPS = -1f;

		public event System.Action<float> OnNewFPSValue = delegate{};

		private void Awake()
		{
			_timeLeft = _interval;
		}

		public bool IsReady { get { return _latestFPS > 0f; } }

		private void Update () {
			float timeDelta = Time.unscaledDeltaTime;
			_timeLeft -= timeDelta;
			_accumFrames ++;

			if (_timeLeft < 0.0f) {
				// The window overshoots by part of a frame, so the overshoot is added back. For
				// example, 181 frames over 3.02 s give about 60 fps.
				float realDelta = _interval + (-_timeLeft);
				_latestFPS = _accumFrames / realDelta;
				OnNewFPSValue(_latestFPS);
				_accumFrames = 0;
				_timeLeft = _interval;
			}
		}
	}
}
