/*
 * Shows a modal offering to unlock a locked course for gold credits and reacts to the shop
 * controller's unlock events. Init must run first: it sets the price label, hides the view and
 * subscribes to events for request sent, timeout, insufficient funds, response, server unavailable
 * and not logged in. Show records the course and registers the view with the back-button manager;
 * UnlockCurrentCourse sends the request. A waiting alert opened when the request goes out is
 * closed on timeout, on insufficient funds or on a response.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
	public class CourseUnlockView : MonoBehaviour
	{
		public Text Message;
		public Text UnlockPriceLabel;

		public QuickGoldCreditsPurchaseView QuickGoldCreditsPurchaseView;
		public StartupView StartupView;

		private ShopController _shopController;
		/// <summary>
		/// Holds the waiting alert between the request being sent and its outcome; null when no
		/// alert is open.
		/// </summary>
		private Alert _currentRequestWaitResponseAlert;

		private BackButtonManager _backButtonManager;

		/// <summary>
		/// Set by Show and cleared by Close; UnlockCurrentCourse needs it to be non-null.
		/// </summary>
		private Model.Course _courseToUnlock = null;

		public void Init(ShopController shopController, BackButtonManager backButtonManager)
		{
			_shopController = shopController;
			_backButtonManager = backButtonManager;

			// The displayed price is the course unlock price, here and in the Show message.
			UnlockPriceLabel.text = ShopController.CourseUnlockPrice.ToString();

			gameObject.SetActive(false);

			// Add callbacks
			_shopController.OnCourseUnlockRequestSent.Subscribe(() => {
				_currentRequestWaitResponseAlert = Alert.Wait(Translation.Get("COMMON_TITLE_WAITING_FOR_SERVER"), Translation.Get("PROCESSING_PURCHASE_MESSAGE"));
			});

			_shopController.OnCourseUnlockResponseTimeout.Subscribe(() => {
				closeCurrentWaitResponseAlert();
				
				Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("ALERT_MESSAGE_RESPONSE_TIMEOUT"));
			});

			_shopController.OnInsufficientFundsForCourseUnlock.Subscribe(() => {
				onInsufficientFunds();
			});

			_shopController.OnCourseUnlockResponseReceived.Subscribe((ShopController.CourseUnlockReponse res) => {
				closeCurrentWaitResponseAlert();
				
				// Success is reported only while a course is still pending; a response arriving
				// after Close produces no message.
				if(res.Unlocked && _courseToUnlock != null) {
					Alert.Info(Translation.Get("PURCHASE_CONGRATULATIONS_TITLE"), Translation.Get("COURSE_UNLOCK_PURCHASE_SUCCESSFUL", Translation.Get(_courseToUnlock.TranslationKey)));
					Close();
				}
			});

			_shopController.ServerUnavailableOnCourseUnlock.Subscribe( (bool isServerVersionIncompatible) => {
				string message;

				if (isServerVersionIncompatible)
					message = Translation.Get("ALERT_MESSAGE_UPDATE_REQUIRED_FOR_ONLINE");
				else
					message = Translation.Get("ALERT_MESSAGE_SERVER_UNAVAILABLE");
					
				Alert.Info(Translation.Get("ALERT_TITLE_SERVER_UNAVAILABLE"), message);
			});

			_shopController.NotLoggedInOnCourseUnlock.Subscribe(() => {
				string message = Translation.Get("ALERT_MESSAGE_MUST_BE_LOGGED_IN_TO_UNLOCK_COURSES");

				if(StartupView != null) {
					StartupView.ShowNotLoggedInMessage(
						message,
						() => {
							// Only hides the view, so the pending course is kept.
							gameObject.SetActive(false);
						}
					);
				} else {
					Alert.Info(Translation.Get("ALERT_TITLE_NOT_LOGGED_IN"), message);
				}
			});
		}

		private void onInsufficientFunds()
		{
			// Hides the view without calling Close, so _courseToUnlock survives and the purchase
			// view's callback can retry the same unlock.
			gameObject.SetActive(false);

			QuickGoldCreditsPurchaseView.Show(Translation.Get("NOT_ENOUGH_GOLD_CREDITS_COURSE_UNLOCK"), () => {
				UnlockCurrentCourse();
			});

			_backButtonManager.AddNewlyOpenedForegroundWindow(QuickGoldCreditsPurchaseView.gameObject, () => {
				QuickGoldCreditsPurchaseView.Close();
				return true;
			});

			closeCurrentWaitResponseAlert();
		}

		public void Show(Model.Course previousCourse, Model.Course courseToUnlock)
		{
			_courseToUnlock = courseToUnlock;

			Message.text = Translation.Get(
				"CLICKED_ON_LOCKED_COURSE", 
				Translation.Get(previousCourse.TranslationKey), 
				ShopController.CourseUnlockPrice
			);

			gameObject.SetActive(true);
			_backButtonManager.AddNewlyOpenedForegroundWindow(gameObject, () => {
				Close();
				return true;
			});
		}

		public void Close()
		{
			_courseToUnlock = null;
			gameObject.SetActive(false);
		}

		public void UnlockCurrentCourse()
		{
			_shopController.UnlockCourse(_courseToUnlock.Id);
		}

		private void closeCurrentWaitResponseAlert()
		{
			if (_currentRequestWaitResponseAlert != null)
			{
				_currentRequestWaitResponseAlert.Close();
				_currentRequestWaitResponseAlert = null;
			}

		}
	}
}
