using Talletra;
using UnityEngine;

/// <summary>
/// Turns successive touch positions into per-frame deltas. Position and delta read zero until one
/// nonzero move has followed the first sample.
/// </summary>
public class TouchDeltaProcessor
{
	private Vector2 _previousTouchPosition;
	private Vector2 _currentProcessedPosition;
	private Vector2 _currentProcessedDelta;

	private bool _isFirstPosSampled;
	private bool _isWaitingToIgnoreFirstDelta = true;

	public void UpdateTouchPosition(Vector2 touchPosition)
	{
		if (_isFirstPosSampled)
		{
			var delta = touchPosition - _previousTouchPosition;
			if (_isWaitingToIgnoreFirstDelta)
			{
				// This is a hack to cope with weirdo behavior in Unity EDITOR. 
				// What we mean here is while in WebGL browsers this apparently works fine.

				// Issue 1 : Touch.position is moved immediatelly upon mouse(in-editor emuulated Touch) press ... so there is a movement starting in the place the user did NOT clicked
				// Issue 2 : Touch.delta is such a fucking piece of shit that it flips from 0x0 to current refference frame delta      
				// Eventually the ugly code ahead seems to be working. Screw you, Unity.
				if (delta != Vector2.zero) {
					// That first nonzero delta is itself discarded and only ends the wait.
					_isWaitingToIgnoreFirstDelta = false;
					//not setting current delta to keep it zero until _isWaitingToIgnoreFirstDelta becomes false
				}
			} else {
				_currentProcessedPosition = touchPosition;
				_currentProcessedDelta = delta;	
			}
			
		} else {
			// The first sample only becomes the previous position.
			_isFirstPosSampled = true;
		}

		_previousTouchPosition = touchPosition;
	}

	public Vector2 GetCurrentPosition() {
		if (_isWaitingToIgnoreFirstDelta)
			return Vector2.zero;
		return _currentProcessedPosition;
	}

	public Vector2 GetCurrentDelta() {
		if (_isWaitingToIgnoreFirstDelta)
			return Vector2.zero;
		return _currentProcessedDelta;
	}

	/// <summary>
	/// Must be called once no touches remain, so the next touch starts sampling again.
	/// </summary>
	public void RegisterTouchLifted() {
		_currentProcessedDelta = Vector2.zero;
		_currentProcessedPosition = Vector2.zero;
		_isFirstPosSampled = false;
		_isWaitingToIgnoreFirstDelta = true;
	}
}
