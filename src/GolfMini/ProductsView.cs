/*
 * Shows one product list at a time as cloned tiles, with a details panel for one product. Each
 * RefreshProductsViewTo call sets the title and icon, replaces the parallel product and tile
 * lists, and carries open details over to the matching new product. Taps become OnBuyButtonClick,
 * OnThumbnailClick or the details panel according to the public flags, and live stock updates
 * redraw matching ball tiles. The window and the details panel are each registered with the back
 * button manager when they open, and back closes details before the window.
 */
using System;
using System.Collections.Generic;
using Talletra;
using Talletra.Flows;
using UnityEngine;
using UnityEngine.UI;
using GolfMini.Model;

namespace GolfMini
{
    /// <summary>
    /// Product grid (balls, bags or credit packs) with an optional details panel. Its canvas half,
    /// ProductsViewNon3D, holds the window, title and back button; balls are shown as textured
    /// 3D balls here. Raises the events; what a tap does is set by the caller's flags.
    /// </summary>
    public class ProductsView : MonoBehaviour
    {
        public ProductsViewNon3D ProductsViewNon3D;
        public GameObject ProductDetails;
        public Light DirectionalLight;

        public GameObject ThumbnailsContainer;
        public ProductThumbnailView ThumbnailTemplate;
        public ProductThumbnailView DetailsContent;
        public GameObject ProductsFooter;

        /// <summary>
        /// If both flags are set, opening details wins and no buy event is raised from the tile.
        /// </summary>
        public bool OpenProductDetailsOnThumbnailClick;
        public bool BuyOnThumbnailClick;
        public bool HideProductsFooter;
        public bool HideBallOwnershipImage;
        public bool HideBallLiveData;

        public event Action OnClose = () => { };
        public event Action OnBackButtonClick = () => { };
        public event Action<IProduct> OnBuyButtonClick = (product) => { };
        /// <summary>
        /// Carries a ball's Id and is raised only for ball tiles.
        /// </summary>
        public event Action<int> OnThumbnailClick = (ballId) => { };

        private BallTextureApplier _ballTextureApplier;
        private DownloadedContentManager _downloadedContentManager;
        private RootModel _rootModel;
        private BackButtonManager _backButtonManager;
        /// <summary>
        /// Keyed by ball Id; used for tiles only, the details panel always loads the full texture.
        /// </summary>
        private Dictionary<int, Texture> _preloadedBallTextures = new Dictionary<int, Texture>();

        // Parallel lists: the products shown and their tiles.
        private readonly List<IProduct> _products = new List<IProduct>();
        private readonly List<ProductThumbnailView> _thumbnails = new List<ProductThumbnailView>();
        /// <summary>
        /// Null while details are closed; BuyButtonClick does nothing then.
        /// </summary>
        private IProduct _detailsProduct;

        public void Init(BallTextureApplier ballTextureApplier, IFlowBuilder f, DownloadedContentManager downloadedContentManager,
            RootModel rootModel, ShopController shopController, BackButtonManager backButtonManager, IDelayedMethodInvoker delayed)
        {
            _ballTextureApplier = ballTextureApplier;
            _downloadedContentManager = downloadedContentManager;
            _rootModel = rootModel;
            _backButtonManager = backButtonManager;

            // Only clones of the template are shown; the view, its canvas half and the details
            // start hidden until Show.
            ThumbnailTemplate.gameObject.SetActive(false);
            ProductsViewNon3D.BackButton.onClick.AddListener(BackButtonClick);
            DetailsContent.Button.onClick.AddListener(BuyButtonClick);
            shopController.OnSingleProductLivaDataUpdated.Subscribe(onLiveProductDataUpdated);

            ProductDetails.SetActive(false);
            ProductsViewNon3D.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            // Registered with the back button manager only when it wasn't already open, so calling
            // Show again adds no second entry.
            bool wasOpen = gameObject.activeSelf;
            gameObject.SetActive(true);
            ProductsViewNon3D.gameObject.SetActive(true);
            ProductsFooter.SetActive(!HideProductsFooter);

            if (!wasOpen)
            {
                _backButtonManager.AddNewlyOpenedForegroundWindow(gameObject, () =>
                {
                    BackButtonClick();
                    return true;
                });
            }
        }

        public void Close()
        {
            // Details close first, then the window; OnClose is raised before BackButtonClick's
            // OnBackButtonClick.
            CloseProductDetails();
            ProductsViewNon3D.gameObject.SetActive(false);
            gameObject.SetActive(false);
            OnClose();
        }

        public void CloseProductDetails()
        {
            ProductDetails.SetActive(false);
            _detailsProduct = null;
        }

        /// <summary>
        /// The window's back button: closes the details first, else the view.
        /// </summary>
        public void BackButtonClick()
        {
            if (ProductDetails.activeSelf)
            {
                CloseProductDetails();
                return;
            }
            // OnBackButtonClick fires only when the whole window closes, not when back just closes
            // the details.
            Close();
            OnBackButtonClick();
        }

        /// <summary>
        /// A tile's button; productId is the Id of a product in the current list.
        /// </summary>
        public void ThumbnailClick(int productId)
        {
            // An Id not in the current list is ignored.
            IProduct product = _products.Find(p => p.Id == productId);
            if (product == null)
                return;

            // E.g. with details off and BuyOnThumbnailClick on, a tap raises OnBuyButtonClick for
            // that product at once.
            if (OpenProductDetailsOnThumbnailClick)
                openProductDetails(product);
            else if (BuyOnThumbnailClick)
                OnBuyButtonClick(product);

            // Raised for balls whatever the flags say.
            if (product is BallProduct)
                OnThumbnailClick(productId);
        }

        /// <summary>
        /// The details panel's buy button.
        /// </summary>
        public void BuyButtonClick()
        {
            if (_detailsProduct != null)
                OnBuyButtonClick(_detailsProduct);
        }

        public void SetPreloadedBallTextures(Dictionary<int, Texture> ballTextures)
        {
            // Null becomes an empty dictionary, so getBallTexture can look up without a null
            // check.
            _preloadedBallTextures = ballTextures ?? new Dictionary<int, Texture>();
        }

        public void RefreshProductsViewToBalls(List<BallProduct> balls)
        {
            refresh(balls.ConvertAll(x => (IProduct)x), ProductsViewNon3D.BallIcon, "PRODUCTS_TITLE_BALLS");
        }

        public void RefreshProductsViewToBallContainers(List<BallContainerProduct> ballContainers)
        {
            refresh(ballContainers.ConvertAll(x => (IProduct)x), ProductsViewNon3D.BagIcon, "PRODUCTS_TITLE_BAGS");
        }

        public void RefreshProductsViewToCreditPacks(List<CreditsPackProduct> creditsPacks)
        {
            refresh(creditsPacks.ConvertAll(x => (IProduct)x), ProductsViewNon3D.CreditsIcon, "PRODUCTS_TITLE_CREDIT_PACKS");
        }

        private void refresh(List<IProduct> products, GameObject titleIcon, string titleKey)
        {
            // Exactly one icon ends up active: passing BagIcon turns BallIcon and CreditsIcon off.
            ProductsViewNon3D.BallIcon.SetActive(titleIcon == ProductsViewNon3D.BallIcon);
            ProductsViewNon3D.BagIcon.SetActive(titleIcon == ProductsViewNon3D.BagIcon);
            ProductsViewNon3D.CreditsIcon.SetActive(titleIcon == ProductsViewNon3D.CreditsIcon);
            ProductsViewNon3D.ProductsWindowTitle.text = Translation.Get(titleKey);

            // _products and _thumbnails are rebuilt together in the same order, so index i of one
            // matches index i of the other.
            _products.Clear();
            _products.AddRange(products);
            ListRowView.DestroyAll(_thumbnails);
            foreach (IProduct product in products)
            {
                // The listener captures this product's Id, which ThumbnailClick looks up again in
                // _products.
                int productId = product.Id;
                ProductThumbnailView thumbnail = ListRowView.AddClone(ThumbnailTemplate, ThumbnailsContainer);
                thumbnail.Button.onClick.AddListener(() => ThumbnailClick(productId));
                fill(thumbnail, product, false);
                _thumbnails.Add(thumbnail);
            }

            // Open details follow the new list (a manifest update may change the product).
            if (_detailsProduct != null)
            {
                IProduct old = _detailsProduct;
                // Same Id and same runtime type, so ball 4 and bag 4 are not taken for each other.
                IProduct current = _products.Find(p => p.Id == old.Id && p.GetType() == old.GetType());
                if (current != null)
                    openProductDetails(current);
                else
                    CloseProductDetails();
            }
        }

        private void openProductDetails(IProduct product)
        {
            _detailsProduct = product;
            fill(DetailsContent, product, true);

            // Registration happens only when the panel goes from hidden to shown.
            if (!ProductDetails.activeSelf)
            {
                ProductDetails.SetActive(true);
                _backButtonManager.AddNewlyOpenedForegroundWindow(ProductDetails, () =>
                {
                    CloseProductDetails();
                    return true;
                });
            }
        }

        private void fill(ProductThumbnailView view, IProduct product, bool fullTexture)
        {
            BallProduct ball = product as BallProduct;
            BallContainerProduct bag = product as BallContainerProduct;
            CreditsPackProduct pack = product as CreditsPackProduct;
            ISilverPricedProduct silverPriced = product as ISilverPricedProduct;
            IGoldPricedProduct goldPriced = product as IGoldPricedProduct;

            view.NameText.text = product.Name;

            // Bag capacity, or for a pack its gold credits if above zero, else its silver ones:
            // gold 0 and silver 500 shows 500.
            if (bag != null)
                view.AmountText.text = bag.Capacity.ToString();
            else if (pack != null)
                view.AmountText.text = (pack.GoldCreditsGiven > 0 ? pack.GoldCreditsGiven : pack.SilverCreditsGiven).ToString();
            else
                view.AmountText.text = string.Empty;

            // Silver price is checked first, then gold, otherwise 0: a product with both shows its
            // silver price.
            int price = silverPriced != null ? silverPriced.SilverCreditsPrice : goldPriced != null ? goldPriced.GoldCreditsPrice : 0;
            // Packs without a gold price are sold through the platform store.
            view.PriceText.text = price > 0 ? price.ToString() : pack != null ? Translation.Get("BUY") : string.Empty;

            // Owned only for balls in the account's ball list, and never when
            // HideBallOwnershipImage is set.
            view.OwnedMark.SetActive(ball != null && !HideBallOwnershipImage && _rootModel.Account.Balls.Contains(ball.Id));

            view.Ball.gameObject.SetActive(ball != null);
            // Tiles take the preloaded or 256 texture, the details panel the full one, with the
            // ball's coating.
            if (ball != null)
                _ballTextureApplier.UpdateBall(view.Ball.gameObject, getBallTexture(ball.BallProperties, fullTexture), ball.BallProperties.Coating);

            refreshStock(view, product);
        }

        private Texture getBallTexture(BallProperties ball, bool fullTexture)
        {
            if (fullTexture)
                return _downloadedContentManager.GetBallFullTexture(ball);

            Texture texture;
            // A preloaded texture for this ball Id wins over the 256 texture from the content
            // manager.
            if (_preloadedBallTextures.TryGetValue(ball.Id, out texture))
                return texture;
            return _downloadedContentManager.GetBallTexture256(ball);
        }

        /// <summary>
        /// Live data (stock) is about balls; shown unless HideBallLiveData.
        /// </summary>
        private void refreshStock(ProductThumbnailView view, IProduct product)
        {
            LiveProductData liveData = null;
            // Stock is looked up only for balls, by the first live entry with the product's Id.
            if (product is BallProduct && !HideBallLiveData && _rootModel.LiveProductData != null)
                liveData = _rootModel.LiveProductData.Find(x => x.ProductId == product.Id);

            // Hidden when there is no entry or ShowStock is off.
            bool showStock = liveData != null && liveData.ShowStock;
            view.StockText.gameObject.SetActive(showStock);
            if (showStock)
                view.StockText.text = Translation.Get("PRODUCT_STOCK", liveData.StockValue);
        }

        private void onLiveProductDataUpdated(LiveProductData data)
        {
            // Walks the parallel lists; only ball tiles with this Id whose tile isn't null are
            // redrawn.
            for (int i = 0; i < _products.Count; i++)
            {
                if (_products[i] is BallProduct && _products[i].Id == data.ProductId && _thumbnails[i] != null)
                    refreshStock(_thumbnails[i], _products[i]);
            }

            // The open details panel is redrawn too when it shows that ball.
            if (_detailsProduct is BallProduct && _detailsProduct.Id == data.ProductId)
                refreshStock(DetailsContent, _detailsProduct);
        }
    }
}
