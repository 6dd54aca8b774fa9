/*
 * Plays the shop jobs end to end against the test server: the catalogue it sends, purchases of
 * balls, bags and credit packs paid in silver or gold, gold-to-silver conversion, in-app gold
 * packs through SoomlaStore, course unlock, and downloaded ball images. Every test starts through
 * ShopTest: LaunchWith puts the balances on the server and relaunches so the client reads them,
 * and OpenShop loads the shop scene. Steps click views, answer alerts by their title key, and
 * compare client labels with the server's account records. Some tests change server state such as
 * stock or owned balls without the client knowing, to make the server refuse.
 */
using System;
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Jobs 28-33: the shop scene, purchases over the socket, in-app packs, course unlock, downloaded ball images.</summary>
    public class ShopJobsTests : ShopTest
    {
        [Fact]
        public void ShopButtonOpensTheShopWithTheServersCatalogue()
        {
            LaunchToMenu();
            // Manifest version 1 means the server's catalogue has arrived; the menu banner and the
            // stock below are read from it.
            RunUntil(() => Game.StoreManifest.Version == 1);
            Assert.Equal(1, Received("open store"));
            Assert.Contains(Server.HttpRequests, r => r.Path == "/api/store-manifest");
            // Product 7 starts with 20 in stock; after one sale the next test sees 19.
            Assert.Equal(20, Game.LiveProductData.Single(d => d.ProductId == 7).StockValue);
            Assert.True(Menu.ShopButtonBannerTransform.gameObject.activeSelf);
            Assert.Equal("New balls!", Menu.ShopButtonBannerTransform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);

            var shop = OpenShop();
            Assert.Equal("100", shop.CreditsLabel.text);
            Assert.Equal("0/5", shop.BallCapacityLabel.text);
            Assert.Equal("3 new", shop.BallsBannerTransform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
            Assert.False(shop.BagsBannerTransform.gameObject.activeSelf);
            // The new balls need their images first (not downloaded here); the built-in ones are not sold.
            shop.OpenBallsDepartment();
            Assert.Empty(Tiles(shop.ProductsView));
            shop.OpenBagsDepartment();
            Assert.Equal(new[] { "Small Bag", "Big Bag" }, Tiles(shop.ProductsView).Select(t => t.NameText.text));
            // Small Bag costs 250 silver; the next test pays exactly that for its first bag.
            Assert.Equal("250", Tiles(shop.ProductsView)[0].PriceText.text);
        }

        [Fact]
        public void BuyingABallAndABagUpdatesCreditsOwnershipAndCapacity()
        {
            // LaunchToShop downloads the images first, so all three new balls are on sale here.
            var shop = LaunchToShop(credits: 1000, gold: 0);
            shop.OpenBallsDepartment();
            Assert.Equal(new[] { "Comet", "Pebble", "Feather" }, Tiles(shop.ProductsView).Select(t => t.NameText.text));
            // Ball 7 is the second tile, Pebble; its thumbnail selects it and the buy button asks
            // for confirmation.
            shop.ProductsView.ThumbnailClick(7);
            shop.ProductsView.BuyButtonClick();
            Confirm("PURCHASE_CONFIRMATION_TITLE");
            RunUntil(() => Game.Account.Balls.Contains(7));
            // Pebble costs 300: 1000 - 300 = 700 credits, and the server's account now holds balls
            // 1 and 7.
            Assert.Equal(700, Game.Account.Credits);
            Assert.Equal(new[] { 1, 7 }, Server.Accounts[0].Balls);
            // The stock label changes from 20 to 19 only after the server answers, so it is waited
            // for rather than read at once.
            RunUntil(() => Tiles(shop.ProductsView)[1].StockText.text == "Stock: 19");
            Assert.True(Tiles(shop.ProductsView)[1].OwnedMark.activeSelf);
            Assert.Equal("700", shop.CreditsLabel.text);
            // Two owned balls out of a capacity of 5.
            Assert.Equal("2/5", shop.BallCapacityLabel.text);
            TapAlert("PURCHASE_CONGRATULATIONS_TITLE");

            shop.OpenBagsDepartment();
            // A bag tile goes straight to the confirmation, with no buy-button step.
            shop.ProductsView.ThumbnailClick(1);
            Confirm("PURCHASE_CONFIRMATION_TITLE");
            RunUntil(() => Game.Account.BallCapacity == 10);
            // The bag raises capacity from 5 to 10 and costs 250: 700 - 250 = 450.
            Assert.Equal(450, Game.Account.Credits);
            Assert.Equal("2/10", shop.BallCapacityLabel.text);
            TapAlert("PURCHASE_CONGRATULATIONS_TITLE");

            // Feather costs 500: the insufficient-funds alert offers the credit packs (no gold to convert).
            shop.OpenBallsDepartment();
            shop.ProductsView.ThumbnailClick(8);
            shop.ProductsView.BuyButtonClick();
            Confirm("ALERT_INSUFFICIENT_FUNDS_TITLE");
            // There is still only one buy ball message, so the lack of funds was caught on the
            // client before anything was sent; the server's 450 is untouched.
            Assert.Equal(1, Received("buy ball"));
            Assert.True(shop.ProductsView.ProductsViewNon3D.CreditsIcon.activeSelf);
            Assert.Equal(450, Server.Accounts[0].Credits);
        }

        [Fact]
        public void PurchaseRefusalsShowTheirAlerts()
        {
            var shop = LaunchToShop(credits: 1000, gold: 0);
            // The server's copy of the account now owns five balls, which fills a capacity of 5,
            // while the client thinks it owns fewer.
            Server.Accounts[0].Balls = new System.Collections.Generic.List<int> { 1, 2, 3, 4, 5 };
            // Ball 7's stock is zeroed only in the server's manifest, so the client still offers
            // it.
            Server.StoreManifest["Balls"].AsArray().First(b => (int)b["BallProperties"]["Id"] == 7)["QuantityInStock"] = 0;
            shop.OpenBallsDepartment();
            // The client still sees stock 20: the server refuses.
            shop.ProductsView.ThumbnailClick(7);
            shop.ProductsView.BuyButtonClick();
            Confirm("PURCHASE_CONFIRMATION_TITLE");
            TapAlert("SORRY_TITLE", "This ball is out of stock.");
            // The server knows 5 balls (capacity 5): one more does not fit.
            shop.ProductsView.ThumbnailClick(6);
            shop.ProductsView.BuyButtonClick();
            Confirm("PURCHASE_CONFIRMATION_TITLE");
            Confirm("NO_CAPACITY_FOR_BALL_PURCHASE_TITLE");
            // The capacity refusal points to the bag department, just as the insufficient-funds
            // alert points to the credit packs.
            Assert.True(shop.ProductsView.ProductsViewNon3D.BagIcon.activeSelf);
            // Neither refusal charged anything, on either side.
            Assert.Equal(1000, Game.Account.Credits);
            Assert.Equal(1000, Server.Accounts[0].Credits);
        }

        [Fact]
        public void GoldPricedPackAndGoldToSilverConversion()
        {
            var shop = LaunchToShop(credits: 120, gold: 50);
            shop.OpenCreditsPacksDepartment();
            // Credits pack 1 is priced in gold: 10 gold buys 100 silver, so gold goes from 50 to
            // 40 and credits from 120 to 220.
            shop.ProductsView.ThumbnailClick(1);
            Confirm("PURCHASE_CONFIRMATION_TITLE");
            RunUntil(() => Game.Account.Credits == 220);
            Assert.Equal(40, Game.Account.GoldCredits);
            TapAlert("PURCHASE_CONFIRMATION_TITLE", "You received 100 credits. You now have 220 credits.");

            // Pebble costs 300: 80 silver short, 8 gold at the smallest gold-priced pack's rate (10).
            shop.OpenBallsDepartment();
            shop.ProductsView.ThumbnailClick(7);
            shop.ProductsView.BuyButtonClick();
            Confirm("ALERT_INSUFFICIENT_FUNDS_TITLE");
            // Confirming the insufficient-funds alert converts only the shortfall: 300 - 220 = 80
            // silver for 8 gold, leaving 40 - 8 = 32 gold and exactly 300 credits; the purchase
            // itself is confirmed afterwards.
            RunUntil(() => Game.Account.Credits == 300);
            Assert.Equal(32, Game.Account.GoldCredits);
            Confirm("PURCHASE_CONFIRMATION_TITLE");
            RunUntil(() => Game.Account.Balls.Contains(7));
            // The purchase then spends all 300 silver and no further gold.
            Assert.Equal(0, Server.Accounts[0].Credits);
            Assert.Equal(32, Server.Accounts[0].GoldCredits);
        }

        [Fact]
        public void ManifestBallImagesAreDownloadedAndShown()
        {
            LaunchToMenu();
            // After the prompt is accepted, every image the manifest names is fetched.
            AcceptDownloadPrompt();
            // Images 1 to 6 end up under persistentDataPath/dlcontent/images as image-N.dlc, with
            // one HTTP request each.
            for (int id = 1; id <= 6; id++)
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "dlcontent", "images", "image-" + id + ".dlc")));
            Assert.Equal(6, Server.HttpRequests.Count(r => r.Path.StartsWith("/images/")));

            var shop = OpenShop();
            shop.OpenBallsDepartment();
            var comet = Tiles(shop.ProductsView)[0];
            // The tile's ball shows the downloaded texture: its bytes must equal the stored
            // image-2.dlc, the image Comet uses.
            var texture = (Texture2D)comet.Ball.renderer.material.mainTexture;
            Assert.Equal(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "dlcontent", "images", "image-2.dlc")), texture.ImageBytes);
        }

        [Fact]
        public void ImagesStoredBeforeTheDownloadStartsAreNotFetched()
        {
            LaunchToMenu();
            string images = Path.Combine(Application.persistentDataPath, "dlcontent", "images");
            // Images 1 to 4 are stored after the prompt counted them: the download chains skip them.
            AcceptDownloadPrompt(() =>
            {
                // A one-byte file is enough for the download to skip that image, as the requests
                // checked below show.
                for (int id = 1; id <= 4; id++)
                    File.WriteAllBytes(Path.Combine(images, "image-" + id + ".dlc"), new byte[1]);
            });
            Assert.True(File.Exists(Path.Combine(images, "image-6.dlc")));
            // Only images 5 and 6 were requested; the paths are sorted so the check does not
            // depend on the order of the two requests.
            Assert.Equal(new[] { "/images/5.png", "/images/6.png" }, Server.HttpRequests.Where(r => r.Path.StartsWith("/images/")).Select(r => r.Path).OrderBy(p => p));
        }
    }

    /// <summary>
    /// Jobs 31 and 32 go through the store stand-in, which the game initialises once per process, on its
    /// first splash launch, only on Android/iOS: that launch (PushNotificationsTest runs first) is an Android one.
    /// </summary>
    public class ShopStoreJobsTests : ShopTest
    {
        [Fact]
        public void BuyingGoldInAppIsCreditedOnlyWhenPaidAndOnce()
        {
            // The Android launch routes in-app packs through SoomlaStore.
            var shop = LaunchToShop(credits: 150, gold: 0, android: true);
            shop.OpenCreditsPacksDepartment();
            // Pack 21 is an in-app gold pack; with no paid completion queued the purchase never
            // finishes, so nothing reaches the server and no alert opens.
            shop.ProductsView.ThumbnailClick(21);
            RunFrames(5);
            Assert.Equal(0, Received("process android credits purchase"));
            Assert.Empty(Alerts);
            Assert.Equal(0, Game.Account.GoldCredits);

            // Queues a paid result, with a purchase token and an order id, for the next purchase,
            // so the click after it completes as paid.
            SoomlaStore.StandInCompleteNextPurchaseAsPaid("token-1", "order-1");
            shop.ProductsView.ThumbnailClick(21);
            RunUntil(() => Game.Account.GoldCredits == 10);
            TapAlert("PURCHASE_CONFIRMATION_TITLE", "You received 10 gold credits. You now have 10 gold credits.");

            // The same receipt again: already processed, nothing more credited.
            SoomlaStore.StandInCompleteNextPurchaseAsPaid("token-1", "order-2");
            shop.ProductsView.ThumbnailClick(21);
            RunUntil(() => Received("process android credits purchase") == 2 && Alerts.Any(a => a.Title.text == Translation.Get("PURCHASE_CONFIRMATION_TITLE")));
            Assert.Equal(10, Game.Account.GoldCredits);
            Assert.Equal(10, Server.Accounts[0].GoldCredits);

            // A refused receipt: the invalid-purchase alert, nothing credited.
            TapAlert("PURCHASE_CONFIRMATION_TITLE");
            // The server now rejects every receipt, so token-2 ends in the SORRY alert and the
            // server's gold stays at 10.
            Server.Settings.RejectIapReceipts = true;
            SoomlaStore.StandInCompleteNextPurchaseAsPaid("token-2", "order-3");
            shop.ProductsView.ThumbnailClick(21);
            Assert.Equal("Your purchase could not be validated.", WaitForAlert("SORRY_TITLE").Message.text);
            Assert.Equal(10, Server.Accounts[0].GoldCredits);
        }

        [Fact]
        public void UnlockingCourse2WithAQuickGoldPurchaseMakesItPlayable()
        {
            // No shop scene here: the unlock is bought from the menu's course selection.
            LaunchWith(credits: 150, gold: 0, android: true);
            var menu = Menu;
            menu.TrainingModeClick();
            // Index 1 is course 2, which the account does not own, so the unlock view opens
            // instead of track selection.
            menu.CourseSelectionView.SelectCourse(1);
            Assert.True(menu.CourseUnlockView.gameObject.activeSelf);
            // No gold: the quick gold purchase opens with the gold packs; a paid pack, then the unlock runs.
            menu.CourseUnlockView.UnlockCurrentCourse();
            var quick = menu.QuickGoldCreditsPurchaseView;
            Assert.True(quick.gameObject.activeSelf);
            Assert.Equal(5, Tiles(quick.QuickGoldCreditsProductsView).Length);
            SoomlaStore.StandInCompleteNextPurchaseAsPaid("token-q", "order-q");
            // Pack 21 brings 10 gold; once its confirmation is tapped, the pending unlock goes
            // ahead and spends all of it, leaving 0 gold.
            quick.QuickGoldCreditsProductsView.ThumbnailClick(21);
            TapAlert("PURCHASE_CONFIRMATION_TITLE");
            RunUntil(() => Game.Account.Courses.Contains(2));
            Assert.Equal(0, Game.Account.GoldCredits);
            Assert.Equal(new[] { 1, 2 }, Server.Accounts[0].Courses);
            TapAlert("PURCHASE_CONGRATULATIONS_TITLE");
            // The congratulations close both the quick purchase view and the unlock view.
            Assert.False(quick.gameObject.activeSelf);
            Assert.False(menu.CourseUnlockView.gameObject.activeSelf);

            // Selecting the same course now opens track selection, so the unlock took effect.
            menu.CourseSelectionView.SelectCourse(1);
            Assert.True(menu.TrackSelectionView.gameObject.activeSelf);
        }
    }

    /// <summary>The shop tests' steps: alerts, product tiles, the shop scene, a launch with given balances.</summary>
    public abstract class ShopTest : GameTest
    {
        /// <summary>
        /// Waits for the alert whose title translates the given key, checks its message when one is
        /// given, dismisses it with a tap anywhere, and runs two frames so it is gone before the
        /// next step.
        /// </summary>
        protected static void TapAlert(string titleKey, string message = null)
        {
            var alert = WaitForAlert(titleKey);
            if (message != null) Assert.Equal(message, alert.Message.text);
            alert.TapAnywhereClick();
            RunFrames(2);
        }
        /// <summary>
        /// Same wait as TapAlert, but answers with the OK button, which goes ahead with whatever
        /// the alert asks.
        /// </summary>
        protected static void Confirm(string titleKey) { WaitForAlert(titleKey).OkClick(); RunFrames(2); }

        /// <summary>
        /// Runs one frame first so tiles added or hidden by the last click are in place, then
        /// returns only the active tiles in hierarchy order, which the tests index as the shop
        /// shows them.
        /// </summary>
        protected static ProductThumbnailView[] Tiles(ProductsView view)
        {
            RunFrames(1);
            return view.ThumbnailsContainer.GetComponentsInChildren<ProductThumbnailView>().Where(t => t.gameObject.activeSelf).ToArray();
        }

        /// <summary>
        /// The menu prompts for new images only once its loading view is gone: a manifest that came
        /// sooner is announced again by the server ("store manifest version").
        /// </summary>
        protected void AcceptDownloadPrompt(Action beforeAccepting = null)
        {
            // Waits until the menu is idle with manifest 1, then keeps that object so it can tell
            // when the pushed announcement replaces it.
            RunUntil(() => !Menu.LoadingView.gameObject.activeSelf && Game.StoreManifest.Version == 1);
            var manifest = Game.StoreManifest;
            Server.PushToAll("store manifest version", "1");
            // A different manifest instance shows the push was handled and the prompt is on its
            // way.
            RunUntil(() => Game.StoreManifest != manifest);
            // Runs before the prompt is accepted, so files it writes are already there when the
            // download starts.
            beforeAccepting?.Invoke();
            TapAlert("DOWNLOAD_CONTENT_TITLE", "3 new balls will be downloaded.");
            // The download is done once no alert remains.
            RunUntil(() => Alerts.Length == 0);
        }

        protected static ShopView OpenShop()
        {
            RunUntil(() => !Menu.LoadingView.gameObject.activeSelf);
            Menu.ShopButtonClick();
            // The scene name alone is not enough: the ShopView must also exist, and one more frame
            // passes before it is returned.
            RunUntil(() => Application.loadedLevelName == "shop" && UnityEngine.Object.FindObjectOfType<ShopView>() != null);
            RunFrames(1);
            return UnityEngine.Object.FindObjectOfType<ShopView>();
        }

        /// <summary>A launch with the ball images downloaded, then the server's balances, then a relaunch (which reads them).</summary>
        protected void LaunchWith(int credits, int gold, bool android = false)
        {
            // Set before the first launch, so that launch already runs as Android.
            if (android)
                Application.platform = RuntimePlatform.Android;
            LaunchToMenu();
            AcceptDownloadPrompt();
            // The balances go to the server after the first launch; the relaunch is what makes the
            // client read them.
            Server.Accounts[0].Credits = credits;
            Server.Accounts[0].GoldCredits = gold;
            Relaunch();
            RunUntil(() => Game.Account.Credits == credits && !Menu.LoadingView.gameObject.activeSelf);
        }

        protected ShopView LaunchToShop(int credits, int gold, bool android = false)
        {
            LaunchWith(credits, gold, android);
            return OpenShop();
        }
    }
}
