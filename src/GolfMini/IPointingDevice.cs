using System;
using UnityEngine;

namespace GolfMini
{
	/// <summary>
	/// Screen pointer (touch or mouse): a press position and drag deltas.
	/// </summary>
	public interface IPointingDevice
	{
		event Action<Vector2> OnClickDown;
		event Action<Vector2> OnDrag;
	}
}
