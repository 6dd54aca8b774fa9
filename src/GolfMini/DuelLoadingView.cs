/*
 * Fills the two duel-loading player cards from the root model: the account's name and ladder
 * points, and the current ladder match opponent's.
 */
using UnityEngine;

namespace GolfMini
{
	public class DuelLoadingView : MonoBehaviour
	{
		public PlayerCard PlayerCard;
		public PlayerCard OpponentCard;

		public void Init(Model.RootModel rootModel)
		{
			PlayerCard.PlayerNameText.text = rootModel.Account.DisplayName;
			PlayerCard.SetPoints(rootModel.Account.LadderPoints);

			OpponentCard.PlayerNameText.text = rootModel.CurrentLadderMatch.OpponentDisplayName;
			OpponentCard.SetPoints(rootModel.CurrentLadderMatch.OpponentLadderPoints);
		}
	}
}
