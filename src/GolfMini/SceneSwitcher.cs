/*
 * Loads Unity scenes by name after saving player prefs and raising a pre-switch event, fading in a
 * registered loading view first unless the current scene is the splash. Lane switches go through
 * SwitchToLane, which can substitute a long straight scene. A navigation string passed to Switch
 * is kept for the next scene to read once through GetNavString.
 */
using System;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
    public class SceneSwitcher
    {
        public event Action OnBeforeSwitchingScene = () => {};

        public event Action<Lane> OnBeforeSwitchingToLane = (a) => {};

        private LoadingView _loadingView;
        private bool _activateSpeedometerStraightScene;
        private string _navString;

        public SceneSwitcher(bool activateSpeedometerStraightScene)
        {
            _activateSpeedometerStraightScene = activateSpeedometerStraightScene;
        }

        public void ReturnToStartupScene()
        {
            Switch("startup");
        }

        public void SetCurrentLoadingView(LoadingView loadingView)
        {
            _loadingView = loadingView;
        }

        public void SwitchToLane(Lane lane)
        {
            // This substitution returns before OnBeforeSwitchingToLane is raised, so lane
            // listeners are not told about it.
            if (_activateSpeedometerStraightScene && lane.SceneName == "straight") {
                Switch("straight-long");
                return;
            }

            OnBeforeSwitchingToLane(lane);
            Switch(lane.SceneName);
        }

        public void Switch(string sceneName, string navString = null)
        {
            PlayerPrefs.Save();
            OnBeforeSwitchingScene();
            if (!String.IsNullOrEmpty(navString)) {
                Talletra.Logging.Logger.Current.Info("Loading scene {0} with navstring {1}...", sceneName, navString);
                _navString = navString;
            } else {
                Talletra.Logging.Logger.Current.Info("Loading scene {0}...", sceneName);
                _navString = null;
            }
            // With no loading view set, or from the splash scene, the scene loads at once without
            // the fade or the time scale reset.
            if (_loadingView != null && Application.loadedLevelName != "splash") {
                _loadingView.StartLoadingScreenFadeIn(() =>
                {
                    Time.timeScale = 1f;
                    Application.LoadLevel(sceneName);
                });
            } else {
                Application.LoadLevel(sceneName);
            }
        }

        public string GetNavString()
        {
            // Reading clears the stored value, so a second call returns null.
            string ret = _navString;
            _navString = null;
            return ret;
        }
    }
}
