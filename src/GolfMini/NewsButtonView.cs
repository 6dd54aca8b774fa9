/*
 * Keeps the badge in step with the controller's unread count: Init sets visibility from the News
 * switch once, then redraws on every NewsUpdated, and a tap raises OnNewsButtonClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GolfMini.Model;

namespace GolfMini
{
    /// <summary>
    /// News button with its unread count; shown only when the News feature switch is on.
    /// </summary>
    public class NewsButtonView : MonoBehaviour
    {
        public GameObject UnreadBadge;
        public Text UnreadCountText;

        public event Action OnNewsButtonClick = () => { };

        private NewsController _newsController;

        public void Init(RootModel rootModel, NewsController newsController, FeatureSwitches featureSwitches)
        {
            _newsController = newsController;
            // Read once here; a later switch change doesn't show or hide the button.
            gameObject.SetActive(featureSwitches.News.Value);

            newsController.NewsUpdated.Subscribe(refreshUnreadCount);
            refreshUnreadCount();
        }

        public void NewsButtonClick()
        {
            OnNewsButtonClick();
        }

        private void refreshUnreadCount()
        {
            int unread = _newsController.UnreadNewsCount;
            // At zero the badge hides, though its text is still set to "0".
            UnreadBadge.SetActive(unread > 0);
            UnreadCountText.text = unread.ToString();
        }
    }
}
