/*
 * Pulls the ball toward this object's position, for example the centre of a bowl.
 */
using UnityEngine;

namespace GolfMini
{
	public class BowlForceField : ForceFieldBase
	{
		protected override Vector3 getForceDirection ()
		{
			return transform.position - _ballRigidbody.position;
		}
	}
}
