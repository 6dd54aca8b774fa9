using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// A duel player's name and ladder points.
    /// </summary>
    public class PlayerCard : MonoBehaviour
    {
        public Text PlayerNameText;
        public Text PointsText;

        public void SetPoints(int ladderPoints)
        {
            PointsText.text = ladderPoints.ToString();
        }

        /// <summary>
        /// Placeholder while the opponent is not known yet.
        /// </summary>
        public void SetUnknown()
        {
            PlayerNameText.text = "?";
            PointsText.text = "?";
        }
    }
}
