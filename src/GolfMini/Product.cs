/*
 * Defines the store's product records: ball, ball container and credit pack products. Each carries
 * a stock flag and three keyed banner dictionaries for text, color and font size. Per-product
 * stock figures arrive separately as LiveProductData keyed by product id, and JsonColor turns
 * byte-range color channels into a Unity Color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GolfMini
{
    public class BallProduct : IProduct, ISilverPricedProduct
    {
        public BallProperties BallProperties { get; set; }
        public bool AvailableInStore { get; set; }
        public int QuantityInStock { get; set; }
        /// <summary>
        /// Id and Name are read from BallProperties and assigning them has no effect, so change
        /// BallProperties to change either value.
        /// </summary>
        public int Id
        {
            get { return BallProperties.Id; }
            set { }
        }
        public string Name
        {
            get { return BallProperties.Name; }
            set { }
        }
        public int SilverCreditsPrice { get; set; }
        public bool IsStockProduct { get; set; }
        public Dictionary<string, string> LocalizedBannerText { get; set; }
        public Dictionary<string, JsonColor> LocalizedBannerColor { get; set; }
        public Dictionary<string, int> LocalizedBannerFontSize { get; set; }
    }

    public class BallContainerProduct : IProduct, ISilverPricedProduct
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool AvailableInStore { get; set; }
        public int Capacity { get; set; }
        public int SilverCreditsPrice { get; set; }
        public bool IsStockProduct { get; set; }
        public Dictionary<string, string> LocalizedBannerText { get; set; }
        public Dictionary<string, JsonColor> LocalizedBannerColor { get; set; }
        public Dictionary<string, int> LocalizedBannerFontSize { get; set; }
    }

    public class CreditsPackProduct : IProduct, IGoldPricedProduct, IIapProduct
    {
        public int Id { get; set; }
        public bool AvailableInStore { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A credit pack grants both silver and gold amounts and carries separate platform store
        /// product ids alongside its gold price.
        /// </summary>
        public int SilverCreditsGiven { get; set; }
        public int GoldCreditsGiven { get; set; }
        public int GoldCreditsPrice { get; set; }
        public string AppleProductId { get; set; }
        public string GooglePlayProductId { get; set; }
        public string ResourcesImagePath { get; set; }
        public bool IsStockProduct { get; set; }
        public Dictionary<string, string> LocalizedBannerText { get; set; }
        public Dictionary<string, JsonColor> LocalizedBannerColor { get; set; }
        public Dictionary<string, int> LocalizedBannerFontSize { get; set; }
    }

    public class LiveProductData
    {
        public int ProductId { get; set; }
        public bool ShowStock { get; set; }
        public int StockValue { get; set; }
    }

    public class JsonColor
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }
        public Color ToColor()
        {
            // Divides each 0–255 channel by 255f: R=255 gives 1.0 and R=128 about 0.502. Values
            // outside 0–255 are not clamped here.
            return new Color(R / 255f, G / 255f, B / 255f, A / 255f);
        }
    }
}
