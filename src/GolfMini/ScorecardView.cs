/*
 * Rebuilds the scorecard on every Refresh. The old rows are destroyed, one clone of the hidden
 * template is added for each lane score of game.Players[0], and then the total is set; no other
 * player is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// Strokes per lane and the total of the game's first player; unplayed lanes show "-".
    /// </summary>
    public class ScorecardView : MonoBehaviour
    {
        public GameObject LanesContainer;
        public ListRowView LaneRowTemplate;
        public Text TotalText;

        private readonly List<ListRowView> _rows = new List<ListRowView>();

        public void Refresh(Model.Game game)
        {
            Model.Player player = game.Players[0];
            List<int> scores = game.Results.GetPlayerLaneScores(player);

            LaneRowTemplate.gameObject.SetActive(false);
            ListRowView.DestroyAll(_rows);
            // Entry i of scores is paired with ResultsPerLane[i]; only the row whose lane is the
            // game's current lane gets its Mark shown.
            for (int i = 0; i < scores.Count; i++)
            {
                ListRowView row = ListRowView.AddClone(LaneRowTemplate, LanesContainer);
                row.Title.text = (i + 1).ToString();
                // A score of zero or less counts as unplayed, so 0 shows "-"; titles are 1-based,
                // so the first lane reads "1".
                row.Value.text = scores[i] > 0 ? scores[i].ToString() : "-";
                row.Mark.SetActive(game.Results.ResultsPerLane[i].Lane == game.CurrentLane);
                _rows.Add(row);
            }

            TotalText.text = game.Results.GetPlayerTotal(player).ToString();
        }
    }
}
