using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

using Object = UnityEngine.Object;

/// <summary>
/// Shows the average frame rate over each updateInterval, followed by spike counts. Spikes are
/// single frames under 50, 28 or 12 fps, bucketed as light, medium and heavy.
/// </summary>
public class HUDFPS : MonoBehaviour {
	// Attach this to a GUIText to make a frames/second indicator.
	//
	// It calculates frames/second over each updateInterval,
	// so the display does not keep changing wildly.
	//
	// It is also fairly accurate at very low FPS counts (<10).
	// We do this by accumulating the time of each frame and
	// dividing the frame count by it. This way we end up with
	// correct overall FPS even if the interval renders something like
	// 5.5 frames.
	
	public float updateInterval = 0.5f;
	
	private float accum = 0f; // Time accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	private List<Spike> _mediumSpikes = new List<Spike>();
	private List<Spike> _heavySpikes  = new List<Spike>();
	private List<Spike> _lightSpikes  = new List<Spike>();
	
	private StringBuilder _fpsStringBuilder = new StringBuilder();

	// Code
	void Start()
	{		
		if( !guiText )
		{
			Debug.Log( "UtilityFramesPerSecond needs a GUIText component!" );
			enabled = false;
			return;
		}

		timeleft =  updateInterval;
	}
	
	void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;
		// Per-frame rate from unscaled time, so time scale has no effect. For example, a 0.1 s
		// frame gives 10 fps and counts as a heavy spike. A frame of 50 fps or more records
		// nothing.
		float fpsNow = 1.0f / deltaTime;
		if (fpsNow < 12)
			_heavySpikes.Add(new Spike(fpsNow));
		else if (fpsNow < 28)
			_mediumSpikes.Add(new Spike(fpsNow));
		else if (fpsNow < 50)
			_lightSpikes.Add(new Spike(fpsNow));

		timeleft -= deltaTime;
		accum += deltaTime;
		++frames;

		// Interval ended - update guiText and start new interval
		if( timeleft <= 0.0f)
		{
			clearOldSpikes(_heavySpikes);
			clearOldSpikes(_mediumSpikes);
			clearOldSpikes(_lightSpikes);
			
			// display two fractional digits (f2 format)
			float fps = frames / accum;
			string colorCaption;
			if (fps < 20)
				colorCaption = "red";
			else if (fps < 30)
				colorCaption = "yellow";
			else
				colorCaption = "white";
			// The builder is only cleared after the text is assigned, so everything appended
			// during this block forms one display string.
			_fpsStringBuilder.AppendFormat("<color={0}>{1:F2} FPS</color>", colorCaption, fps).Append(" —");
			
			addColorizedSpikeTOStrBuilder(_lightSpikes, "white");
			addColorizedSpikeTOStrBuilder(_mediumSpikes, "yellow");
			addColorizedSpikeTOStrBuilder(_heavySpikes, "red");

			// Light spikes are counted but never listed; only medium and heavy values get a line.
			spikeListToDisplay(_mediumSpikes, "yellow");
			spikeListToDisplay(_heavySpikes, "red");

			guiText.text = _fpsStringBuilder.ToString();
			
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
			_fpsStringBuilder.Length = 0;
		}
	}

	private void spikeListToDisplay(List<Spike> spikeList, string color) {
		_fpsStringBuilder.Append("\n");
		for (int i = 0; i < spikeList.Count; i++) {
			if (i != 0)
				_fpsStringBuilder.Append(" ");
			// The cast truncates, so 11.7 fps is listed as 11.
			addColorizedTextToStrBuilder((int)spikeList[i].Fps, color, _fpsStringBuilder);
		}
	}

	private void addColorizedSpikeTOStrBuilder(List<Spike> spikeList, string color) {
		// sample last one second
		int recentSpikesCount = 0;
		// Counts only the last second, while the lists keep spikes for seven seconds.
		float tRecent = Time.realtimeSinceStartup - 1f;
		foreach (var s in spikeList) {
			if (s.TimeAppeared >= tRecent)
				recentSpikesCount++;
		}
		
		_fpsStringBuilder.Append(" ");
		
		if (recentSpikesCount > 0)
			addColorizedTextToStrBuilder(recentSpikesCount, color, _fpsStringBuilder);
		else
			_fpsStringBuilder.Append(recentSpikesCount);

	}
	
	private void addColorizedTextToStrBuilder(int value, string color, StringBuilder strBuilder) {
		strBuilder.Append("<color=").Append(color).Append(">");
		strBuilder.Append(value);
		strBuilder.Append("</color>");
	}

	private void clearOldSpikes(List<Spike> spikeList) {
		//trim spikes that expired before displaying period
		var tNotExpired = Time.realtimeSinceStartup - 7f;
		// Spikes older than seven seconds are dropped, so the listed values span at most that
		// window.
		spikeList.RemoveAll(x => x.TimeAppeared < tNotExpired);
	}
	
	private struct Spike {
		public float TimeAppeared;
		public float Fps;
		
		public Spike(float fps) {
			TimeAppeared = Time.realtimeSinceStartup;
			Fps = fps;
		}
	}
}
