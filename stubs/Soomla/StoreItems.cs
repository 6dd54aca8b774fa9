// Stand-ins for the Soomla Store catalogue types (Soomla.Store): virtual items bought through the
// market, their purchase type and market item (price in micros, from the price the game gives).
using System;

namespace Soomla.Store
{
    public abstract class VirtualItem
    {
        protected VirtualItem(string name, string description, string itemId)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ItemId { get; private set; }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
        }

        public PurchaseType PurchaseType { get; private set; }
    }

    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType) { }
    }

    public class SingleUseVG : VirtualGood
    {
        public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCurrency { }

    public class VirtualCurrencyPack { }

    public class VirtualCategory { }

    public abstract class PurchaseType { }

    public class PurchaseWithMarket : PurchaseType
    {
        public PurchaseWithMarket(string productId, double price)
        {
            MarketItem = new MarketItem(productId, price);
        }

        public MarketItem MarketItem { get; private set; }
    }

    public class MarketItem
    {
        public MarketItem(string productId, double price)
        {
            ProductId = productId;
            MarketPriceMicros = (long)Math.Round(price * 1000000.0);
            // In this stub the currency is always USD. In Soomla the market's currency code is
            // filled in from the store's product details.
            MarketCurrencyCode = "USD";
        }

        public string ProductId { get; private set; }
        public long MarketPriceMicros { get; private set; }
        public string MarketCurrencyCode { get; private set; }
    }
}
