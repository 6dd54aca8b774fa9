/*
 * Starts a local multiplayer game by passing the player names, with null as the second argument,
 * to the inherited local-game setup.
 */
using System.Collections.Generic;
using GolfMini.Model;

namespace GolfMini {
	public class HotseatController : BaseLocalGameController {
		public HotseatController (RootModel rootModel,
			SceneSwitcher sceneSwitcher) : base (rootModel, sceneSwitcher) {
		}

		public void StartLocalMultiplayerGame(List<string> playerNames) {
			startLocalGame (playerNames, null);
		}
	}
}
