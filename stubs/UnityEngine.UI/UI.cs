// Stand-in for Unity's UnityEngine.UI components the game uses: Graphic, Text, Image,
// Selectable, Button, InputField, Toggle, ScrollRect, CanvasScaler. Plain holders of their
// values; nothing is laid out or drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public Font font;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            EmailAddress
        }

        public string text = "";
        public ContentType contentType;
    }

    public class Toggle : Selectable
    {
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool vertical = true;
        public bool horizontal = true;
        public Vector2 normalizedPosition;

        /// <summary>
        /// Does nothing in this stub. In Unity it zeroes the scroll velocity so inertial scrolling
        /// stops.
        /// </summary>
        public void StopMovement()
        {
        }
    }

    public class CanvasScaler : UIBehaviour
    {
    }
}
