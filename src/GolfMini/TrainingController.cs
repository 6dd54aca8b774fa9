/*
 * Drives training sessions by picking a course and lane from the root model and asking the scene
 * switcher to load the lane's scene. Starting a session puts a new Training object on the root
 * model, while LoadNextLevel and SwitchToLane change the Training read from the root model when
 * this controller was built. Aborting clears the root model's training and returns to the startup
 * scene.
 */
using System;
using System.Collections.Generic;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
    public class TrainingController
    {
        private SceneSwitcher _sceneSwitcher;
        private Training _training;
        private RootModel _rootModel;

        public TrainingController(RootModel rootModel, SceneSwitcher sceneSwitcher)
        {
            _sceneSwitcher = sceneSwitcher;
            _training = rootModel.CurrentTraining;
            _rootModel = rootModel;
        }

        public void StartTraining(int courseIndex, int laneIndex)
        {
            Course c = _rootModel.AllCourses[courseIndex];
            Lane l = c.Lanes[laneIndex];
            Analytics.CustomEvent ("TrainingPickLane", new Dictionary<string, object>{{"Type","StartTraining"},{"CourseIndex", courseIndex}, {"LaneIndex", laneIndex}}, false);
            startTraining( c, l);
        }

        public void StartTrainingOnCurrentScene()
        {
            Course c = null;
            Lane l = null;
            for (int i = 0; i < _rootModel.AllCourses.Count; i++) {
                c = (_rootModel.AllCourses[i]);
                // Searches every course for a lane whose scene name matches the loaded scene; if
                // none matches, c ends as the last course and l as null.
                l = c.Lanes.Find(delegate (Lane x) {return x.SceneName == Application.loadedLevelName; });
                if (l != null) break;
            }
            startTraining(c, l);
        }

        private void startTraining(Course course, Lane lane)
        {
            _rootModel.CurrentTraining = new Training();

            // The Training was just created, so the lane is compared with the fresh object's
            // CurrentLane, and the scene switch happens only when they differ.
            var isNewLane = lane != _rootModel.CurrentTraining.CurrentLane;
            _rootModel.CurrentTraining.CurrentCourse = course;
            _rootModel.CurrentTraining.CurrentLane = lane;
            if (isNewLane) {
                _sceneSwitcher.SwitchToLane(_rootModel.CurrentTraining.CurrentLane);
            }
        }

        public void LoadNextLevel()
        {
            List<Lane> l = _training.CurrentCourse.Lanes;
            int i = l.IndexOf(_training.CurrentLane);
            // Wraps around: with 3 lanes, index 2 goes back to 0; otherwise the index advances by
            // one.
            if(i < l.Count - 1) {
                i++;
            } else {
                i = 0;
            }
            _training.CurrentLane = l[i];
            _sceneSwitcher.SwitchToLane(_training.CurrentLane);
        }

        public void SwitchToLane(int courseIndex, int laneIndex)
        {
            _training.CurrentCourse = _rootModel.AllCourses[courseIndex];
            _training.CurrentLane = _training.CurrentCourse.Lanes[laneIndex];
            Analytics.CustomEvent ("TrainingPickLane", new Dictionary<string, object>{{"Type","SwitchLane"},{"CourseIndex", courseIndex}, {"LaneIndex", laneIndex}}, false);
            _sceneSwitcher.SwitchToLane(_training.CurrentLane);
        }

        public void AbortTraining()
        {
            _rootModel.CurrentTraining = null;
            _sceneSwitcher.ReturnToStartupScene();
        }
    }
}
