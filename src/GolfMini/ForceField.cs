/*
 * Pushes the ball along a fixed direction set on the component, which the base class normalizes.
 */
using UnityEngine;

namespace GolfMini
{
	public class ForceField : ForceFieldBase
	{
		public Vector3 ForceDirection;
		
		protected override Vector3 getForceDirection ()
		{
			return ForceDirection;
		}
	}
}
