/*
 * Checks that TouchManager copes with its observer list changing while it dispatches. During the
 * first touch frame one observer unregisters its own area and another registers a new whole-screen
 * observer from inside its callback. Two frames of a single finger, first began and then moved,
 * are fed in through Devices.SetTouches.
 */
using System;
using System.Collections.Generic;
using Talletra;
using Talletra.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>The touch manager handing a lane's touches to the observers of screen areas.</summary>
    public class TouchAreaTests : StandInTest
    {
        [Fact]
        public void AnObserverCanLeaveOrJoinAnAreaFromItsOwnTouchCallback()
        {
            TouchManager touchManager = null;
            Observer swing = new Observer(), leaving = new Observer(), joining = new Observer(), late = new Observer();
            LoadScene("lane", () =>
            {
                touchManager = new TouchManager(TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>(), null);
                touchManager.RegisterWholeScreenObserver(swing, 1);
                int area = touchManager.RegisterWholeScreenObserver(leaving, 1);
                // This observer unregisters from inside its own callback, so it is counted for the
                // first frame only.
                leaving.OnTouches = () => touchManager.UnregisterObservedArea(area, leaving);
                touchManager.RegisterWholeScreenObserver(joining, 1);
                // Replaces its own handler before registering, so late is added only once, during
                // the first frame's dispatch.
                joining.OnTouches = () => { joining.OnTouches = () => { }; touchManager.RegisterWholeScreenObserver(late, 1); };
            });
            Devices.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = new Vector2(640, 360) });
            GameTest.RunFrames(1);
            Devices.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Moved, position = new Vector2(650, 360) });
            GameTest.RunFrames(1);
            // swing and joining see both frames and leaving sees one. late, added during frame
            // one, ends with one count over the two frames.
            Assert.Equal(new[] { 2, 1, 2, 1 }, new[] { swing.Touched, leaving.Touched, joining.Touched, late.Touched });
        }

        private class Observer : ITouchObserver
        {
            public int Touched;
            public Action OnTouches = () => { };

            void ITouchObserver.AreaTouchesUpdated(int areaID, List<Touch> touches, bool isInsideOriginalArea)
            {
                // Calls that carry no touches are not counted.
                if (touches.Count == 0) return;
                Touched++;
                OnTouches();
            }
        }
    }
}
