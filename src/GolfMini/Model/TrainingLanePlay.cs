/*
 * Lane rules model for training play, built from live ball properties and linked back to its
 * Training session.
 */
using UnityEngine;
using GolfMini;

namespace GolfMini.Model
{
    public class TrainingLanePlay : LaneRulesModel
    {
        public TrainingLanePlay(LiveBallProperties ballProperties) : base(ballProperties)
        {
        }

        public Training Training { get; set; }
    } 
}
