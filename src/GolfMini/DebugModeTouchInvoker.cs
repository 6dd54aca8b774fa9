/*
 * Toggles debug mode from F12 or from a tapped sequence, and Ctrl+F10 captures screenshots in
 * every language. Taps are sorted into a top band that resets the sequence and two lower halves.
 * Each code entry is the number of consecutive taps on one side before switching to the other. A
 * switch made with a wrong count starts over. Toggling flips the model flag, then refreshes the
 * debug GUI, if present, and the debug button.
 */
using System;

using UnityEngine;

using Talletra;
using Talletra.Logging;
using Talletra.Flows;
using CodeStage.AntiCheat.ObscuredTypes;

using GolfMini.Model;

namespace GolfMini
{
    public class DebugModeTouchInvoker : IMonoBehaviourEventConsumer, IUpdateConsumer
    {
        /// <summary>
        /// Example with a code of {2, 1}: two left taps count to 2. A right tap then matches entry
        /// 0 and starts entry 1 at 1. A further left tap finds the final entry matched and toggles
        /// debug mode.
        /// </summary>
        private int[] _code = new int[] { 7, 3, 4, 6 };
        private int _currentIndexInCode = 0;
        private int _leftRectIndex = 1;
        private int _rightRectIndex = 2;
        private int _previousRectIndex = 0;
        private int _currentNumber = 0;
        private int _resetRectIndex = 0;

        private RootModel _rootModel;
        private DebugView _debugView;
        Preferences _preferences;

        public DebugModeTouchInvoker(IPointingDevice pointingDevice, RootModel rootModel, IMonoBehaviourEventDispatcher mbed, DebugView debugView, Preferences preferences)
        {
            pointingDevice.OnClickDown += pointingDevice_OnClickDown;
            _rootModel = rootModel;
            _preferences = preferences;
            _debugView = debugView;
            mbed.AutoSubscribe(this);
        }

        void IUpdateConsumer.Update()
        {
            if (Input.GetKeyDown(KeyCode.F12))
            {
                toggleDebugMode();
            }

            if (Input.GetKeyDown(KeyCode.F10) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                takeScreenshots();
            }
        }

        private void pointingDevice_OnClickDown(Vector2 position)
        {
            Rect topRect = new Rect(0, Screen.height / 2, Screen.width, Screen.height / 2);
            Rect leftRect = new Rect(0, 0, Screen.width / 2, Screen.height / 2);
            Rect rightRect = new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height / 2);

            int currentRectIndex = -1;

            //select rect under position
            if (topRect.Contains(position))
            {
                currentRectIndex = _resetRectIndex;
                resetCode();
            }
            else
            {
                if( leftRect.Contains(position) )   {
                    currentRectIndex = _leftRectIndex;
                }
                if (rightRect.Contains(position) )  {
                    currentRectIndex = _rightRectIndex;
                }


                // Any tap right after a reset counts as the first of the sequence. Otherwise, a
                // tap outside both lower halves gets index -1 and is treated as a switch.
                if (currentRectIndex == _previousRectIndex || _previousRectIndex == _resetRectIndex)
                {
                    _currentNumber++;
                }
                else if( _currentNumber == _code[_currentIndexInCode] )
                {
                    if (_currentIndexInCode == _code.Length - 1) //press final button in code
                    {
                        toggleDebugMode();
                        resetCode();
                    }
                    else
                    {
                        _currentIndexInCode++;
                        _currentNumber = 1;
                    }
                }
                else
                {
                    // The mismatching tap still becomes the previous side below, but with a count
                    // of 0, so it is not counted toward the next attempt.
                    resetCode();
                }
            }

            _previousRectIndex = currentRectIndex;
        }

        private void toggleDebugMode()
        {
            _rootModel.DevCodeEntered = !(_rootModel.DevCodeEntered);
            var debugGUIScript = GameObjectHelpers.GetScriptInScene<iGUICode_debugui>();

            if (debugGUIScript != null)
            {
                debugGUIScript.RefreshIsAuthorized();
            }

            _debugView.RefreshDebugButtonVisibility();
        }

        private void resetCode()
        {
            _currentNumber = 0;
            _currentIndexInCode = 0;
            _previousRectIndex = _resetRectIndex;
        }


        private void takeScreenshots()
        {
            var machine = (GameObject)GameObject.Instantiate(Resources.Load("ScreenshotMachine"));
            machine.SetActive(true);
            ScreenshotMachine sm = machine.GetComponent<ScreenshotMachine>();

            string basePath = Application.dataPath;
            
            // On macOS and Windows players the folder lands next to the .app bundle or the
            // executable instead of inside the data folder; elsewhere it stays under the data
            // path.
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                basePath += "/../../";
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                basePath += "/../";
            }

            string screeshotsPath = System.IO.Path.Combine(basePath, "Screenshots");
            if (!System.IO.Directory.Exists(screeshotsPath))
            {
                System.IO.Directory.CreateDirectory(screeshotsPath);
            }

            string[] languages = Language.GetLanguages();

            int currentLanguage = -1;
            var languageBefore = _preferences.UI.CurrentLanguage.Value;

            Action nextLanguage = null;
            
            // Time stays frozen and the exit button hidden for the whole run. Both are restored,
            // together with the original language, only after the last language has been captured.
            Time.timeScale = 0f;

            var exitButton = GameObject.Find("ExitButton");
            if (exitButton != null)
            {
                exitButton.SetActive(false);
            }

            // Each language's capture calls this again when done, so languages run one after
            // another, each into its own subfolder. The index starts at -1, so the first call
            // takes language 0, and an empty language list restores state at once.
            nextLanguage = () =>
            {
                currentLanguage = currentLanguage += 1;
                if (currentLanguage < languages.Length)
                {
                    var language = languages[currentLanguage];
                    _preferences.UI.CurrentLanguage.Value = language;
                    sm.BasePath = System.IO.Path.Combine(screeshotsPath, language);

                    sm.TakeScreenshots(nextLanguage);
                }
                else
                {
                    _preferences.UI.CurrentLanguage.Value = languageBefore;
                    Time.timeScale = 1f;

                    if (exitButton != null)
                    {
                        exitButton.SetActive(true);
                    }
                }
            };

            nextLanguage();
        }
    }
}
