/*
 * Lane rules model for tutorial play; it adds nothing beyond passing the ball properties to the
 * base.
 */
using UnityEngine;
using GolfMini;

namespace GolfMini.Model
{
    public class TutorialLanePlay : LaneRulesModel
    {
        public TutorialLanePlay(LiveBallProperties ballProperties) : base(ballProperties)
        {
        }
    } 
}
