/*
 * Supplies Soomla's store with this game's catalogue of eleven single-use goods bought through the
 * platform market: six Credits packs and five Gold Credits packs. It defines no virtual
 * currencies, currency packs or categories. Each good's item ID is also its market product ID, and
 * the number given with it is the market price.
 */
using Soomla.Store;

namespace GolfMini
{
	public class SoomlaStoreAssets : IStoreAssets
	{
		/// <summary>
		/// Revision number of these asset definitions as reported to Soomla.
		/// </summary>
		public int GetVersion()
		{
            return 4;
		}

		/// <summary>
		/// Empty, because Credits and Gold Credits appear here only as goods, not as Soomla
		/// currencies.
		/// </summary>
		public VirtualCurrency[] GetCurrencies()
		{
			return new VirtualCurrency[]{};
		}

        /// <summary>
        /// Each entry passes a name, a description, an item ID and a market purchase that uses the
        /// same product ID and a price. The credit amounts exist only in the description text, and
        /// nothing in this class grants them. Larger packs give more per price unit: 1000 Credits
        /// for 3.99 is about 251 per unit, while 100000 for 189.99 is about 526.
        /// </summary>
        public VirtualGood[] GetGoods()
        {
            return new VirtualGood[] {
			#region Silver Credits Packs

			new SingleUseVG("Mini Credits Pack", "Gives you 1000 Credits that can be used to play and buy balls and bags in the shop.", "mini_silver_credits_pack", new PurchaseWithMarket("mini_silver_credits_pack", 3.99)),

                new SingleUseVG("Small Credits Pack", "Gives you 2500 Credits that can be used to play and buy balls and bags in the shop.", "small_silver_credits_pack", new PurchaseWithMarket("small_silver_credits_pack", 8.99)),

                new SingleUseVG("Credits Pack", "Gives you 5900 Credits that can be used to play and buy balls and bags in the shop.", "normal_silver_credits_pack", new PurchaseWithMarket("normal_silver_credits_pack", 18.99)),

                new SingleUseVG("Big Credits Pack", "Gives you 17800 Credits that can be used to play and buy balls and bags in the shop.", "big_silver_credits_pack", new PurchaseWithMarket("big_silver_credits_pack", 49.99)),

                new SingleUseVG("Huge Credits Pack", "Gives you 38000 Credits that can be used to play and buy balls and bags in the shop.", "huge_silver_credits_pack", new PurchaseWithMarket("huge_silver_credits_pack", 89.99)),

                new SingleUseVG("Massive Credits Pack", "Gives you 100000 Credits that can be used to play and buy balls and bags in the shop.", "massive_silver_credits_pack", new PurchaseWithMarket("massive_silver_credits_pack", 189.99)),

                #endregion

                #region Gold Credits Packs

                new SingleUseVG("Mini Gold Credits Pack", "Buys 10 Gold Credits to unlock courses or buy things in the shop.", "mini_gold_credits_pack", new PurchaseWithMarket("mini_gold_credits_pack", 3.99)),

                new SingleUseVG("Small Gold Credits Pack", "Buys 25 Gold Credits to unlock courses or buy things in the shop.", "small_gold_credits_pack", new PurchaseWithMarket("small_gold_credits_pack", 8.99)),

                new SingleUseVG("Gold Credits Pack", "Buys 60 Gold Credits to unlock courses or buy things in the shop.", "normal_gold_credits_pack", new PurchaseWithMarket("normal_gold_credits_pack", 18.99)),

                new SingleUseVG("Big Gold Credits Pack", "Buys 180 Gold Credits to unlock courses or buy things in the shop.", "big_gold_credits_pack", new PurchaseWithMarket("big_gold_credits_pack", 49.99)),

                new SingleUseVG("Huge Gold Credits Pack", "Buys 380 Gold Credits to unlock courses or buy things in the shop.", "huge_gold_credits_pack", new PurchaseWithMarket("huge_gold_credits_pack", 89.99))

                #endregion
            };
        }

        public VirtualCurrencyPack[] GetCurrencyPacks()
        {
            return new VirtualCurrencyPack[] {};
        }
        
        /// <summary>
        /// Empty, so the goods belong to no category.
        /// </summary>
        public VirtualCategory[] GetCategories()
        {
        	return new VirtualCategory[]{};
        }
    }
}
