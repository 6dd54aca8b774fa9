// Stand-in for the Soomla Store SDK (Soomla.Store): the catalogue given to SoomlaStore.Initialize,
// StoreInventory.BuyItem and the StoreEvents the game listens to. Billing answers unpaid: a purchase
// starts and is cancelled. Only a test's own call to SoomlaStore.StandInCompleteNextPurchaseAsPaid
// makes the next purchase paid. Events are raised synchronously, inside BuyItem.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public static class SoomlaStore
    {
        private static IStoreAssets _assets;
        private static KeyValuePair<string, string>? _nextPaid;

        public static bool Initialize(IStoreAssets storeAssets)
        {
            _assets = storeAssets;
            return true;
        }

        /// <summary>Stand-in only (tests): the next BuyItem is paid, its extras carrying these values.</summary>
        public static void StandInCompleteNextPurchaseAsPaid(string purchaseToken, string orderId)
        {
            _nextPaid = new KeyValuePair<string, string>(purchaseToken, orderId);
        }

        /// <summary>
        /// Stand-in only (tests): drops the store event listeners and a pending paid purchase, as the
        /// end of the process would; the catalogue given to Initialize stays.
        /// </summary>
        public static void StandInReset()
        {
            _nextPaid = null;
            StoreEvents.OnMarketPurchaseStarted = StoreEvents.OnMarketPurchaseCancelled = null;
            StoreEvents.OnMarketPurchase = null;
            StoreEvents.OnBillingNotSupported = null;
        }

        internal static void Buy(string itemId)
        {
            PurchasableVirtualItem item = _assets == null ? null
                : (_assets.GetGoods() ?? new VirtualGood[0]).FirstOrDefault(g => g != null && g.ItemId == itemId);
            if (item == null)
            {
                Debug.LogError(_assets == null ? "SOOMLA StoreInventory: the store is not initialized, cannot buy " + itemId
                    : "SOOMLA StoreInventory: no virtual item with id " + itemId);
                return;
            }
            var paid = _nextPaid;
            _nextPaid = null;
            if (StoreEvents.OnMarketPurchaseStarted != null) StoreEvents.OnMarketPurchaseStarted(item);
            if (paid == null)
            {
                if (StoreEvents.OnMarketPurchaseCancelled != null) StoreEvents.OnMarketPurchaseCancelled(item);
                return;
            }
            var extras = new Dictionary<string, string> { { "purchaseToken", paid.Value.Key }, { "orderId", paid.Value.Value } };
            if (StoreEvents.OnMarketPurchase != null) StoreEvents.OnMarketPurchase(item, "", extras);
        }
    }

    public static class StoreInventory
    {
        public static void BuyItem(string itemId) { SoomlaStore.Buy(itemId); }
    }

    public class StoreEvents
    {
        public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static Action OnBillingNotSupported;
    }
}
