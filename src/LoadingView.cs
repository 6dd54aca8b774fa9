/*
 * Loading screen that fades out once the frame rate looks stable, or after a timeout, and can fade
 * back in on request. While FadeoutAtStartup is set and the display is not yet ready, Update
 * tracks unscaled frame times. Frames under 0.1 s for more than 0.15 s, or a slow frame more than
 * 2.5 s after Awake, start the fade-out. The fade-out sets opacity to 0, deactivates the object
 * and fires both ready events. The fade-in runs its callback once it reaches 1.
 */
using System;
using Talletra.Flows;
using Talletra.Logging;
using Talletra.Services;
using Talletra.UI;
using Talletra.Util;
using iGUI;
using UnityEngine;
using UnityEngine.UI;

public class LoadingView : MonoBehaviour, GolfMini.IDisplayReadyDetector{
	public Image Background;
	public Image Logo;
	public Image LogoText;
	public Text LoadingText;
	public CanvasGroup CanvasGroup;
    public bool FadeoutAtStartup = true;
    private float _defaultFadeoutDuration = 0.6f;
    private float _defaultFadeinDuration = 0.4f;
    public float DisplayReadyTimeout = 2.5f;
    private float _minFPSStableDuration = 0.15f;
    private float _stableDeltaTimeThreshold = 0.1f;

	SimpleEvent _onDisplayReady = new SimpleEvent("Level finished loading");
	public event Action OnDisplayReady = ()=>{};

    private bool _fadeOutInProgress;
    private float _currentFadeOpacity;
    private float _currentFadeoutRate;

    private bool _displayReady;

    private bool _stableFPSStarted;
    private float _stableFPSStartTime;
    private float _awakeTime;

    private bool _fadeinInProgress;
    private float _currentFadeinRate;
    private Action _fadeInFinishedCallback;

	void Awake () {
		setGeneralOpacity(1);
		_awakeTime = Time.unscaledTime;
	}

	void Update () {
        if(FadeoutAtStartup && !_displayReady) {
            var currTime = Time.unscaledTime;
            var deltaTime = Time.unscaledDeltaTime;
            // A frame time at or above the threshold resets the stable run. The timeout is checked
            // only on those slower frames.
            if(deltaTime < _stableDeltaTimeThreshold) {
                if(!_stableFPSStarted) {
                    _stableFPSStarted = true;
                    _stableFPSStartTime = currTime;
                }else if(currTime - _stableFPSStartTime > _minFPSStableDuration) {
                    // The reported rate is 1/0.1, which is 10 fps.
                    Logger.Current.Info("It took {0}s before fps became stable (fps must be greater than {2} for {1} seconds)", currTime-_awakeTime, _minFPSStableDuration, 1/_stableDeltaTimeThreshold);
                    displayReady();
                }
            }else {
                _stableFPSStarted = false;
                if(currTime - _awakeTime > DisplayReadyTimeout) {
                    Logger.Current.Info("DisplayReady Timeout (fps must be greater than {1} for {0} seconds)!!", _minFPSStableDuration, 1/_stableDeltaTimeThreshold);
                    displayReady();
                }
            }
            
        }

        // The fade-out is handled before the fade-in, so a requested fade-in waits while a
        // fade-out is running.
        if(_fadeOutInProgress) {
            // The rate is 1/0.6, about 1.67 per second, so a full fade takes about 0.6 s of
            // unscaled time.
            _currentFadeOpacity -= Time.unscaledDeltaTime * _currentFadeoutRate;
            if(_currentFadeOpacity <= 0) {
                _currentFadeOpacity = 0;
                _fadeOutInProgress = false;
                // Deactivating the object stops Update, so the ready events fire once per
                // fade-out.
                this.gameObject.SetActive(false);
                _onDisplayReady.Trigger();
                OnDisplayReady();
            }
            setGeneralOpacity(_currentFadeOpacity);
        }else if(_fadeinInProgress) {
            _currentFadeOpacity += Time.unscaledDeltaTime * _currentFadeinRate;
            if(_currentFadeOpacity >= 1) {
                _currentFadeOpacity = 1;
                _fadeinInProgress = false;
                if(_fadeInFinishedCallback != null) {
                    _fadeInFinishedCallback();
                    _fadeInFinishedCallback = null;
                }
            }
            setGeneralOpacity(_currentFadeOpacity);
        }
        
	}

    private void displayReady() {
        _displayReady = true;
        StartLoadingScreenFadeOut();
    }

    public void StartLoadingScreenFadeOut() {
        // Calls made while a fade-out is running are ignored.
        if(!_fadeOutInProgress) {
            _currentFadeoutRate = 1/_defaultFadeoutDuration;
            _currentFadeOpacity = 1;
            _fadeOutInProgress = true;
        }
    }

    /// <summary>
    /// The callback is replaced even if a fade-in is already running. In that case only the newest
    /// callback is run.
    /// </summary>
    public void StartLoadingScreenFadeIn(Action finished) {
        _fadeInFinishedCallback = finished;

        if(!_fadeinInProgress) {
            if(iGUIRoot.instance != null && iGUIRoot.instance.enabled)
                iGUIRoot.instance.setEnabled(false);

            // The rate is 1/0.4, which is 2.5 per second, giving about 0.4 s from transparent to
            // opaque.
            _currentFadeinRate = 1/_defaultFadeinDuration;
            _currentFadeOpacity = 0;
            _fadeinInProgress = true;
            this.gameObject.SetActive(true);
        }
    }

    private void setGeneralOpacity (float opacity){
        // With a CanvasGroup, one alpha covers everything. Without one, each of the four graphics
        // gets its alpha set separately.
        if(CanvasGroup != null) {
            CanvasGroup.alpha = opacity;
        }else{
            Color col = Background.color;
            col.a = opacity;
            Background.color = col;
            
            col = Logo.color;
            col.a = opacity;
            Logo.color = col;
            
            col = LogoText.color;
            col.a = opacity;
            LogoText.color = col;
            
            col = LoadingText.color;
            col.a = opacity;
            LoadingText.color = col;
        }
	}

    /// <summary>
    /// Exposes the same ready signal as OnDisplayReady, but as an IEvent for flow code.
    /// </summary>
    public IEvent OnDisplayReadyFlowEvent{ get{ return _onDisplayReady; } }
}
