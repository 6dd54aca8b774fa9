/*
 * Remembers, per course and lane, which ball was last used, and offers it as the recent ball when
 * it differs from the current one. Outside tutorials the constructor reads the saved id,
 * defaulting to 1, then saves each new ball id; keys come from the scene loaded at that moment.
 */
using System;
using Talletra.PubSub;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
	public class RecentBallManager
	{
		class CourseAndLane
		{
			public Course Course { get; set; }
			public Lane Lane { get; set; }
		}

		RootModel _rootModel;
		LiveBallProperties _ball;
		BallProperties _recentBall;

		public RecentBallManager    (LiveBallProperties ball, RootModel rootModel)
		{
			_rootModel = rootModel;
			_ball = ball;

			if (rootModel.CurrentTutorial == null) {
				int recentBallId = PlayerPrefs.GetInt (getPrefKey (), 1);
				if (recentBallId != _ball.Id.Get ()) {
					_recentBall = _rootModel.AvailableBalls.Find (x => x.Id == recentBallId);
				}
				ball.Id.OnChange (id => {
					PlayerPrefs.SetInt (getPrefKey (), id);
				});
			}
		}

		public BallProperties GetRecentBall()
		{
			return _recentBall;
		}

		string getPrefKey()
		{
			var courseAndLane = getCurrentCourseAndLane ();
			// Example: course 3 and its second lane give DefaultBall_3_1; if no lane matches the
			// scene, the last course is used and the key ends in -1.
			return string.Format ("DefaultBall_{0}_{1}", courseAndLane.Course.Id, courseAndLane.Course.Lanes.IndexOf(courseAndLane.Lane));
		}

		CourseAndLane getCurrentCourseAndLane ()
		{
			var ret = new CourseAndLane ();
			var currentLevelName = Application.loadedLevelName;
			for (int i = 0; i < _rootModel.AllCourses.Count; i++) {
				ret.Course = _rootModel.AllCourses [i];
				ret.Lane = ret.Course.Lanes.Find(x => x.SceneName == currentLevelName);
				if (ret.Lane != null) {
					break;
				}
			}
			return ret;
		}
	}
}
