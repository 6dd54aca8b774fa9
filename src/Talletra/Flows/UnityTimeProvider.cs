/*
 * Supplies flow timing from Unity's Time.time, in seconds since the game started.
 */
using UnityEngine;

namespace Talletra.Flows {

	public class UnityTimeProvider : ITimeProvider {
		public UnityTimeProvider() {}

		float ITimeProvider.GetTimeSinceStartup() {
			return Time.time;
		}
	}
}
