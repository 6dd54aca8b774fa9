/*
 * Describes the store contents as one versioned object: ball, container, club and credit-pack
 * lists, several banners, a keyed duel leaderboard title, image ids with URLs, and translation
 * overrides. RootModel reads Balls to resolve owned balls and applies LocalizationOverrides when
 * the manifest is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GolfMini
{
    public class StoreManifest
    {
        public int Version { get; set; }
        public List<BallProduct> Balls { get; set; }
        public List<BallContainerProduct> BallContainers { get; set; }
        public List<Club> Clubs { get; set; }
        public ShopBanner ShopBanner { get; set; }
        public List<CreditsPackProduct> CreditsPacks { get; set; }
        public ShopBanner ShopBallsBanner { get; set; }
        public ShopBanner ShopBagsBanner { get; set; }
        public ShopBanner ShopCreditPacksBanner { get; set; }
        public Dictionary<string, string> LocalizedDuelLeaderboardTitle { get; set; }
        public List<ContentImage> Images { get; set; }
        public LocalizationOverrides LocalizationOverrides { get; set; }
    }

    public class LocalizationOverrides
    {
        public List<string> ProductionLanguages { get; set; }
       /// <summary>
       /// A public field rather than a property, holding nested dictionaries that are passed whole
       /// to Translation.SetTranslationOverrides.
       /// </summary>
       public Dictionary<string, Dictionary<string, string>> TranslationOverrides;
    }

    public class ContentImage
    {
        public int Id { get; set; }
        public string Url { get; set; }
    }
}
