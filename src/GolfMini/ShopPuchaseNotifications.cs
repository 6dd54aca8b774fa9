/*
 * Turns shop purchase requests and ShopController outcome events into alerts and purchase calls.
 * The constructor subscribes handlers to ShopController events. OnBuyButtonClick checks the
 * connection, ball ownership, capacity and funds, then asks for confirmation and calls the
 * matching ShopController buy method. One wait-alert field is shared: it is opened before a
 * request and closed by the outcome handlers before they show a result. A restore flag is set when
 * a pending store purchase is about to be restored. It is cleared, and PurchaseRestoreProcessDone
 * is raised, when a credits purchase, cancel, store timeout or invalid purchase is finished.
 */
using System;
using GolfMini.Model;
using Talletra.Logging;
using System.Linq;

namespace GolfMini
{
	public class ShopPuchaseNotifications
	{
		private ShopController _shopController;
		private bool _isPurchaseRestoreInProgress;
		/// <summary>
		/// The single open wait alert, if any. Every outcome handler closes it through
		/// closeCurrentPurchaseProcessingWaitAlert before showing its own alert.
		/// </summary>
		private Alert _currentPurchaseProcessingWaitAlert;
		private RootModel _rootModel;
		/// <summary>
		/// May be null when the notifications run outside the shop scene. The code then falls back
		/// to a scene switch, or leaves the capacity alert's Yes without an action.
		/// </summary>
		private ShopView _shopView;
		private APISocket _socket;
		private FeatureSwitches _featureSwitches;
		private SceneSwitcher _sceneSwitcher;

		/// <summary>
		/// Product of the latest buy click, set before any check. It is null for a product that is
		/// not silver-priced. The insufficient-funds path reads it to show the price and to retry
		/// the same purchase.
		/// </summary>
		private ISilverPricedProduct _currentSilverProductPurchase;

		/// <summary>
		/// Starts with an empty handler so the event can be raised without a null check.
		/// </summary>
		public event Action PurchaseRestoreProcessDone = () => {};

		public ShopPuchaseNotifications(ShopController shopController, RootModel rootModel, 
			APISocket socket, FeatureSwitches featureSwitches, SceneSwitcher sceneSwitcher,
			ShopView shopView = null)
		{
			_shopController = shopController;
			_rootModel = rootModel;
			_shopView = shopView;
			_socket = socket;
			_featureSwitches = featureSwitches;
			_sceneSwitcher = sceneSwitcher;

			// Subscribing in the constructor means each instance adds its own handlers to the
			// controller's events.
			subscribeShopControllerAlerts();
			setupIAPPuchaseNotifications();
		}

		public bool IsPurchaseRestoreInProgress
		{
			get{return _isPurchaseRestoreInProgress;}
		}

		/// <summary>
		/// Shows the shortfall and offers a way out. It offers a gold-to-silver conversion when
		/// gold covers the gap, and otherwise a route to the credit packs. cancelCallback is passed
		/// as the No/close action.
		/// </summary>
		public void ShowInsufficientFundsUI(string message, int silverCreditsItemPrice, Action goldCreditsConvertedCallback, Action cancelCallback = null)
		{
			// With the shop feature switched off, only an informational alert is shown, with no
			// purchase route.
			if (_featureSwitches.Shop.Value)
			{
				var goldToSilverCreditsConversionRate = _shopController.GetGoldSilverConversionRate();
				// Only the shortfall is converted. Example: price 500, 200 silver held, rate 100,
				// so 300 silver is needed and 3 gold is needed. The message then quotes 3 gold
				// credits for 300 silver.
				var silverCreditsNeeded = silverCreditsItemPrice - _rootModel.Account.Credits;
				var goldCreditsNeeded = (int)System.Math.Ceiling(silverCreditsNeeded / goldToSilverCreditsConversionRate);

				Action yesCallback = null;
				// The conversion is offered only when the current gold balance reaches the
				// computed gold amount.
				if (_rootModel.Account.GoldCredits >= goldCreditsNeeded)
				{
		            message = message + " " + Translation.Get("USE_GOLD_CREDITS_FOR_PURCHASE", 
		                Translation.GetSingularPlural(goldCreditsNeeded, "ONE_GOLD_CREDIT", "SEVERAL_GOLD_CREDITS_PLURAL"),
		                goldCreditsNeeded * goldToSilverCreditsConversionRate);
		            yesCallback = () => 
		            {
		                showProcessingPurchaseWaitAlert();

		                // On success the wait alert closes and goldCreditsConvertedCallback runs,
		                // which for item purchases retries the buy. On failure a timeout alert is
		                // shown, and cancelCallback runs when it is dismissed.
		                _shopController.RequestGoldToSilverCreditsConversion(goldCreditsNeeded, 
		                    () => 
		                    {
		                        closeCurrentPurchaseProcessingWaitAlert();
		                        goldCreditsConvertedCallback();
		                    },
		                    () => 
		                    {
		                        closeCurrentPurchaseProcessingWaitAlert();
		                        Alert.Info(Translation.Get("SORRY_TITLE"),
		                            Translation.Get("ALERT_MESSAGE_RESPONSE_TIMEOUT"), 
		                            cancelCallback, null);
		                    });
		            };
				}
				else
				{
		            message = message + " " + Translation.Get("BUY_ADDITIONAL_CREDITS_QUESTION");
		            yesCallback = () => 
		            {
		                // Inside the shop the credits department opens directly. Elsewhere the
		                // scene switches to "shop" with the nav string "creditpacks", which
		                // ShopView reads when its loading view is ready.
		                if (_shopView != null)
		                {
		                    _shopView.OpenCreditsPacksDepartment();
		                }
		                else
		                {
		                    _sceneSwitcher.Switch("shop", "creditpacks");
		                }
		            };
				}

				Alert.YesNo(Translation.Get("ALERT_INSUFFICIENT_FUNDS_TITLE"),
		            message,
		            yesCallback, 
		            null,
		            cancelCallback);
			}
			else
			{
				Alert.Info(Translation.Get("ALERT_INSUFFICIENT_FUNDS_TITLE"),
		            message,
		            cancelCallback, null);
			}
		}

		/// <summary>
		/// Every check runs only while the socket is open. Each failed check shows its alert and
		/// returns before any purchase call.
		/// </summary>
		public void OnBuyButtonClick(IProduct product)
		{
			executeIfConnected(() => 
			{
				var silverPriced = product as ISilverPricedProduct;
				var ball = product as BallProduct;
				var creditsPackProduct = product as CreditsPackProduct;

				_currentSilverProductPurchase = silverPriced;

				// Ownership is checked before capacity, so an owned ball reports "already owned"
				// even when the bag is full.
				if (ball != null && _rootModel.Account.Balls.Contains(product.Id))
				{
					showBallAlreadyOwnedMessage(product.Id);
					return;				
				}

				// Example: 10 balls owned with capacity 10 shows the capacity alert. The else-if
				// below is reached only when this check passes, so funds are checked for every
				// silver-priced product that got this far.
				if (ball != null && _rootModel.Account.Balls.Count >= _rootModel.Account.BallCapacity)
				{
					showBallCapacityReachedAlert();
					return;
				}
	            else if (silverPriced != null && _rootModel.Account.Credits < silverPriced.SilverCreditsPrice)
	            {
	                showInsufficientSilverCreditsAlert();
	                return;
	            }

	            if (ball != null)
	            {
	                startPurchaseAfterConfirmation(ball, () => 
	                {
	                    _shopController.BuyBall(product.Id);
	                });
	            }
	            else if (creditsPackProduct != null)
	            {
	            	// A positive gold price means the pack is bought with gold credits. Otherwise
	            	// it is a platform store purchase.
	            	if (creditsPackProduct.GoldCreditsPrice > 0)
	            	{
						// The local gold balance is checked first. The server can still reject the
						// purchase through OnInsufficientGoldCreditsForCreditsPurchase.
						if (_rootModel.Account.GoldCredits >= creditsPackProduct.GoldCreditsPrice)
						{
			                var title = Translation.Get("PURCHASE_CONFIRMATION_TITLE");
			                var message = Translation.Get("SILVER_CREDITS_PURCHASE_CONFIRMATION_MESSAGE",
			                    creditsPackProduct.GoldCreditsPrice,
			                    creditsPackProduct.SilverCreditsGiven);
			                var ok = Translation.Get("BUY");
			                Alert.OkCancel(title, message, () => 
			                {
		                        showProcessingPurchaseWaitAlert();
		                        _shopController.BuyGoldPricedCreditsPack(creditsPackProduct);
			                }, ok);
						}
						else
						{
							// Closes any wait alert still open before the not-enough-gold message
							// is shown.
							closeCurrentPurchaseProcessingWaitAlert();
							onInsufficientGoldCreditsForCreditsPurchase(creditsPackProduct);
						}
	            	}
	            	else
	            	{
		                var message = Translation.Get("INITIATING_IN_APP_PURCHASE_PLAYSTORE");
		                // The store purchase opens its wait alert here rather than through
		                // showProcessingPurchaseWaitAlert. The reference is stored so the later
		                // store events can close it.
		                _currentPurchaseProcessingWaitAlert = Alert.Wait(Translation.Get("COMMON_PLEASE_WAIT"), message);
		                _shopController.BuyInAppProduct(creditsPackProduct);
	            	}
	            }
	            else if (product is BallContainerProduct)
	            {
	                // BallContainerProduct converts implicitly to ISilverPricedProduct here, so
	                // containers also went through the silver funds check above.
	                startPurchaseAfterConfirmation((BallContainerProduct)product, () => 
	                {
	                    _shopController.BuyBallContainer(product.Id);
	                });
	            }
	        });
		}

		/// <summary>
		/// Handles credits-pack and store purchase outcomes. Most of these handlers end the restore
		/// state once the user has dismissed their alert.
		/// </summary>
		private void setupIAPPuchaseNotifications()
		{
	        _shopController.OnCreditsPurchaseDone.Subscribe((data, alertCloseCallback) => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            var confirmationMessage = "";
	            // A pack that gives gold is reported as a gold pack. Otherwise the silver amounts
	            // given and the new balance are shown.
	            if (data.GoldCreditsGiven > 0)
	            {
		            confirmationMessage = Translation.Get("GOLD_CREDITS_PACK_PURCHASE_CONFIRMATION_MESSAGE", data.GoldCreditsGiven, data.NewGoldCredits);
	            }
	            else
	            {
		            confirmationMessage = Translation.Get("CREDITS_PACK_PURCHASE_CONFIRMATION_MESSAGE", data.CreditsGiven, data.NewCredits);
	            }
	            Alert.Info(Translation.Get("PURCHASE_CONFIRMATION_TITLE"), confirmationMessage, 
	                () => 
	                {
	                    // The controller's close callback runs before the restore flag is cleared
	                    // and PurchaseRestoreProcessDone is raised. The event is raised even when
	                    // no restore was in progress.
	                    alertCloseCallback();
	                    handlePurchaseRestoreProgressFinished();
	                }, null);
	        });

	        _shopController.OnAboutToRestorePurchase.Subscribe((product, callback) => 
	        {
	            // The flag stays true until a completion, cancel, timeout or invalid-purchase
	            // handler calls handlePurchaseRestoreProgressFinished.
	            _isPurchaseRestoreInProgress = true;

	            closeCurrentPurchaseProcessingWaitAlert();

	            var creditAmount = 0;
	            // Shows the silver amount when the pack gives silver, otherwise the gold amount.
	            if (product.SilverCreditsGiven > 0)
	            {
	            	creditAmount = product.SilverCreditsGiven;
	            }
	            else
	            {
	            	creditAmount = product.GoldCreditsGiven;
	            }

	            Alert.Info(Translation.Get("SHOP"), Translation.Get("ABOUT_TO_RESTORE_PENDING_PURCHASE", creditAmount),
	                () =>
	                {
	                    // The controller's restore continues only after the user dismisses the
	                    // notice, with a processing wait alert already shown.
	                    showProcessingPurchaseWaitAlert();
	                    callback();
	                },
	                null);
	        });

	        _shopController.OnInAppPurchaseCanceled.Subscribe(() => 
	        {
	            // Unlike the timeout and invalid cases, a cancel ends the restore immediately,
	            // without waiting for an alert.
	            handlePurchaseRestoreProgressFinished();

	            closeCurrentPurchaseProcessingWaitAlert();
	        });

	        _shopController.OnIapPurchaseProcessingTimeout.Subscribe(() => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();
	            Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("PROCESSING_PURCHASE_COM_BROKEN"), () => 
	            {
	                handlePurchaseRestoreProgressFinished();
	            }, null);
	        });


	        _shopController.OnInvalidIapPurchase.Subscribe(alertCloseCallback => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();
	            Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("PURCHASE_VALIDATION_ERROR"),
	                () =>
	                {
	                    alertCloseCallback();
	                    handlePurchaseRestoreProgressFinished();
	                }, null);
	        });

	        _shopController.OnInsufficientGoldCreditsForCreditsPurchase.Subscribe(creditsPack => 
	        {
		        closeCurrentPurchaseProcessingWaitAlert();
	        	onInsufficientGoldCreditsForCreditsPurchase(creditsPack);
	        });

	        // Only closes the wait alert and informs the user. The restore flag is left untouched.
	        _shopController.OnGoldPricedCreditsPackResponseTimeout.Subscribe(() => 
	        {
		        closeCurrentPurchaseProcessingWaitAlert();
		        Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("ALERT_MESSAGE_RESPONSE_TIMEOUT"));
	        });
		}

		/// <summary>
		/// Quotes the pack's gold price next to the player's current gold balance.
		/// </summary>
		private void onInsufficientGoldCreditsForCreditsPurchase(CreditsPackProduct creditsPack)
		{
	        Alert.Info(Translation.Get("SORRY_TITLE"),
	            Translation.Get("NOT_ENOUGH_GOLD_CREDITS_FOR_SILVER_CREDITS_PACK", 
                    creditsPack.GoldCreditsPrice, 
                    _rootModel.Account.GoldCredits), 
	            null, null); 
		}

		/// <summary>
		/// Replaces the stored reference without closing an earlier alert. Callers that may already
		/// have one open close it first, as the on-store handler does.
		/// </summary>
		private void showProcessingPurchaseWaitAlert()
		{
            _currentPurchaseProcessingWaitAlert = Alert.Wait(Translation.Get("COMMON_TITLE_WAITING_FOR_SERVER"), Translation.Get("PROCESSING_PURCHASE_MESSAGE"));			
		}

		private void handlePurchaseRestoreProgressFinished()
		{
			_isPurchaseRestoreInProgress = false;
			PurchaseRestoreProcessDone();
		}

		/// <summary>
		/// Handles item-purchase outcomes from the controller. Each handler closes the wait alert
		/// before showing its result.
		/// </summary>
		private void subscribeShopControllerAlerts()
		{
	        _shopController.OnBallPurchaseDone.Subscribe(data => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            Alert.Info(Translation.Get("PURCHASE_CONGRATULATIONS_TITLE"), 
	                Translation.Get("BALL_PURCHASE_CONFIRMATION", 
	                	_rootModel.StoreManifest.Balls.Find(x => x.Id == data.BallId).Name));
	        });

	        _shopController.OnInAppPurchaseDoneOnStore.Subscribe(() => 
	        {
	        	// The store step is complete, so the store wait alert is swapped for the
	        	// server-processing one.
	        	closeCurrentPurchaseProcessingWaitAlert();
	        	showProcessingPurchaseWaitAlert();
	        });

	        _shopController.OnBallContainerPurchaseDone.Subscribe(data => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            Alert.Info(Translation.Get("PURCHASE_CONGRATULATIONS_TITLE"), 
	                Translation.Get("BALL_CONTAINER_PURCHASE_CONFIRMATION", data.NewCapacity));
	        });

	        _shopController.OnItemNotAvailableForPurchase.Subscribe(() => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("ITEM_NOT_AVAILABLE_FOR_PURCHASE"));
	        });

	        _shopController.OnBallOutOfStock.Subscribe(() => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("BALL_OUT_OF_STOCK"));
	        }); 

	        _shopController.OnBallCapacityReached.Subscribe(() => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            showBallCapacityReachedAlert();
	        });

	        // The response data is not read. The alert uses the product remembered from the last
	        // buy click.
	        _shopController.OnInsufficientSilverCreditsForItemPurchase.Subscribe(data => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            showInsufficientSilverCreditsAlert();
	        });

	        _shopController.OnBallAlreadyOwned.Subscribe(ballId => 
	        {
	            closeCurrentPurchaseProcessingWaitAlert();

	            showBallAlreadyOwnedMessage(ballId);
	        });
		}

        private void closeCurrentPurchaseProcessingWaitAlert()
        {
            // Clearing the reference after closing makes repeated calls do nothing.
            if (_currentPurchaseProcessingWaitAlert != null)
            {
                _currentPurchaseProcessingWaitAlert.Close();
                _currentPurchaseProcessingWaitAlert = null;
            }
        }

        /// <summary>
        /// Shows the product name and silver price. Only on OK does it show the processing wait
        /// alert and run purchaseAction, so the outcome handlers have an alert to close.
        /// </summary>
        private void startPurchaseAfterConfirmation(ISilverPricedProduct product, Action purchaseAction)
        {
            string title = Translation.Get("PURCHASE_CONFIRMATION_TITLE");
            string message = Translation.Get("PURCHASE_ASK_CONFIRMATION_MESSAGE", product.Name, product.SilverCreditsPrice);
            string ok = Translation.Get("BUY");

            Alert.OkCancel(title, message, () =>
            {
                showProcessingPurchaseWaitAlert();

                purchaseAction();
            }, ok);            
        }

        private void showBallCapacityReachedAlert()
        {
            // Without a ShopView, Yes just dismisses the alert.
            Alert.YesNo(Translation.Get("NO_CAPACITY_FOR_BALL_PURCHASE_TITLE"), Translation.Get("NO_CAPACITY_FOR_BALL_PURCHASE"), () =>
            {
                if (_shopView != null)
                {
                    _shopView.OpenBagsDepartment();
                }
            });            
        }

        private void showBallAlreadyOwnedMessage(int ballId)
		{
            Alert.Info(Translation.Get("SORRY_TITLE"), 
                Translation.Get("BALL_ALREADY_OWNED_MESSAGE", 
                	_rootModel.StoreManifest.Balls.Find(x => x.Id == ballId).Name));
		}

		private void showInsufficientSilverCreditsAlert()
		{
            // After a successful gold conversion the same product is passed back to
            // OnBuyButtonClick, so all checks rerun with the new balance.
            ShowInsufficientFundsUI(Translation.Get("INSUFFICIENT_CREDITS_FOR_ITEM_PURCHASE"), 
            	_currentSilverProductPurchase.SilverCreditsPrice,
            	() => OnBuyButtonClick(_currentSilverProductPurchase));
		}

        /// <summary>
        /// Runs the action only when the socket reports open. Otherwise the server-unavailable
        /// alert is shown and the action is dropped.
        /// </summary>
        private void executeIfConnected(Action action)
        {
            if (!_socket.IsOpen)
            {
                Alert.Info(Translation.Get("ALERT_TITLE_SERVER_UNAVAILABLE"),
                    Translation.Get("ALERT_MESSAGE_SERVER_UNAVAILABLE"), null, null);
            }
            else
            {
                action();
            }
        }		
	}
}
