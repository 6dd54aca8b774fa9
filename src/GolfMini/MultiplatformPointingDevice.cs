/*
 * Turns touch or mouse input into two events, a press position and a drag delta, polled each frame
 * through the dispatcher's update callback. On touch devices each touch is fed to the shared
 * TouchDeltaProcessor, which supplies the drag delta and is reset once no finger is down. With a
 * mouse, the delta is the change in cursor position since the previous frame.
 */
using System;
using Talletra;
using UnityEngine;

namespace GolfMini
{
	public class MultiplatformPointingDevice : IMonoBehaviourEventConsumer, IUpdateConsumer, IPointingDevice
	{
		public event Action<Vector2> OnClickDown;
		public event Action<Vector2> OnDrag;

		private IPlatform _platform;
		private Vector2 _previousMousePosition;
		private TouchDeltaProcessor _touchDeltaProcessor;

		public MultiplatformPointingDevice(IPlatform platform, IMonoBehaviourEventDispatcher mbed, TouchDeltaProcessor touchDeltaProcessor)
		{
			_touchDeltaProcessor = touchDeltaProcessor;

			_platform = platform;
			mbed.AutoSubscribe(this);
		}

		void IUpdateConsumer.Update()
		{
			bool hasClickDownHandlers = OnClickDown != null;
			bool hasDragHandlers = OnDrag != null;
			// Input is read only while someone listens, so with no subscribers the touch processor
			// and the stored mouse position are left as they were.
			if (hasClickDownHandlers || hasDragHandlers)
			{
				if (_platform.IsTouchDevice)
				{
					if (Input.touchCount > 0)
					{
						for (int i = 0; i < Input.touchCount; i++)
						{
							Touch t = Input.GetTouch(i);
							_touchDeltaProcessor.UpdateTouchPosition(t.position);

							if (hasClickDownHandlers && t.phase == TouchPhase.Began)
								OnClickDown(t.position);

							if (hasDragHandlers && t.phase == TouchPhase.Moved)
								OnDrag(_touchDeltaProcessor.GetCurrentDelta());
						}
					}
					else {
						_touchDeltaProcessor.RegisterTouchLifted();
					}
				}
				else
				{
					// OnClickDown fires on every frame the left button is held, not only on the
					// press, and carries the cursor position.
					if (Input.GetMouseButton(0))
					{
						Vector2 mousePosition = getMousePosition();
						if (hasClickDownHandlers)
							OnClickDown(mousePosition);

						if (hasDragHandlers)
						{
							OnDrag(mousePosition - _previousMousePosition);
							_previousMousePosition = mousePosition;
						}
					}
					// Refreshed every frame, held or not, so the first drag delta after a press is
					// measured from the previous frame: (100,50) then (104,53) gives (4,3).
					_previousMousePosition = getMousePosition();
				}
			}
		}

		private static Vector2 getMousePosition() {
			return Input.mousePosition.ToVector2XY();
		}
	}
}
