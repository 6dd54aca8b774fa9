/*
 * Holds a banner's text, color and font size, each in a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace GolfMini
{
    public class ShopBanner
    {
        public Dictionary<string, string> LocalizedBannerText { get; set; }
        public Dictionary<string, JsonColor> LocalizedBannerColor { get; set; }
        public Dictionary<string, int> LocalizedBannerFontSize { get; set; }
    }
}
