/*
 * Shows a message with the store's gold-giving credit packs. When the shop reports a finished
 * credit purchase while this view is open, the view closes and runs the action passed to Show.
 * Init must run before Show: it stores the model that Show filters packs from, wires the product
 * view's buttons and the purchase event, and starts the view hidden. Close clears the pending
 * action, so only a purchase finished during the current Show runs it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GolfMini.Model;

namespace GolfMini
{
    /// <summary>
    /// Offers the gold credit packs in place when gold is missing (e.g. for a course unlock); once
    /// a purchase is done and notified, it closes and runs the caller's action.
    /// </summary>
    public class QuickGoldCreditsPurchaseView : MonoBehaviour
    {
        public Text MessageText;
        public ProductsView QuickGoldCreditsProductsView;

        private RootModel _rootModel;
        private Action _afterPurchase;

        public void Init(ShopController shopController, RootModel rootModel, ShopPuchaseNotifications shopPuchaseNotifications, SceneSwitcher sceneSwitcher)
        {
            _rootModel = rootModel;

            QuickGoldCreditsProductsView.OnBuyButtonClick += shopPuchaseNotifications.OnBuyButtonClick;
            QuickGoldCreditsProductsView.OnBackButtonClick += Close;

            shopController.OnCreditPurchaseDoneAndNotifiedToUser.Subscribe(() =>
            {
                // Purchases finished while this view is hidden, for example from the main shop,
                // are ignored and run no action.
                if (!gameObject.activeSelf)
                    return;

                // Copied before Close because Close sets _afterPurchase to null; reading the field
                // after Close would always find null.
                Action afterPurchase = _afterPurchase;
                Close();
                if (afterPurchase != null)
                    afterPurchase();
            });

            gameObject.SetActive(false);
        }

        public void Show(string message, Action afterPurchase)
        {
            _afterPurchase = afterPurchase;
            MessageText.text = message;
            gameObject.SetActive(true);

            // With these two flags, tapping a thumbnail buys the pack at once instead of opening
            // its details.
            QuickGoldCreditsProductsView.OpenProductDetailsOnThumbnailClick = false;
            QuickGoldCreditsProductsView.BuyOnThumbnailClick = true;
            QuickGoldCreditsProductsView.Show();
            // Only packs that give at least one gold credit and are marked available in the store
            // are listed.
            QuickGoldCreditsProductsView.RefreshProductsViewToCreditPacks(
                _rootModel.StoreManifest.CreditsPacks.FindAll(x => x.GoldCreditsGiven > 0 && x.AvailableInStore));
        }

        public void Close()
        {
            _afterPurchase = null;
            if (QuickGoldCreditsProductsView.gameObject.activeSelf)
                QuickGoldCreditsProductsView.Close();
            gameObject.SetActive(false);
        }
    }
}
