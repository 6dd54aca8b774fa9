/*
 * Holds Unity scene references for a shop products window: a UI container, thumbnails window, back
 * button, title text and icon, canvas scaler, and ball, bag and credits icons.
 */
using UnityEngine;
using UnityEngine.UI;
using iGUI;
using GoodOldSockets;
using Talletra.Logging;

namespace GolfMini
{
	public class ProductsViewNon3D : MonoBehaviour
	{
		public RectTransform ContainerFor3DUI;
		public GameObject ThumbnailsWindow;
		public Button BackButton;

		public Text ProductsWindowTitle;
		public Image ProductsWindowTitleIcon;

		public CanvasScaler CanvasScaler;

		public GameObject BallIcon;
		public GameObject BagIcon;
		public GameObject CreditsIcon;
	}
}
