/*
 * Groups each frame's touches by screen area and reports them to observers that wait for a given
 * number of fingers. Areas are rectangles with a priority; a touch belongs to the highest-priority
 * area under it when it starts and stays with that area until it ends, even if it moves out.
 * Update, driven by the dispatcher the constructor subscribes to, rebuilds the per-area lists and
 * calls notifyTouchObservers. When all fingers lift, one last call goes out with empty lists.
 * Registering or unregistering from inside a callback is queued until the loop ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talletra.UI
{

    public class TouchManager :
        IMonoBehaviourEventConsumer,
        IUpdateConsumer
    {
        /// <summary>
        /// Higher numbers win where areas overlap, so a GUI area at 3 takes the touches from a
        /// background area at 1 beneath it.
        /// </summary>
        public const int GUI_PRIORITY = 3;
        public const int BACKGROUND_PRIORITY = 1;

        /// <summary>
        /// Incremented before each new area is stored, so IDs start at 1; the area &gt; 0 checks
        /// rely on this, with -1 meaning no area.
        /// </summary>
        private int _lastAreaID;
        /// <summary>
        /// True while the notification loop walks _currentTouchesByArea, which must not change
        /// mid-loop, so changes are queued in the two lists below.
        /// </summary>
        private bool _isCurrentlyNotifyingObservers;
        /// <summary>
        /// Starts false, so the first frame with no touches sends one lift notification; after
        /// that, another is sent only once touches have reappeared and lifted again.
        /// </summary>
        private bool _isTouchLiftHandled;
        // when the user clicks on part of a frame that has a background, we don't want the background to be clickable (technically we want the background to only get its events if all of it is covered by the frame) - so we use this interface to check if there is a UI click at any point
        private ITouchManagerIgnore _touchManagerIgnore;

        private Dictionary<int, AreaData> _observedAreas = new Dictionary<int, AreaData>();
        /// <summary>
        /// Maps a finger ID to the area it started in; an entry lasts from the finger's first frame
        /// until its Ended or Canceled phase, or until all touches lift.
        /// </summary>
        private Dictionary<int, int> _touchesAreasWhenTheyOriginated = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by area ID, not by finger: it holds whether the last touch processed for that area
        /// is over the area it started in.
        /// </summary>
        private Dictionary<int, bool> _isTouchInsideOriginalArea = new Dictionary<int, bool>();
        private Dictionary<int, TouchListAndInfo> _currentTouchesByArea = new Dictionary<int, TouchListAndInfo>();
        private List<Touch> _touches = new List<Touch>();
        private List<int> _areasThatWereUnregisteredWhileNotifying = new List<int>();
        private List<int> _areasThatWereRegisteredWhileNotifying = new List<int>();

        private List<Touch> _emptyTouchList = new List<Touch>();

        public TouchManager(IMonoBehaviourEventDispatcher mbed, ITouchManagerIgnore touchManagerIgnore)
        {
            mbed.AutoSubscribe(this);
            _touchManagerIgnore = touchManagerIgnore;
        }

        void IUpdateConsumer.Update()
        {
            // With no touches, the clean-up runs only on the first empty frame, which also resets
            // the maximum counts so the next gesture starts from zero.
            if (Input.touches.Length == 0)
            {
                if (!_isTouchLiftHandled)
                {
                    _isTouchLiftHandled = true;
                    clearTouchesByArea(true);
                    _touches.Clear();
                    _touchesAreasWhenTheyOriginated.Clear();

                    notifyTouchObservers(true);
                }
            }
            else
            {
                _isTouchLiftHandled = false;

                // False keeps each area's maximum count, so it spans every frame of the gesture
                // while only the lists are refilled.
                clearTouchesByArea(false);

                // gather up the touches
                foreach (Touch touch in Input.touches)
                {
                    int area = -1;

                    // Ending touches go to no area this frame, and their origin record is dropped,
                    // so a later touch with the same finger ID starts fresh.
                    if (
                        (touch.phase == TouchPhase.Ended) ||
                        (touch.phase == TouchPhase.Canceled))
                    {
                        area = -1;
                        _touchesAreasWhenTheyOriginated.Remove(touch.fingerId);
                    }
                    else
                    {
                        int ourArea = getAreaOfTouch(touch);

                        // A finger seen for the first time takes the area under it now. On later
                        // frames it keeps that area and only records whether it is still inside: a
                        // finger that starts in area 2 and slides into area 3 stays in area 2's
                        // list with the flag false.
                        if (!_touchesAreasWhenTheyOriginated.ContainsKey(touch.fingerId))
                        {
                            area = ourArea;

                            _isTouchInsideOriginalArea[area] = true;

                            // A finger that starts outside every area stores -1 here and keeps it,
                            // so it joins no list for its whole life.
                            _touchesAreasWhenTheyOriginated[touch.fingerId] = ourArea;
                        }
                        else
                        {
                            int originalArea = _touchesAreasWhenTheyOriginated[touch.fingerId];

                            area = originalArea;

                            _isTouchInsideOriginalArea[area] = originalArea == ourArea;
                        }
                    }

                    TouchListAndInfo tl;
                    // The area > 0 test skips touches outside every area, and TryGetValue skips
                    // areas whose list is still queued for adding.
                    if ((area > 0) && _currentTouchesByArea.TryGetValue(area, out tl))
                    {
                        tl.Add(touch);
                        // For example, two fingers down and then one lifted gives a count of 1
                        // with a maximum of 2.
                        tl.MaxTouchCountSinceBeginningOfGesture = System.Math.Max(tl.MaxTouchCountSinceBeginningOfGesture,
                                                                                  tl.Count);
                    }
                }

                notifyTouchObservers(false);
            }
        }

        /// <summary>
        /// Returns the area ID the caller later passes to UnregisterObservedArea. A rect equal to a
        /// registered one shares that area and keeps its first priority. Overlapping a
        /// same-priority area without being equal throws.
        /// </summary>
        public int RegisterAreaObserver(ITouchObserver observer, Rect areaRect, int fingerCount, int priority)
        {
            int existingAreaId = getExistingAreaIdForRect(areaRect, priority);

            if (existingAreaId >= 0)
            {
                _observedAreas[existingAreaId].Observers.Add(new AreaObserverData
                    {
                        Observer = observer,
                        FingerCount = fingerCount
                    });

                return existingAreaId;
            }

            _lastAreaID++;

            _observedAreas.Add(_lastAreaID, new AreaData
                {
                    Observers = new List<AreaObserverData>
                        {
                            new AreaObserverData
                                {
                                    Observer = observer,
                                    FingerCount = fingerCount
                                }
                        },
                    AreaRect = areaRect,
                    AreaPriority = priority,
                });

            if (_isCurrentlyNotifyingObservers)
            {
                _areasThatWereRegisteredWhileNotifying.Add(_lastAreaID);
            }
            else
            {
                _currentTouchesByArea.Add(_lastAreaID,
                                          new TouchListAndInfo());
            }

            _isTouchInsideOriginalArea.Add(_lastAreaID, false);

            return _lastAreaID;
        }

        /// <summary>
        /// Covers the screen in pixels as sized at registration; the default background priority
        /// lets any overlapping GUI-priority area take the touches.
        /// </summary>
        public int RegisterWholeScreenObserver(ITouchObserver observer,
                                               int fingerCount,
                                               int priority = TouchManager.BACKGROUND_PRIORITY)
        {
            return RegisterAreaObserver(observer,
                                        new Rect(0,
                                                 0,
                                                 Screen.width,
                                                 Screen.height),
                                        fingerCount,
                                        priority);
        }

        /// <summary>
        /// An unknown area ID throws from the lookup. When the last observer goes, the area is
        /// removed, or, during a notification, its list is cleared and its removal queued.
        /// </summary>
        public void UnregisterObservedArea(int areaId, ITouchObserver observer)
        {
            var ad = _observedAreas[areaId];
            ad.Observers.Remove(ad.Observers.Find(x => x.Observer == observer));

            if (ad.Observers.Count == 0)
            {
                if (_isCurrentlyNotifyingObservers)
                {
                    _areasThatWereUnregisteredWhileNotifying.Add(areaId);
                    _currentTouchesByArea[areaId].Clear();
                }
                else
                {
                    _currentTouchesByArea.Remove(areaId);
                    _observedAreas.Remove(areaId);
                }

                _isTouchInsideOriginalArea.Remove(areaId);
            }
        }

        private void clearTouchesByArea(bool clearMaxTouchCountSinceBeginningOfGesture)
        {
            foreach (var kvp in _currentTouchesByArea)
            {
                kvp.Value.Clear();

                if (clearMaxTouchCountSinceBeginningOfGesture)
                {
                    kvp.Value.MaxTouchCountSinceBeginningOfGesture = 0;
                }
            }
        }

        /// <summary>
        /// Observers are skipped while the ignore hook reports a touch on a UI control, except for
        /// the lift call. Queued removals and additions are applied either way.
        /// </summary>
        private void notifyTouchObservers(bool isTouchLift)
        {
            if (
                (_touchManagerIgnore == null) ||
                (!(_touchManagerIgnore.ThereIsATouchOnAUIControl())) ||
                isTouchLift
            )
            {
                _isCurrentlyNotifyingObservers = true;

                foreach (var kvp in _currentTouchesByArea)
                {
                    AreaData ad;
                    int touchCount = kvp.Value.Count;

                    if (_observedAreas.TryGetValue(kvp.Key, out ad))
                    {
                        // A copy, so an observer may register or unregister from its own callback.
                        foreach (var ao in ad.Observers.ToArray())
                        {
                            List<Touch> touchesToUse;
                            // Both tests must hold: a two-finger observer gets the list only while
                            // exactly two fingers are down and no more have been since the gesture
                            // began, and a one-finger observer gets an empty list once a second
                            // finger has joined, even after it lifts.
                            if (
                                (touchCount == ao.FingerCount) &&
                                (kvp.Value.MaxTouchCountSinceBeginningOfGesture == ao.FingerCount)
                            )
                            {
                                touchesToUse = kvp.Value;
                            }
                            else
                            {
                                touchesToUse = _emptyTouchList;
                            }

                            ao.Observer.AreaTouchesUpdated(kvp.Key,
                                                           touchesToUse,
                                                           _isTouchInsideOriginalArea[kvp.Key]);
                        }
                    }
                }

                _isCurrentlyNotifyingObservers = false;
            }

            if (_areasThatWereUnregisteredWhileNotifying.Count > 0)
            {
                foreach (var area in _areasThatWereUnregisteredWhileNotifying)
                {
                    _currentTouchesByArea.Remove(area);
                    _observedAreas.Remove(area);
                }

                _areasThatWereUnregisteredWhileNotifying.Clear();
            }

            if (_areasThatWereRegisteredWhileNotifying.Count > 0)
            {
                foreach (var area in _areasThatWereRegisteredWhileNotifying)
                {
                    _currentTouchesByArea.Add(area, new TouchListAndInfo());
                }

                _areasThatWereRegisteredWhileNotifying.Clear();
            }
        }

        /// <summary>
        /// A later area replaces the current pick only with a strictly higher priority, so among
        /// equal priorities the first in dictionary order stays. Returns -1 when no rect contains
        /// the position.
        /// </summary>
        private int getAreaOfTouch(Touch touch)
        {
            Vector2 p = touch.position;
            int area = -1;

            foreach (var kvp in _observedAreas)
            {
                if (
                    kvp.Value.AreaRect.Contains(p))
                {
                    if ((area <= 0) || (kvp.Value.AreaPriority > _observedAreas[area].AreaPriority))
                    {
                        area = kvp.Key;
                    }
                }
            }

            return area;
        }

        /// <summary>
        /// An exact rect match returns that area whatever its priority, and overlaps between
        /// different priorities are allowed, which is how a GUI area sits over a background.
        /// </summary>
        private int getExistingAreaIdForRect(Rect newAreaRect,
                                             int newAreaPriority)
        {
            foreach (var kvp in _observedAreas)
            {
                AreaData existingArea = kvp.Value;

                if (existingArea.AreaRect == newAreaRect)
                {
                    return kvp.Key;
                }
                if (
                    (newAreaPriority == existingArea.AreaPriority) &&
                    existingArea.AreaRect.IntersectsWith(newAreaRect))
                {
                    throw new Exception("An area was already registered with the same priority and which overlaps with but is not equal to the new area.");
                }
            }

            return -1;
        }

        private class TouchListAndInfo : List<Touch>
        {
            public int MaxTouchCountSinceBeginningOfGesture;
        }

        private class AreaData
        {
            public List<AreaObserverData> Observers;
            public Rect AreaRect;
            public int AreaPriority;
        }

        private class AreaObserverData
        {
            public ITouchObserver Observer;
            public int FingerCount;
        }
    }
}
