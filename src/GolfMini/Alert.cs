/*
 * Builds modal alert panels. Info, OkCancel, YesNo and Wait all go through openAlert. openAlert
 * either clones the first child of every container tagged "alert container override", or adds the
 * AlertPanel prefab under the "main canvas". Each spawned object is recorded so Close can destroy
 * it. When the user may close the alert, a missing button text selects tap-anywhere closing and
 * two texts select OK/Cancel buttons. Every new alert is announced through NewAlertOpened.
 */
using System;
using UnityEngine;
using Object=UnityEngine.Object;
using UnityEngine.UI;
using System.Collections.Generic;

namespace GolfMini {
	public class Alert {
		/// <summary>
		/// Raised with each alert once its panel is fully set up, at the end of openAlert.
		/// </summary>
		public static Talletra.SceneEvent<Alert> NewAlertOpened  = new Talletra.SceneEvent<Alert>(true);
		
		public GameObject AlertPanel{
			get { return _alertPanel; }
		}
		
		private GameObject _alertPanel;
		private AlertBehaviour _alertControls;
		
		private Action _okCallback;
		private Action _cancelCallback;
		private bool _userCanClose;
		/// <summary>
		/// Set only by Info. It lets CloseWithBackButton run the OK callback when no cancel
		/// callback exists.
		/// </summary>
		private bool _isSingleOutcomeAlert;
		
		private List<GameObject> _gameObjectsToDestroyOnClose = new List<GameObject>();
		
		public static Alert Info(string title, string message = null, Action okCallback = null, string tapAnywhereText=null){
			Alert alert = openAlert(title, message, okCallback, null, null, null, false, true, tapAnywhereText);
			alert._isSingleOutcomeAlert = true;
			return alert;
		}
		
		public static Alert OkCancel(string title, string message, Action okCallback, string okButtonText = null, Action cancelCallback = null, string cancelButtonText = null){
			if(okButtonText==null)
				okButtonText = Translation.Get("COMMON_OK");
			
			if(cancelButtonText == null)
				cancelButtonText = Translation.Get("COMMON_CANCEL");
			
			return openAlert(title, message, okCallback, okButtonText, cancelCallback, cancelButtonText, false, true, null);
		}
		
		public static Alert YesNo(string title, string message, Action okCallback, string okButtonText = null, Action cancelCallback = null, string cancelButtonText = null){
			if(okButtonText==null)
				okButtonText = Translation.Get("COMMON_YES");
			
			if(cancelButtonText == null)
				cancelButtonText = Translation.Get("COMMON_NO");
			
			return openAlert(title, message, okCallback, okButtonText, cancelCallback, cancelButtonText, false, true, null);
		}
		
		/// <summary>
		/// Wait passes the close callback as the OK callback and turns on the progress wheel. When
		/// userCanClose is false, no close control is wired, and closeAndCallOkCallback would do
		/// nothing anyway.
		/// </summary>
		public static Alert Wait(string title, string message, bool userCanClose=false, Action closeCallback = null){
			return openAlert(title, message, closeCallback, null, null, null, true, userCanClose);
		}
		
		private static Alert openAlert(string title, string message=null, Action okCallback=null, string okButtonText = null, 
			Action cancelCallback = null, string cancelButtonText = null, bool isWaitAlert = false, bool userCanClose = true
			,string tapAnywhereText = null){
			Alert alert = new Alert();
			// True when either button text is null. Info and Wait pass no texts, while OkCancel
			// and YesNo fill in translated defaults, so only those two get buttons.
			bool showTapToClose = okButtonText == null || cancelButtonText == null;
			alert._okCallback = okCallback;
			alert._cancelCallback = cancelCallback;
			alert._userCanClose = userCanClose;
			
			// Closes the alert and then runs the OK callback, but only if the user may close it.
			// Tap-anywhere, OK and the override buttons all share this closure.
			Action closeAndCallOkCallback = () => {
				if(userCanClose){
					alert.Close();
					
					if(okCallback != null)
						okCallback();
				}
			};
			
			// In the override path, the clone tagged "alert panel override" becomes the panel.
			// Every other clone that has a Button closes the alert on click.
			GameObject[] alertContainers = GameObject.FindGameObjectsWithTag("alert container override");
			if(alertContainers.Length > 0){
				foreach(GameObject container in alertContainers){
					GameObject alertToAdd = (GameObject)GameObject.Instantiate(container.transform.GetChild(0).gameObject);
					alert._gameObjectsToDestroyOnClose.Add(alertToAdd);
					alertToAdd.SetActive(true);
					container.AddUIChild(alertToAdd);
					
					if(alertToAdd.tag == "alert panel override"){
						alert._alertPanel = alertToAdd;
					}else{
						//This is a button. Add Listener:
						
						Button button = alertToAdd.GetComponent<Button>();
						if(button != null)
							button.onClick.AddListener(() => {closeAndCallOkCallback();});
					}
					// Repositions the container itself, not the clone, among its siblings.
					setAlertContainerSiblingIndex(container.transform);
				}
			}else{
				GameObject alertContainer = GameObject.FindWithTag("main canvas");
				alert._alertPanel = alertContainer.AddChildUIPrefab("game-ui/AlertPanel");
				alert._alertPanel.SetActive(true);
				alert._gameObjectsToDestroyOnClose.Add(alert._alertPanel);

				setAlertContainerSiblingIndex(alert._alertPanel.transform);
			}
			
			alert._alertControls = alert._alertPanel.GetComponent<AlertBehaviour>();
			alert._alertControls.Title.SetText(title);
			if(!String.IsNullOrEmpty(message)){
				alert._alertControls.Message.SetText(message);
			}else{
				// An empty or null message hides the message's grandparent, so no empty box
				// remains.
				alert._alertControls.Message.transform.parent.parent.gameObject.SetActive(false);
			}
			
			alert._alertControls.OkCancelButtonsContainer.SetActive(false);
			alert._alertControls.ProgressWheel.SetActive(false);
			alert._alertControls.TapAnywhere.SetActive(false);
			
			// When userCanClose is false, neither tap-anywhere nor the buttons are shown or wired.
			if(userCanClose){
				if(showTapToClose){
					alert._alertControls.TapAnywhere.SetActive(true);
					Text tapAnywhereField = alert._alertControls.TapAnywhere.GetComponent<Text>();
					if(tapAnywhereText != null)
						tapAnywhereField.text = tapAnywhereText;
					else
						tapAnywhereField.text = Translation.Get("TAP_ANYWHERE_TO_CLOSE");
					alert._alertControls.OnClose += () => {
						closeAndCallOkCallback();
					};
				}else{
					alert._alertControls.OkButtonText.SetText(okButtonText);
					alert._alertControls.CancelButtonText.SetText(cancelButtonText);
					alert._alertControls.OkCancelButtonsContainer.SetActive(true);
					alert._alertControls.OnOK += () => {closeAndCallOkCallback();};
					alert._alertControls.OnCancel += () => {
						alert.Close();
						if(cancelCallback != null)
							cancelCallback();
					};
				}
			}
			
			if(isWaitAlert){
				alert._alertControls.ProgressWheel.SetActive(true);
			}
				
			NewAlertOpened.Invoke(alert);
			return alert;
		}
		
		/// <summary>
		/// Puts the transform just before as many trailing slots as there are siblings named
		/// LoadingContainer or DebugView. For example, with 6 children and one LoadingContainer,
		/// the index is 6-1-1=4.
		/// </summary>
		private static void setAlertContainerSiblingIndex(Transform alertPanel){
			Transform alertPanelParent = alertPanel.transform.parent;

			int bottomIndex = 0;

			for (int i = 0; i < alertPanelParent.childCount; i++) {
				string childName = alertPanelParent.GetChild(i).name;

				if(childName == "LoadingContainer" || childName == "DebugView"){
					bottomIndex++;
				}
			}

			alertPanel.transform.SetSiblingIndex(alertPanel.transform.parent.childCount - 1 - bottomIndex);
		}
		
		/// <summary>
		/// Close destroys the spawned objects without running any callback. Because the list is
		/// cleared, a second call does nothing.
		/// </summary>
		public void Close(){
			foreach(GameObject go in _gameObjectsToDestroyOnClose)
				UnityEngine.Object.Destroy(go);
			_gameObjectsToDestroyOnClose.Clear();
			
			_alertPanel = null;
		}

		/// <summary>
		/// The back button prefers the cancel callback. Only Info alerts fall back to the OK
		/// callback.
		/// </summary>
		public void CloseWithBackButton(){
			if(_userCanClose){
				Close();
				if(_cancelCallback != null)
					_cancelCallback();
				else if(_okCallback != null && _isSingleOutcomeAlert)
					_okCallback();
			}
		}

		/// <summary>
		/// _alertControls is still set after Close, even though the panel it belongs to has been
		/// destroyed.
		/// </summary>
		public void UpdateMessage(string text) {
			_alertControls.Message.text = text;
		}
	}
}
