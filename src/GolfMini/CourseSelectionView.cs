/*
 * Lists the courses as cloned rows and marks each one locked when the account doesn't hold its Id.
 * Init builds the rows once per course list and subscribes to account course updates; Show picks
 * the title and refreshes the marks. A tap on an unlocked row raises OnUnlockedCourseSelected with
 * its index, and a locked tap goes to the unlock view or an info alert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// Course list for training or an 18-holes round. Courses missing from Account.Courses are
    /// locked: a tap on one offers the unlock (shop switch on) or says how to unlock it.
    /// </summary>
    public class CourseSelectionView : MonoBehaviour
    {
        public GameObject CoursesContainer;
        public ListRowView CourseRowTemplate;
        public GameObject TrainingTitle;
        public GameObject EighteenHolesTitle;

        public event Action OnClose = () => { };
        public event Action<int> OnUnlockedCourseSelected = (courseIndex) => { };

        /// <summary>
        /// Rows and courses share indexes: _rows[i] shows _courses[i].
        /// </summary>
        private List<Model.Course> _courses;
        private Model.Account _account;
        private Preferences _preferences;
        private readonly List<ListRowView> _rows = new List<ListRowView>();

        public void Init(List<Model.Course> courses, Model.Account account, Preferences preferences)
        {
            _courses = courses;
            _account = account;
            _preferences = preferences;

            // The template stays hidden; only its clones are shown.
            CourseRowTemplate.gameObject.SetActive(false);
            ListRowView.DestroyAll(_rows);
            for (int i = 0; i < courses.Count; i++)
            {
                // A copy per pass, so each row's listener keeps its own index instead of the
                // shared loop variable.
                int courseIndex = i;
                ListRowView row = ListRowView.AddClone(CourseRowTemplate, CoursesContainer);
                row.Title.text = Translation.Get(courses[i].TranslationKey);
                row.Image.sprite = Resources.Load<Sprite>(courses[i].ThumbnailPath);
                row.Button.onClick.AddListener(() => SelectCourse(courseIndex));
                _rows.Add(row);
            }
            refreshLocks();

            // Later course changes on the account redraw the marks without a new Show.
            account.CoursesUpdated.Subscribe(refreshLocks);
        }

        public void Show(bool forTraining)
        {
            TrainingTitle.SetActive(forTraining);
            EighteenHolesTitle.SetActive(!forTraining);
            refreshLocks();
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            OnClose();
        }

        /// <summary>
        /// A course row's button; courseIndex is the position in AllCourses.
        /// </summary>
        public void SelectCourse(int courseIndex)
        {
            Model.Course course = _courses[courseIndex];
            if (!isLocked(course))
            {
                OnUnlockedCourseSelected(courseIndex);
                return;
            }

            StartupView startupView = FindObjectOfType<StartupView>();
            // The unlock view needs both the Shop switch and a StartupView in the scene; e.g. a
            // locked course at index 0 is passed as both courses, since Math.Max(-1, 0) is 0.
            if (_preferences.FeatureSwitches.Shop.Value && startupView != null)
            {
                // The unlock message names the course before the locked one.
                startupView.CourseUnlockView.Show(_courses[Math.Max(courseIndex - 1, 0)], course);
            }
            else
            {
                Alert.Info(Translation.Get(course.TranslationKey), Translation.Get("HOW_TO_UNLOCK_COURSE_WITH_SCORE"));
            }
        }

        private bool isLocked(Model.Course course)
        {
            // No course list at all means every course counts as locked.
            return _account.Courses == null || !_account.Courses.Contains(course.Id);
        }

        private void refreshLocks()
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                // Null entries are skipped; the others follow the current account courses.
                if (_rows[i] != null)
                    _rows[i].Mark.SetActive(isLocked(_courses[i]));
            }
        }
    }
}
