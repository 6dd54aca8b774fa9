/*
 * Holds the name background and the position, name and points labels of one leaderboard row, for
 * wiring in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini {
    public class LadderLeaderboardLine : MonoBehaviour {
        public Image PlayerNameBackgroundImage;
        public Text PlayerPositionLabel;
        public Text PlayerNameLabel;
        public Text PlayerPointsLabel;
    }
}
