/*
 * Drives the shop scene: a start window and three departments, balls, bags and credit packs, all
 * shown through one ProductsView. Init stores its collaborators, caches the manifest balls whose
 * textures exist locally, and preloads those textures. It also wires ProductsView events, sending
 * buy clicks to ShopPuchaseNotifications, and subscribes to manifest, account, login, purchase and
 * back-button events. Three flags record which department is open. Manifest and ball updates use
 * them to refresh only the open list. Opening a department sets its flag and clears the other two,
 * and closing the products view clears all three.
 */
using System;
using System.Collections.Generic;
using Talletra.Logging;
using GolfMini;
using GolfMini.Model;
using GoodOldSockets;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    public class ShopView : MonoBehaviour
    {
        public GameObject StartWindow;
        public GameObject CreditsAndCoinsHeader;

        public Transform BallsBannerTransform;
        public Transform BagsBannerTransform;
        public Transform CreditPacksBannerTransform;

        public Text TitleText;
        public Text CreditsLabel;
        public Text GoldCreditsLabel;
        public Text BallCapacityLabel;

        public ProductsView ProductsView;
        public LoadingView LoadingView;

        private ShopController _shopController;
        private RootModel _rootModel;

        /// <summary>
        /// Manifest balls whose texture exists locally. Both the ball list and the texture preload
        /// read it.
        /// </summary>
        private List<BallProduct> _currentManifestBalls;
        private SceneSwitcher _sceneSwitcher;
        /// <summary>
        /// These three flags are kept mutually exclusive by the Open methods and are all cleared by
        /// ProductsView_OnClose.
        /// </summary>
        private bool _isProductsViewOpenWithBalls;
        private DownloadedContentManager _downloadedContentManager;
        private AccountController _accountController;
        private ShopPuchaseNotifications _iapPurchaseNotifications;

        private bool _isProductsViewOpenWithBags;
        private bool _isProductsViewOpenWithCreditPacks;
        private BackButtonManager _backButtonManager;

        public void Init(
            SceneSwitcher sceneSwitcher,
            ShopController shopController,
            RootModel rootModel,
            DownloadedContentManager downloadedContentManager,
            AccountController accountController,
            ShopPuchaseNotifications iapPurchaseNotifications,
            BackButtonManager backButtonManager)
        {
            _rootModel = rootModel;
            _sceneSwitcher = sceneSwitcher;
            _shopController = shopController;
            _downloadedContentManager = downloadedContentManager;
            _accountController = accountController;
            _iapPurchaseNotifications = iapPurchaseNotifications;
            _backButtonManager = backButtonManager;

            // Must run before preloadBallTextures, which iterates this list.
            retrieveCurrentManifestBalls();

            Action refreshShopHomeBanners = () =>
            {
                refreshShopButtonBanner(BallsBannerTransform, _rootModel.StoreManifest.ShopBallsBanner);
                refreshShopButtonBanner(BagsBannerTransform, _rootModel.StoreManifest.ShopBagsBanner);
                refreshShopButtonBanner(CreditPacksBannerTransform, _rootModel.StoreManifest.ShopCreditPacksBanner);
            };

            shopController.OnStoreManifestUpdated.Subscribe(() =>
            {
                // The cached ball list is rebuilt only when no images are queued for download.
                // Until then the previous list is kept.
                if (_downloadedContentManager.ImageDownloadQueueSize == 0)
                {
                    retrieveCurrentManifestBalls();
                }

                // Only the department currently open is rebuilt from the new manifest.
                if (_isProductsViewOpenWithBalls)
                {
                    refreshProductsViewToBalls();
                }
                else if (_isProductsViewOpenWithBags)
                {
                    refreshProductsViewToBallContainers();
                }
                else if (_isProductsViewOpenWithCreditPacks)
                {
                    refreshProductsViewToCreditPacks();
                }

                refreshShopHomeBanners();
            });

            preloadBallTextures();

            ProductsView.OnClose += ProductsView_OnClose;
            ProductsView.OnBackButtonClick += ProductsView_OnBackButtonClick;
            // Buy clicks from any department go straight to the purchase notifications.
            ProductsView.OnBuyButtonClick += _iapPurchaseNotifications.OnBuyButtonClick;

            // Labels are filled once here so they are correct before the first account update
            // arrives.
            refreshUserCredits();
            refreshUserBalls();

            _rootModel.Account.CreditsUpdated.Subscribe(refreshUserCredits);
            _rootModel.Account.GoldCreditsUpdated.Subscribe(refreshUserCredits);
            _rootModel.Account.BallsUpdated.Subscribe(refreshUserBalls);
            _rootModel.Account.BallCapacityUpdated.Subscribe(refreshUserBalls);

            onLoginChanged();
            _accountController.OnUserWasLoggedIn.Subscribe(onLoginChanged);
            _accountController.OnUserLoggedOut.Subscribe(onLoginChanged);

            _shopController.OnPurchaseDone.Subscribe(() => 
            {
                // Any completed purchase closes the product details panel.
                this.ProductsView.CloseProductDetails();
            });

            this.LoadingView.OnDisplayReady += () =>
            {
                string navString = _sceneSwitcher.GetNavString();
                // "creditpacks" is the nav string ShopPuchaseNotifications passes when sending the
                // player here to buy credits. It opens that department once the display is ready.
                if (navString == "creditpacks")
                {
                    OpenCreditsPacksDepartment();
                }
            };

            float horVertResRatio = (float)Screen.width / (float)Screen.height;
            // Narrower screens get smaller fonts. Example: 1024x768 gives 1.33, below 1.4, so the
            // title becomes 38. 1920x1080 gives 1.78 and keeps the scene's sizes.
            if (horVertResRatio < 1.4f) 
            {
                TitleText.fontSize = 38;
                BallCapacityLabel.fontSize = 28;
                CreditsLabel.fontSize = 28;
                GoldCreditsLabel.fontSize = 28;
            }

            refreshShopHomeBanners();

            _backButtonManager.BackHitWithoutForegroundWindow.Subscribe(() => 
            {
                // Back with no foreground window leaves the shop for the startup scene.
                ReturnToStartup();
            });
        }

        private void retrieveCurrentManifestBalls()
        {
            _currentManifestBalls = _rootModel.StoreManifest.Balls.FindAll(ball =>
            {
                return _downloadedContentManager.CheckBallTextureExists(ball.BallProperties);
            });
        }

        /// <summary>
        /// The banner is hidden first and shown only when the manifest supplies one. Child 0 must
        /// hold the Image and child 1 the Text. Colour, text and font size are each chosen for the
        /// current language.
        /// </summary>
        private void refreshShopButtonBanner(Transform bannerTransform, ShopBanner bannerInfo)
        {
            var bannerGO = bannerTransform.gameObject;
            bannerGO.SetActive(false);
            if (bannerInfo != null)
            {
                bannerGO.SetActive(true);
                bannerTransform.GetChild(0).GetComponent<Image>().color = Translation.SelectUsingLanguage(bannerInfo.LocalizedBannerColor).ToColor();
                var banerText = bannerTransform.GetChild(1).GetComponent<Text>();

                banerText.text = Translation.SelectUsingLanguage(bannerInfo.LocalizedBannerText);
                banerText.fontSize = Translation.SelectUsingLanguage(bannerInfo.LocalizedBannerFontSize);
            }
        }

		private void onLoginChanged()
		{
			CreditsAndCoinsHeader.SetActive(_rootModel.Account.IsLoggedIn);
		}

        private void refreshUserCredits()
        {
            CreditsLabel.text = _rootModel.Account.Credits.ToString();
            GoldCreditsLabel.text = _rootModel.Account.GoldCredits.ToString();
        }

        private void refreshUserBalls()
        {
            // Shows owned balls against capacity, such as "7/10". The ball list is refreshed as
            // well when that department is open.
            BallCapacityLabel.text = string.Format("{0}/{1}", _rootModel.Account.Balls.Count.ToString(), _rootModel.Account.BallCapacity);

            if (_isProductsViewOpenWithBalls)
            {
                refreshProductsViewToBalls();
            }
        }

        private void preloadBallTextures()
        {
            // Textures are keyed by BallProperties.Id. Two balls with the same id would make
            // Dictionary.Add throw.
            var ballTextureMap = new Dictionary<int, Texture>();
            Talletra.Logging.Logger.Current.Info("preloading ball textures...");
            foreach(var ball in _currentManifestBalls)
            {
                ballTextureMap.Add(ball.BallProperties.Id, _downloadedContentManager.GetBallTexture256(ball.BallProperties));
            }
            Talletra.Logging.Logger.Current.Info("finished preloading ball textures");
            this.ProductsView.SetPreloadedBallTextures(ballTextureMap);
        }

        private void refreshProductsViewToBalls()
        {
            // Balls come from the texture-filtered cache. Bags and packs are read from the
            // manifest directly. All three lists keep only products marked AvailableInStore.
            this.ProductsView.RefreshProductsViewToBalls(_currentManifestBalls.FindAll(x => x.AvailableInStore));
        }

        private void refreshProductsViewToBallContainers()
        {
            this.ProductsView.RefreshProductsViewToBallContainers(_rootModel.StoreManifest.BallContainers.FindAll(x => x.AvailableInStore));
        }

        private void refreshProductsViewToCreditPacks()
        {
            this.ProductsView.RefreshProductsViewToCreditPacks(_rootModel.StoreManifest.CreditsPacks.FindAll(x => x.AvailableInStore));
        }

        public void ReturnToStartup()
        {
            this.ProductsView.Close();
            _sceneSwitcher.ReturnToStartupScene();
        }

        /// <summary>
        /// Only shows the start window. The department flags are reset by the close event, not
        /// here.
        /// </summary>
        private void ProductsView_OnBackButtonClick()
        {
            StartWindow.SetActive(true);
        }

        private void ProductsView_OnClose()
        {
            _isProductsViewOpenWithBalls = false;
            _isProductsViewOpenWithBags = false;
            _isProductsViewOpenWithCreditPacks = false;
        }

        public void OpenBallsDepartment()
        {
            _isProductsViewOpenWithBags = false;
            _isProductsViewOpenWithCreditPacks = false;

            // In the balls department, clicking a thumbnail opens its details rather than buying.
            // Unlike the other departments, an open details panel is not closed first.
            this.ProductsView.OpenProductDetailsOnThumbnailClick = true;
            this.ProductsView.BuyOnThumbnailClick = false;

            _isProductsViewOpenWithBalls = true;

            StartWindow.SetActive(false);
            this.ProductsView.Show();

            refreshProductsViewToBalls();
        }

        public void OpenBagsDepartment()
        {
            _isProductsViewOpenWithBalls = false;
            _isProductsViewOpenWithCreditPacks = false;

            if (this.ProductsView.ProductDetails.activeSelf)
            {
                this.ProductsView.CloseProductDetails();
            }

            // For bags and credit packs, clicking a thumbnail starts the buy directly, without a
            // details panel.
            this.ProductsView.OpenProductDetailsOnThumbnailClick = false;
            this.ProductsView.BuyOnThumbnailClick = true;

            _isProductsViewOpenWithBags = true;

            StartWindow.SetActive(false);
            this.ProductsView.Show();

            refreshProductsViewToBallContainers();
        }

        public void OpenCreditsPacksDepartment()
        {
            _isProductsViewOpenWithBags = false;
            _isProductsViewOpenWithBalls = false;

            if (this.ProductsView.ProductDetails.activeSelf)
            {
                this.ProductsView.CloseProductDetails();
            }

            this.ProductsView.OpenProductDetailsOnThumbnailClick = false;
            this.ProductsView.BuyOnThumbnailClick = true;

            _isProductsViewOpenWithCreditPacks = true;

            StartWindow.SetActive(false);
            this.ProductsView.Show();

            refreshProductsViewToCreditPacks();
        }

        public void CreditsHeaderBarClick()
        {
            // Does nothing when the department is already open, so its list is not rebuilt.
            if (!_isProductsViewOpenWithCreditPacks)
            {
                OpenCreditsPacksDepartment();
            }
        }

        public void BagsHeaderBarClick()
        {
            if (!_isProductsViewOpenWithBags)
            {
                OpenBagsDepartment();
            }
        }

        void Start()
        {
            StartWindow.SetActive(true);
        }
    }
}
