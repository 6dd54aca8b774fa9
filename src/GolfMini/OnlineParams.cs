/*
 * Carries a single online switch for a half-price promotion.
 */
namespace GolfMini
{
    public class OnlineParams
    {
        public bool HalfPricePromotionEnabled { get; set; }
    }
}
