/*
 * Captures the current scene at each configured resolution in turn, saving PNG files under
 * BasePath. TakeScreenshots restarts the sequence at index 0, and setupNextScreenshot switches the
 * window resolution. After ScreenshotDelayAfterResolutionSwitch seconds, takeNextScreenshot saves
 * the image and advances the index, so switching and capturing alternate through the delayed
 * invoker. Resolutions larger than the screen are skipped, and once the list is exhausted an
 * optional callback runs after a further delay.
 */
using System;
using System.IO;

using UnityEngine;

namespace GolfMini
{
    /// <summary>
    /// Serializable so Unity can edit the Resolutions array in the inspector; Name becomes a folder
    /// name or part of a filename.
    /// </summary>
    [Serializable]
    public class Resolution
    {
        public int Width;
        public int Height;
        public string Name;
    }

    public class ScreenshotMachine : MonoBehaviour
    {
        
        public Resolution[] Resolutions;
        public string BasePath;
        /// <summary>
        /// A negative value leaves automatic capture off; zero or more starts the sequence that
        /// many seconds after Awake.
        /// </summary>
        public float TakeScreenshotsOnLoadAfterDelay = -1;
        public float ScreenshotDelayAfterResolutionSwitch = 0.3f;
        /// <summary>
        /// When set, the resolution and scene names are joined into one filename with dashes
        /// instead of nested folders.
        /// </summary>
        public bool SingleFolder; 

        /// <summary>
        /// This index is shared by the scheduled callbacks; a second TakeScreenshots call while a
        /// sequence runs overwrites both it and the finished callback.
        /// </summary>
        private int _currentResolutionIndex;
        private Action _finishedCallback;

        Talletra.DelayedMethodInvoker _delayed;

        void Awake()
        {
            _delayed = new Talletra.DelayedMethodInvoker(Talletra.TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>());
            if (TakeScreenshotsOnLoadAfterDelay >= 0)
            {
                Debug.Log(string.Format("Will start taking screenshots in {0} seconds", TakeScreenshotsOnLoadAfterDelay));
                _delayed.InvokeLater(TakeScreenshots, TakeScreenshotsOnLoadAfterDelay);
            }
        }

        public void TakeScreenshots()
        {
            TakeScreenshots(null);
        }

        public void TakeScreenshots(Action finishedCallback)
        {
            _finishedCallback = finishedCallback;
            setupNextScreenshot(0);
        }

        private void setupNextScreenshot(int resolutionIndex)
        {
            _currentResolutionIndex = resolutionIndex;

            // Past the end of the list the sequence finishes; with no callback nothing more is
            // scheduled.
            if (_currentResolutionIndex < Resolutions.Length)
            {
                _currentResolutionIndex = resolutionIndex;
                // changeToCurrentResolution returns false only after it has already moved on to
                // the next index itself, so scheduling here only on true avoids a capture for a
                // skipped resolution.
                if (changeToCurrentResolution())
                {
                    _delayed.InvokeLater(takeNextScreenshot, ScreenshotDelayAfterResolutionSwitch);
                }
            }
            else if (_finishedCallback != null)
            {
                _delayed.InvokeLater(invokeFinishedCallback, ScreenshotDelayAfterResolutionSwitch);
            }
        }

        private void invokeFinishedCallback()
        {
            if (_finishedCallback != null)
            {
                _finishedCallback();
            }
        }

        private bool changeToCurrentResolution()
        {
            var resolution = Resolutions[_currentResolutionIndex];

            var currentResolution = Screen.currentResolution;
            // An entry with either dimension above the display's current resolution is skipped,
            // for example 2560x1440 on a 1920x1080 display.
            if (resolution.Width > currentResolution.width || resolution.Height > currentResolution.height)
            {
                Debug.Log(string.Format("Cannot make a screenshot for resolution {0} because the resolution is higher than screen resolution", resolution.Name));
                setupNextScreenshot(_currentResolutionIndex + 1);
                return false;
            }

            // Windowed mode (false) is requested; the caller defers the capture to give the switch
            // time to apply.
            Screen.SetResolution(resolution.Width, resolution.Height, false);
            return true;
        }

        private void takeNextScreenshot()
        {
            var resolution = Resolutions[_currentResolutionIndex];

            // With BasePath shots, resolution ipad and scene Menu, separate folders give
            // shots/ipad/Menu.png, while SingleFolder gives shots-ipad-Menu.png.
            var pathAndName = combinePath(BasePath, resolution.Name);

            if (!SingleFolder)
            {
                createDirIfNotExists(pathAndName);
            }

            pathAndName = combinePath(pathAndName, Application.loadedLevelName);

            int fileIndex = 0;
            var fullname = pathAndName + ".png";
            // Existing files are kept by appending a counter with no separator: Menu.png, then
            // Menu1.png, then Menu2.png.
            while (File.Exists(fullname))
            {
                fileIndex++;
                fullname = pathAndName + fileIndex + ".png";
            }

            Debug.Log("Capturing screenshot " + fullname);            
            Application.CaptureScreenshot(fullname);
         
            // Advances straight to the next resolution, which again waits
            // ScreenshotDelayAfterResolutionSwitch before its capture.
            setupNextScreenshot(_currentResolutionIndex + 1);
        }

        /// <summary>
        /// SingleFolder joins with a dash instead of a directory separator, which is why the
        /// directory is only created when that flag is off.
        /// </summary>
        string combinePath(string pathAndName, string secondPart)
        {
            if (SingleFolder)
            {
                return pathAndName + "-" + secondPart;
            }
            return Path.Combine(pathAndName, secondPart); 
        }

        static void createDirIfNotExists(string pathAndName)
        {
            if (!Directory.Exists(pathAndName))
            {
                Directory.CreateDirectory(pathAndName);
            }
        }
    }
}
