/*
 * Receives the touch list for a screen area, along with whether the touches are still inside its
 * original bounds.
 */
using UnityEngine;
using System.Collections.Generic;

public interface ITouchObserver
{
    void AreaTouchesUpdated(int areaID, List<Touch> touches, bool isInsideOriginalArea);
}
