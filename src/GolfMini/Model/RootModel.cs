/*
 * Acts as the central game-state container: the course list, account, store manifest, news, and
 * whichever game, training, ladder match or tutorial is in progress. Two properties compute their
 * values rather than store them. AvailableBalls joins the account's ball ids against the store
 * manifest, and CurrentLane takes the lane from the first active play mode. Assigning
 * StoreManifest also pushes its translation overrides into Translation.
 */
using GolfMini.Commands;
using GolfMini.SDK;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace GolfMini.Model
{
    public class RootModel
    {
        private StoreManifest _storeManifest;

        public List<Course> AllCourses { get; set; }

        /// <summary>
        /// Resolves owned ball ids to BallProperties in id order; ids with no matching store
        /// product are dropped, and a duplicate id yields a duplicate entry.
        /// </summary>
        public List<GolfMini.BallProperties> AvailableBalls
        {
            get
            {
                var ids = Account.Balls;
                // An account with no ball list, or an empty one, gets DefaultBalls instead.
                if (ids == null || ids.Count == 0)
                {
                    ids = DefaultBalls;
                }
                var result = new List<BallProperties>();

                foreach (var ballId in ids)
                {
                    int id = ballId;
                    // This is a linear search of the manifest's ball products for each id, so the
                    // cost grows with the number of ids times the number of products.
                    var product = StoreManifest.Balls.Find(s => s.BallProperties.Id == id);
                    if (product == null)
                    {
                        // Missing ids are logged only once the manifest has a positive version;
                        // with version 0 they are skipped silently.
                        if (StoreManifest.Version > 0)
                        {
                            Talletra.Logging.Logger.Current.Error("User has a ball of id {0} which doesn't exist in the store manifest", id);
                        }
                        continue;
                    }
                    result.Add(product.BallProperties);
                }

                return result;
            }
        }

        public List<int> DefaultBalls { get; set; }
        public OnlineParams OnlineParams { get; set; }
        public StoreManifest StoreManifest {
            get
            {
                return _storeManifest;
            }
            set
            {
                _storeManifest = value;
                // Overrides are applied only when both the manifest and its LocalizationOverrides
                // are non-null; assigning null leaves the earlier overrides in effect.
                if (_storeManifest != null && _storeManifest.LocalizationOverrides != null)
                {
                    Translation.SetTranslationOverrides(_storeManifest.LocalizationOverrides.TranslationOverrides);
                }
            }
        }
        public List<LiveProductData> LiveProductData { get; set; }
        public int MaxReadNewsId { get; set; }
        public News News { get; set; }

        public Game CurrentLocalGame { get; set; }
        public Training CurrentTraining { get; set; }
        public Tutorial CurrentTutorial { get; set; }

        /// <summary>
        /// Checks the modes in a fixed order (local game, training, ladder match, tutorial) and
        /// returns the lane of the first non-null one, so a game left assigned hides any other
        /// mode. Returns null when none is set.
        /// </summary>
        public Lane CurrentLane { get
            {
                if (CurrentLocalGame != null)
                {
                    return CurrentLocalGame.CurrentLane;
                }
                if (CurrentTraining != null)
                {
                    return CurrentTraining.CurrentLane;
                }
                if (CurrentLadderMatch != null)
                {
                    return CurrentLadderMatch.Lane;
                }
                if (CurrentTutorial != null)
                {
                    return CurrentTutorial.CurrentLane;
                }
                return null;
            } }

        public LadderMatchModel CurrentLadderMatch { get; set; }
        public Account Account { get; set; }
        public ObscuredBool DevCodeEntered { get; set; }
    }
}
