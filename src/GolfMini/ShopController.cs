/*
 * Runs the in-game shop on top of a socket API. It keeps the store manifest and live product data
 * in the root model, sends purchase and unlock requests, and turns server replies into scene
 * events for the UI. The constructor restores the persisted manifest and the queue of unconfirmed
 * in-app purchases, then registers the socket handlers and store callbacks. A money purchase flows
 * from BuyInAppProduct through the store's onMarketPurchase into a persisted pending entry, which
 * requestServerToProcessPurchase sends and removes once the server replies. Account balances are
 * overwritten with the totals the server returns rather than adjusted locally.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using Talletra.Singleton;
using GolfMini.Model;
using Soomla.Store;

namespace GolfMini {
	/// <summary>
	/// Results are reported only through the public SceneEvent fields, so callers subscribe to
	/// those instead of reading return values.
	/// </summary>
	public class ShopController {

		public ShopController(APIAccessor api, RootModel rootModel, Preferences prefs, bool appWasJustUpgraded) {

			_api = api;
			_socket = api.Socket;
			_rootModel = rootModel;
			_prefs = prefs;
			_log = Talletra.Logging.Logger.Current;

			_persistedManifestPrefKey = "PersistedStoreManifest";
			_persistedManifestSchemaVersionPrefKey = "PersistedStoreManifestSchemaVersion";

			// The queue starts empty. When no key is stored yet, that empty list is written out as
			// "[]", so later reads find valid JSON; otherwise the stored list replaces it.
			// _persistedPendingPurchasesPrefKey comes from a field initializer, which has already
			// run by this point.
			_pendingIapPurchases = new List<PurchaseRequestMessage>();

			// readPendingIapPurchasesFromPrefs() does not check if the value for that key is
			// null, so we have to do this
			if (!ObscuredPrefs.HasKey(_persistedPendingPurchasesPrefKey)) {
				persistPendingIapPurchasesToPrefs();
			}
			else {
				readPendingIapPurchasesFromPrefs();
			}
			
			// A missing version reads as -1, so a stored manifest without a version counts as
			// older than _currentManifestSchemaVersion (3) and is deleted below.
			int persistedManifestVersion = PlayerPrefs.GetInt(_persistedManifestSchemaVersionPrefKey, -1);

			// check if it is time to delete the persisted store manifest because the schema version
			// has changed
			// OR if the app was just upgraded, meaning that the client bundled manifest may have changed

			if (appWasJustUpgraded || 
				(ObscuredPrefs.HasKey(_persistedManifestPrefKey) &&
				persistedManifestVersion < _currentManifestSchemaVersion)) {
				DeletePersistedStoreManifest();
			}

			// When nothing is stored, because of a fresh install or the deletion just above, the
			// model's StoreManifest is left as it was.
			string persistedStoreManifestString = ObscuredPrefs.GetString(_persistedManifestPrefKey, string.Empty);

			if (!string.IsNullOrEmpty(persistedStoreManifestString)) {
				_rootModel.StoreManifest = JsonConvert.DeserializeObject<StoreManifest>(persistedStoreManifestString);
			}

			_persistentReceiver = _socket.PersistentReceiver();

			// The pushed version number is not used; any announcement triggers a full GET of the
			// manifest. On success the model, the persisted JSON and the schema version are
			// updated together, so the next launch loads this manifest unless an upgrade or a
			// schema bump drops it.
			_persistentReceiver.On<int>("store manifest version", (manifestVersion) => {
				_api.GET<StoreManifest>(
					"store-manifest",

					(StoreManifest manifest) => {

						_rootModel.StoreManifest = manifest;
						ObscuredPrefs.SetString(_persistedManifestPrefKey, JsonConvert.SerializeObject(manifest));
						PlayerPrefs.SetInt(_persistedManifestSchemaVersionPrefKey, _currentManifestSchemaVersion);
						OnStoreManifestUpdatedPersistent();
						OnStoreManifestUpdated.Invoke();
					},
					null,
					false,
					new mx<string>(new TrackedBundleVersion().current.version),
					6000,
					6000,
					true
				);
			});

			// A full list replaces the model's list. The list-wide event fires first, then one
			// single-product event per entry, so per-product listeners also see every product.
			_persistentReceiver.On<List<LiveProductData>>("live product data", (List<LiveProductData> data) => {
				_rootModel.LiveProductData = data;
				OnProductsListLiveDataUpdated.Invoke();
				foreach (LiveProductData productData in data) {
					OnSingleProductLivaDataUpdated.Invoke(productData);
				}
			});

			_persistentReceiver.On<LiveProductData>("live product data patch", (LiveProductData patch) => {

				// check to avoid error on patches that might arrive before the user
				// account has been synced
				if (_rootModel.LiveProductData != null) {
					// Every entry with a matching ProductId is replaced. A patch for an unknown
					// product leaves the list unchanged but still raises the single-product event.
					for (int i = 0; i < _rootModel.LiveProductData.Count; i++) {
						if (_rootModel.LiveProductData[i].ProductId == patch.ProductId) {
							_rootModel.LiveProductData[i] = patch;
						}
					}

					OnSingleProductLivaDataUpdated.Invoke(patch);
				}

			});

			_persistentReceiver.On<BallPurchaseDoneMessage>("ball purchase done", (data) => {

				// The balance is taken from the server's reply, not decremented here. The generic
				// OnPurchaseDone follows the specific event.
				_rootModel.Account.Credits = data.CreditsLeft;

				OnBallPurchaseDone.Invoke(data);
				OnPurchaseDone.Invoke();

			});

			_persistentReceiver.On<BallContainerPurchaseDoneMessage>("ball container purchase done", (data) => {

				// Both the credits and the ball capacity come straight from the server's reply.
				_rootModel.Account.Credits = data.CreditsLeft;
				_rootModel.Account.BallCapacity = data.NewCapacity;

				OnBallContainerPurchaseDone.Invoke(data);
				OnPurchaseDone.Invoke();

			});

			_persistentReceiver.On("item not available for purchase", () => {

				OnItemNotAvailableForPurchase.Invoke();
			});

			_persistentReceiver.On("ball out of stock", () => {

				OnBallOutOfStock.Invoke();

			});

			_persistentReceiver.On("ball purchase no capacity", () => {

				OnBallCapacityReached.Invoke();

			});

			_persistentReceiver.On<InsufficientFundsMessage>("item purchase insufficient funds", (data) => {

				OnInsufficientSilverCreditsForItemPurchase.Invoke(data);
			});

			_persistentReceiver.On<BallIdMessage>("ball purchase already owned", (data) => {

				OnBallAlreadyOwned.Invoke(data.BallId);

			});

			// UnlockCourse also passes this same handler to Expect.
			_persistentReceiver.On<CourseUnlockReponse>("course unlock response", handleCourseUnlockResponse);

			// Each authenticated connection retries the oldest persisted purchase that the server
			// has not confirmed yet.
			_persistentReceiver.OnOpenAndAuthenticated (() =>
				{
					_log.Info("OnOpenAndAuthenticated: checking if there are persisted purchase requests to be processed...");
					checkAndProcessPurchasesToRestore();
				});

			// Re-sends "open store" only if it was sent before and the socket id has changed.
			// _socketIdOfPreviousOpenStoreCall stays 0 until the first send, so a new id before
			// then does nothing.
			_persistentReceiver.NewSocketId((int newSocketId) => {
				if (_openStoreAlreadyCalled &&
					_socketIdOfPreviousOpenStoreCall > 0 &&
					newSocketId != _socketIdOfPreviousOpenStoreCall) {
					_log.Info("calling open store because socket had a reco refused and a new socket id was issued");
					openStore();
				}
			});

			StoreEvents.OnMarketPurchaseStarted += onMarketPurchaseStarted;
			StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCanceled;
			StoreEvents.OnMarketPurchase += onMarketPurchase;
			StoreEvents.OnBillingNotSupported += () => {
				// Once false, this flag never becomes true again. BuyInAppProduct logs it but
				// still starts the purchase.
				_billingIsSupported = false;
				if (_inAppProductPurchaseInitiated) {
					_log.Error("OnBillingNotSupported was raised on a purchase!");
					Analytics.CustomEvent("PurchaseEvent", new Dictionary<string, object>{
						{"EventType", "BillingNotSupported"}
					});
				}
				else {
					_log.Error("OnBillingNotSupported was raised, but not on a purchase");
				}
			};	

		}

		/// <summary>
		/// Opens the store at most once per instance, and only with the Shop feature switch on.
		/// While the switch is off the flag stays false, so a later call can still open it.
		/// </summary>
		public void StartMenuLoaded() {
			if (!_openStoreAlreadyCalled && _prefs.FeatureSwitches.Shop.Value) {
				_openStoreAlreadyCalled = true;
				openStore();
			}
		}

		public int PendingIapPurchaseRestoreCount {
			// Number of purchases persisted but not yet confirmed by the server.
			get{ return _pendingIapPurchases.Count; }
		}

		/// <summary>
		/// Handles one queued purchase at a time, and does nothing while a reply is awaited or the
		/// restore notice is still shown. The UI gets the matching credits pack, which is null if
		/// no pack's product id matches, plus a callback; the request is resent only when the UI
		/// calls back. Restores chain because the callbacks from processCreditsPurchaseResponse and
		/// OnInvalidIapPurchase call this method again.
		/// </summary>
		private void checkAndProcessPurchasesToRestore() {
			_log.Info("_isWaitingForIapPurchaseResponse: {0}, _waitingForUserToClosePurchaseRestoreMessage {1}, _pendingIapPurchases.Count: {2}", _isWaitingForIapPurchaseResponse, _waitingForUserToClosePurchaseRestoreMessage, _pendingIapPurchases.Count);
			if (!_isWaitingForIapPurchaseResponse && !_waitingForUserToClosePurchaseRestoreMessage && _pendingIapPurchases.Count > 0) {
				_log.Info("A purchase is pending, will restore when the user closes the notification");
				PurchaseRequestMessage purchaseRequestData = _pendingIapPurchases[0];
				_waitingForUserToClosePurchaseRestoreMessage = true;

				var creditsPack = _rootModel.StoreManifest.CreditsPacks.Find(x => GetPlatformProductId(x) == purchaseRequestData.ProductId);

				OnAboutToRestorePurchase.Invoke(creditsPack, () => {
					_log.Info("The user closed the notification, will send the purchase request");
					_waitingForUserToClosePurchaseRestoreMessage = false;
					requestServerToProcessPurchase(purchaseRequestData);
				});
			}

		}

		private void onMarketPurchaseStarted(PurchasableVirtualItem pvi) {
			sendAnalyticsPurchaseCustomEvent(pvi, "Started");
		}

		/// <summary>
		/// Removes the cached manifest so that the constructor finds nothing to load on the next
		/// launch.
		/// </summary>
		public void DeletePersistedStoreManifest() {
			_log.Info("Deleting persisted store manifest");
			ObscuredPrefs.DeleteKey(_persistedManifestPrefKey);
			if (ObscuredPrefs.HasKey(_persistedManifestSchemaVersionPrefKey)) {
				ObscuredPrefs.DeleteKey(_persistedManifestSchemaVersionPrefKey);
			}
		}

		/// <summary>
		/// Records the socket id used, which the NewSocketId handler compares against. If the
		/// socket is closed, a temporary receiver waits for the open event, sends once, then clears
		/// itself. Because StoreManifest.Version is read, a manifest must already be in the model.
		/// </summary>
		private void openStore() {
			Action sendAction = () => {
				
				_socketIdOfPreviousOpenStoreCall = _socket.SocketId;

				_socket.Send("open store", new OpenStoreRequestMessage{
					UseGETForManifest = true,
					CurrentManifestVersion = _rootModel.StoreManifest.Version
				});
			};

			
			if (_socket.IsOpen) {
				sendAction();
			}
			else {
				_sendOpenStoreSocketReceiver = _socket.PersistentReceiver();
				_sendOpenStoreSocketReceiver.OnOpen(() => {
					
					sendAction();

					_sendOpenStoreSocketReceiver.Clear();
					_sendOpenStoreSocketReceiver = null;
				});
			}
		}

		/// <summary>
		/// Runs when the store reports a completed market purchase. The purchase is added to the
		/// persisted queue before it is sent, so if no reply arrives the entry survives a restart
		/// and is retried.
		/// </summary>
		private void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {

			OnInAppPurchaseDoneOnStore.Invoke();

			// !---! android only for the moment

			string receipt = null;

			MarketItem marketItem = getMarketItem(pvi);

			decimal decimalPrice = getDecimalPrice(marketItem);

			_log.Info("Bought market item \"{0}\", decimalPrice {1:0.00}, currency code: {2}",
				pvi.Name,
				decimalPrice,
				marketItem.MarketCurrencyCode);

			// The extra dictionary must hold "purchaseToken" and "orderId"; otherwise the indexer
			// throws before anything is queued.
			receipt = extra["purchaseToken"];

			_log.Info("Android info: orderId = \"{0}\", purchaseToken = \"{1}\"", extra["orderId"], extra["purchaseToken"]);

			// CentsPaid truncates toward zero: a price of 1.99 gives 199, and 0.999 gives 99.
			var purchaseData = new PurchaseRequestMessage {
				ProductId = marketItem.ProductId,
				CentsPaid = (int)(decimalPrice * 100),
				CurrencyCode = marketItem.MarketCurrencyCode,
				Receipt = receipt,
				ClientPurchaseId = getNextClientPurchaseId()
			};

			addPendingIapPurchase(purchaseData);
			requestServerToProcessPurchase(purchaseData);

			// Purchase analytics are reported only when the configured server endpoint is the
			// default one.
			if (_prefs.Netcode.ServerEndpoint.Value == NetcodeDefaults.ServerEndpoint) {
				Analytics.PurchaseEvent(purchaseData.ProductId, decimalPrice, marketItem.MarketCurrencyCode, receipt, null);
			}

		}

		/// <summary>
		/// Sets the waiting flag that blocks checkAndProcessPurchasesToRestore until the reply or
		/// the timeout clears it. Any reply removes its queue entry by ClientPurchaseId before the
		/// status is checked, so an invalid purchase is dropped rather than retried. Every other
		/// status, including already-processed, takes the success path. On timeout the entry stays
		/// queued for the next authenticated connection.
		/// </summary>
		private void requestServerToProcessPurchase(PurchaseRequestMessage purchaseData) {

			string sendMessageEventName = "process android credits purchase";

			_isWaitingForIapPurchaseResponse = true;

			_socket.Send(sendMessageEventName, purchaseData);

			_persistentReceiver.Expect<CreditsPackPurchaseReponse>("iap purchase response", (res) => {
				_log.Info("iap purchase response successfully received");

				_isWaitingForIapPurchaseResponse = false;

				removePendingIapPurchase(res.ClientPurchaseId);

				if (res.Status == PURCHASE_INVALID_STATUS_CODE) {

					OnInvalidIapPurchase.Invoke(() => {
						checkAndProcessPurchasesToRestore();
					});

				}
				else {

					processCreditsPurchaseResponse(res);

				}

			}, () => {

				_isWaitingForIapPurchaseResponse = false;

				OnIapPurchaseProcessingTimeout.Invoke();

			});

		}

		/// <summary>
		/// The gold balance is updated when the pack gave gold, otherwise the silver Credits; only
		/// one of the two changes. The UI gets a callback to call after showing the result, which
		/// raises the notified event and moves on to the next queued restore. OnPurchaseDone fires
		/// at once without waiting for that callback.
		/// </summary>
		private void processCreditsPurchaseResponse(CreditsPackPurchaseReponse res) {

			if (res.GoldCreditsGiven > 0) {
				_rootModel.Account.GoldCredits = res.NewGoldCredits;
			}
			else {
				_rootModel.Account.Credits = res.NewCredits;
			}

			OnCreditsPurchaseDone.Invoke(res, () => {
				OnCreditPurchaseDoneAndNotifiedToUser.Invoke();

				checkAndProcessPurchasesToRestore();
			});

			OnPurchaseDone.Invoke();
		}

		private void persistPendingIapPurchasesToPrefs() {

			ObscuredPrefs.SetString(_persistedPendingPurchasesPrefKey,
				JsonConvert.SerializeObject(_pendingIapPurchases));

		}

		private void readPendingIapPurchasesFromPrefs() {

			// Replaces the in-memory list outright with the deserialized one.
			_pendingIapPurchases = JsonConvert.DeserializeObject<List<PurchaseRequestMessage>>(
				ObscuredPrefs.GetString(_persistedPendingPurchasesPrefKey));

		}

		private void addPendingIapPurchase(PurchaseRequestMessage purchaseData) {

			_pendingIapPurchases.Add(purchaseData);

			persistPendingIapPurchasesToPrefs();

		}

		private void removePendingIapPurchase(int clientPurchaseId) {

			// Find returns null when no entry has that id, and List.Remove(null) then removes
			// nothing. A reply for an unknown id therefore only rewrites the same list to prefs.
			_pendingIapPurchases.Remove(_pendingIapPurchases.Find(x => x.ClientPurchaseId == clientPurchaseId));

			persistPendingIapPurchasesToPrefs();

		}

		// will be used to track purchases with the server also in the event of
		// failure due to network error

		// the client will keep persisted purchase data until it receives a server
		// confirmation that the purchase was successfully recorded and credits/live 
		// data sent back to the client
		// if for some reason a server confirmation doesn't arrive, the client will retry
		// the next times the game starts.

		// the client purchase id is a progressive increasing value used to identify in-app
		// purchases (just generating clientPurchaseIds in sequence)

		// every time a purchase response from the server is handled, if the client purchase id
		// in the response matches any of the stored purchase data, this data is deleted from persistence.

		private int getNextClientPurchaseId() {
			// Starts from 0 when no value is stored, so the first id is 1. The incremented value
			// is saved before returning, which gives 1, 2, 3 and so on across launches.
			int lastClientPurchaseId = ObscuredPrefs.GetInt(_nextClientPurchaseIdPrefKey, 0);

			lastClientPurchaseId++;

			ObscuredPrefs.SetInt(_nextClientPurchaseIdPrefKey, lastClientPurchaseId);

			return lastClientPurchaseId;
		}		

		// ios version
		private string readIOSReceipt(string originalReceiptUrl) {
			string path = string.Empty;
			if (originalReceiptUrl.StartsWith("file://")) {
				path = originalReceiptUrl.Substring(7);
			}
			else {
				path = originalReceiptUrl;
			}

			_log.Info("Opening ios receipt at path {0}", path);

			byte[] receiptFileBytes = File.ReadAllBytes(path);
			return Convert.ToBase64String(receiptFileBytes);
		}

		private static decimal getDecimalPrice(MarketItem marketItem) {

			// MarketPriceMicros counts millionths of the currency unit, so 1990000 becomes 1.99.
			// Decimal division keeps that fraction exact.
			var decimalPrice = (Decimal)marketItem.MarketPriceMicros / 1000000;

			return decimalPrice;
		}

		private MarketItem getMarketItem(PurchasableVirtualItem pvi) {
			// The cast throws InvalidCastException for items whose purchase type is not
			// PurchaseWithMarket.
			PurchaseWithMarket purchaseWithMarket = (PurchaseWithMarket)pvi.PurchaseType;
			return purchaseWithMarket.MarketItem;
		}

		private void onMarketPurchaseCanceled(PurchasableVirtualItem pvi) {
			_log.Info("Purchase was canceled");
			OnInAppPurchaseCanceled.Invoke();
			sendAnalyticsPurchaseCustomEvent(pvi, "Canceled");			
		}

		private void sendAnalyticsPurchaseCustomEvent(PurchasableVirtualItem pvi, string purchaseEventType) {
			if (_prefs.Netcode.ServerEndpoint.Value == NetcodeDefaults.ServerEndpoint) {
				MarketItem marketItem = getMarketItem(pvi);
				var decimalPrice = getDecimalPrice(marketItem);

				Analytics.CustomEvent("PurchaseEvent", new Dictionary<string, object>{
					{"EventType", purchaseEventType},
					{"ProductId", marketItem.ProductId},
					{"Price", decimalPrice},
					{"Currency", marketItem.MarketCurrencyCode}
				});

			}
		}

		public void BuyBall(int ballId) {
			// Results arrive later through the "ball purchase done" handler and the failure
			// handlers registered in the constructor.
			_socket.Send("buy ball", ballId);
		}

		public void BuyBallContainer(int ballContainerId) {
			_socket.Send("buy ball container", ballContainerId);
		}

		/// <summary>
		/// The reply handler is registered before the request is sent. On success the gold balance
		/// is set from the reply, and processCreditsPurchaseResponse then sets the gold or the
		/// silver balance again, depending on GoldCreditsGiven.
		/// </summary>
		public void BuyGoldPricedCreditsPack(CreditsPackProduct creditsPack) {
			_persistentReceiver.Expect<CreditsPackPurchaseReponse>("gcpr", (res) => {
				if (res.Status == INSUFFICIENT_GOLD_CREDITS_STATUS_CODE) {
					OnInsufficientGoldCreditsForCreditsPurchase.Invoke(creditsPack);
				}
				else {
					_rootModel.Account.GoldCredits = res.NewGoldCredits;
					processCreditsPurchaseResponse(res);
				}

			}, () => {
				OnGoldPricedCreditsPackResponseTimeout.Invoke();
			});

			_socket.Send("buy gold priced cp", creditsPack.Id);
		}

		/// <summary>
		/// Checks run in order: socket open, logged in, and at least CourseUnlockPrice (10) gold.
		/// The first check that fails raises its own event and nothing is sent. The gold check is
		/// local only; the server's reply can still report insufficient funds.
		/// </summary>
		public void UnlockCourse(int courseId) {
			if (_api.Socket.IsOpen) {
				if (_rootModel.Account.IsLoggedIn) {
					if (_rootModel.Account.GoldCredits >= CourseUnlockPrice) {
						OnCourseUnlockRequestSent.Invoke();

						_persistentReceiver.Expect<CourseUnlockReponse>("course unlock response", handleCourseUnlockResponse, () => {
							OnCourseUnlockResponseTimeout.Invoke();
						});

						_socket.Send("unlock course", courseId);
					}
					else {
						OnInsufficientFundsForCourseUnlock.Invoke();
					}
				}
				else {
					NotLoggedInOnCourseUnlock.Invoke();
				}
			}
			else {
				ServerUnavailableOnCourseUnlock.Invoke(_api.IsServerVersionIncompatible);
			}
		}

		private void handleCourseUnlockResponse(CourseUnlockReponse res) {
			// Balances and the course list are overwritten even when the unlock failed. An
			// "insufficient funds" message raises that event before the general response event;
			// any other failure message only reaches OnCourseUnlockResponseReceived.
			_rootModel.Account.GoldCredits = res.UpdatedGoldCredits;
			_rootModel.Account.Courses = res.UpdatedUserCourses;

			if (!res.Unlocked) {
				if (res.Message == "insufficient funds") {
					OnInsufficientFundsForCourseUnlock.Invoke();
				}
			}

			OnCourseUnlockResponseReceived.Invoke(res);
		}

		public void BuyInAppProduct(IIapProduct iapProduct) {
			_log.Info(">>>> Calling Buy Item for product \"{0}\"", iapProduct.Name);
			if (!_billingIsSupported) {
				_log.Error("User is trying to make a money purchase but billing is not supported!");
			}
			string platformProductId = GetPlatformProductId(iapProduct);

			Analytics.CustomEvent("PurchaseEvent", new Dictionary<string, object>{
				{"EventType", "Initiated"},
				{"ProductId", platformProductId}
			});

			// This flag lets the billing-not-supported handler tell whether a purchase was under
			// way.
			_inAppProductPurchaseInitiated = true;
			StoreInventory.BuyItem(platformProductId);
		}

		public string GetPlatformProductId(IIapProduct iapProduct) {

			// Returns the Google Play id for every product. checkAndProcessPurchasesToRestore also
			// matches queued purchases to packs through this method.
			string currentPlatformProductId = iapProduct.GooglePlayProductId;

			return currentPlatformProductId;
		}

		public decimal GetGoldSilverConversionRate() {

			// Uses the pack with the fewest silver credits as the reference: 500 silver for 5 gold
			// gives a rate of 100. FindAll returns a new list, so sorting leaves the manifest's
			// order unchanged. At least one silver pack with a nonzero gold price is required, or
			// indexing or the division throws.
			var silverCreditsPacks = _rootModel.StoreManifest.CreditsPacks.FindAll(x => x.SilverCreditsGiven > 0);

			silverCreditsPacks.Sort((a, b) => {
				return a.SilverCreditsGiven.CompareTo(b.SilverCreditsGiven);
			});

			var referencePack = silverCreditsPacks[0];

			return (decimal)referencePack.SilverCreditsGiven / referencePack.GoldCreditsPrice;
		}

		public void RequestGoldToSilverCreditsConversion(int goldCredits, Action success, Action fail) {

			// On a reply, res.C is copied into Credits and res.GC into GoldCredits before success
			// runs. fail is handed to Expect as its second callback.
			_persistentReceiver.Expect<UpdatedCreditsResponse>("sto:cgsr", (res) => {

				_rootModel.Account.Credits = res.C;
				_rootModel.Account.GoldCredits = res.GC;

				success();

			}, fail);
			
			_socket.Send("sto:cgs", goldCredits);
		}

		public class OpenStoreRequestMessage {
			
			public OpenStoreRequestMessage() {}

			public bool UseGETForManifest { get; set; }
			public int CurrentManifestVersion { get; set; }
		}

		public class BallPurchaseDoneMessage {
			public BallPurchaseDoneMessage() {}

			public int BallId { get; set; }
			public int CreditsLeft { get; set; }
		}

		/// <summary>
		/// Serialized both as the socket payload and, as a list, into prefs, so changing its
		/// properties affects queues that are already persisted.
		/// </summary>
		public class PurchaseRequestMessage {
			public PurchaseRequestMessage() {}

			public string ProductId { get; set; }
			public int CentsPaid { get; set; }
			public string CurrencyCode { get; set; }
			public string Receipt { get; set; }
			public int ClientPurchaseId { get; set; }
		}

		public class CreditsPackPurchaseReponse {
			public CreditsPackPurchaseReponse() {}

			public int Status { get; set; }
			public int ClientPurchaseId { get; set; }
			public int CreditsGiven { get; set; }
			public int NewCredits { get; set; }
			public int GoldCreditsGiven { get; set; }
			public int NewGoldCredits { get; set; }
		}

		public class IOSPurchaseRequestMessage : PurchaseRequestMessage {
			public IOSPurchaseRequestMessage() : base() {}
		}

		public class BallContainerPurchaseDoneMessage {
			public BallContainerPurchaseDoneMessage() {}

			public int BallContainerId { get; set; }
			public int NewCapacity { get; set; }
			public int CreditsLeft { get; set; }
		}

		class BallIdMessage {
			public BallIdMessage() {}

			public int BallId { get; set; }
		}

		public class InsufficientFundsMessage {
			public InsufficientFundsMessage() {}

			public int CreditsNeeded { get; set; }
		}

		public class CourseUnlockReponse {
			public CourseUnlockReponse() {}

			public bool Unlocked { get; set; }
			public string Message { get; set; }
			public List<int> UpdatedUserCourses { get; set; }
			public int UpdatedGoldCredits { get; set; }
		}

		class UpdatedCreditsResponse {
			public UpdatedCreditsResponse() {}

			public int C { get; set; }
			public int GC { get; set; }
		}

		APISocket.APISocketMessageReceiver _persistentReceiver;
		/// <summary>
		/// Raising this value makes the constructor discard any persisted manifest saved under a
		/// lower schema version.
		/// </summary>
		int _currentManifestSchemaVersion = 3;

		RootModel _rootModel;
		APISocket _socket;
		Talletra.Logging.ILogger _log;

		public Talletra.SceneEvent OnStoreManifestUpdated = new Talletra.SceneEvent(persistent:true);
		public event Action OnStoreManifestUpdatedPersistent = () => {};
		public Talletra.SceneEvent OnProductsListLiveDataUpdated = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent<LiveProductData> OnSingleProductLivaDataUpdated = new Talletra.SceneEvent<LiveProductData>(persistent:true);

		public Talletra.SceneEvent OnItemNotAvailableForPurchase = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent OnBallOutOfStock = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent OnBallCapacityReached = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent<int> OnBallAlreadyOwned = new Talletra.SceneEvent<int>(persistent: true);
		public Talletra.SceneEvent<BallPurchaseDoneMessage> OnBallPurchaseDone = new Talletra.SceneEvent<BallPurchaseDoneMessage>(persistent:true);
		public Talletra.SceneEvent OnPurchaseDone = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent<BallContainerPurchaseDoneMessage> OnBallContainerPurchaseDone = new Talletra.SceneEvent<BallContainerPurchaseDoneMessage>(persistent:true);
		public Talletra.SceneEvent<InsufficientFundsMessage> OnInsufficientSilverCreditsForItemPurchase = new Talletra.SceneEvent<InsufficientFundsMessage>(persistent:true);

		string _persistedManifestPrefKey;
		string _persistedManifestSchemaVersionPrefKey;

		/// <summary>
		/// These are field initializers, so the values are already set when the constructor body
		/// runs.
		/// </summary>
		string _persistedPendingPurchasesPrefKey = "PendingIapPurchases";
		string _nextClientPurchaseIdPrefKey = "NextIapClientPurchaseId";

		Preferences _prefs;
		List<PurchaseRequestMessage> _pendingIapPurchases;
		bool _isWaitingForIapPurchaseResponse;
		bool _waitingForUserToClosePurchaseRestoreMessage;

		/// <summary>
		/// The listener must call the Action; until it does,
		/// _waitingForUserToClosePurchaseRestoreMessage stays true and no further restore is sent.
		/// </summary>
		public Talletra.SceneEvent<CreditsPackProduct, Action> OnAboutToRestorePurchase = new Talletra.SceneEvent<CreditsPackProduct, Action>(persistent:false);

		/// <summary>
		/// Listeners must call the Action to raise OnCreditPurchaseDoneAndNotifiedToUser and
		/// continue with queued restores.
		/// </summary>
		public Talletra.SceneEvent<CreditsPackPurchaseReponse, Action> OnCreditsPurchaseDone = new Talletra.SceneEvent<CreditsPackPurchaseReponse, Action>(persistent:true);

		public Talletra.SceneEvent OnCreditPurchaseDoneAndNotifiedToUser = new Talletra.SceneEvent(persistent:true);

		APIAccessor _api;
		bool _openStoreAlreadyCalled;
		bool _inAppProductPurchaseInitiated;
		int _socketIdOfPreviousOpenStoreCall;
		APISocket.APISocketMessageReceiver _sendOpenStoreSocketReceiver;

		public Talletra.SceneEvent OnInAppPurchaseCanceled = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent OnInAppPurchaseDoneOnStore = new Talletra.SceneEvent(persistent:true);

		bool _billingIsSupported = true;

		/// <summary>
		/// The Action restarts the restore check, so listeners must call it for the rest of the
		/// queue to be processed.
		/// </summary>
		public Talletra.SceneEvent<Action> OnInvalidIapPurchase = new Talletra.SceneEvent<Action>(persistent:true);

		public Talletra.SceneEvent OnIapPurchaseProcessingTimeout = new Talletra.SceneEvent(persistent:false);
		public Talletra.SceneEvent<CourseUnlockReponse> OnCourseUnlockResponseReceived = new Talletra.SceneEvent<CourseUnlockReponse>(persistent:true);
		public Talletra.SceneEvent OnCourseUnlockRequestSent = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent OnCourseUnlockResponseTimeout = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent OnGoldPricedCreditsPackResponseTimeout = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent OnInsufficientFundsForCourseUnlock = new Talletra.SceneEvent(persistent:true);
		public Talletra.SceneEvent<CreditsPackProduct> OnInsufficientGoldCreditsForCreditsPurchase = new Talletra.SceneEvent<CreditsPackProduct>(persistent:true);
		public Talletra.SceneEvent<bool> ServerUnavailableOnCourseUnlock = new Talletra.SceneEvent<bool>(persistent:true);
		public Talletra.SceneEvent NotLoggedInOnCourseUnlock = new Talletra.SceneEvent(persistent:true);

		/// <summary>
		/// UnlockCourse compares this value against GoldCredits before sending a request.
		/// </summary>
		public const int CourseUnlockPrice = 10;

		/// <summary>
		/// Reply status values. The handlers branch on codes 1 and 3, and every other value takes
		/// the success path.
		/// </summary>
		const int VALID_PURCHASE_STATUS_CODE = 0;
		const int PURCHASE_INVALID_STATUS_CODE = 1;
		const int PURCHASE_ALREADY_PROCESSED_STATUS_CODE = 2;
		const int INSUFFICIENT_GOLD_CREDITS_STATUS_CODE = 3;
	}
}
