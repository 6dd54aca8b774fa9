// Stand-in for the iGUI asset's base classes (namespace iGUI): iGUIElement, iGUIContainer,
// iGUIScrollView, iGUIPanel, iGUIRoot and the iGUIEventCallback delegate. Plain: elements are
// MonoBehaviours holding their values; nothing is drawn. Rects are in unscaled (dpi-independent)
// units: an element's rect is its positionAndSize offset by its container's rect.
using System.Collections.Generic;
using UnityEngine;

namespace iGUI
{
    public delegate void iGUIEventCallback(iGUIElement caller);

    public class iGUIElement : MonoBehaviour
    {
        public GUIContent label = new GUIContent("");
        public Color labelColor = Color.white;
        public float labelWidth;
        public GUIStyle style = new GUIStyle();
        public Rect positionAndSize;
        public iGUIEventCallback clickCallback;
        public iGUIEventCallback valueChangeCallback;
        public iGUIEventCallback focusCallback;
        public iGUIEventCallback blurCallback;
        public iGUIEventCallback enterKeyCallback;
        public int layer;

        private bool _hasFocus;

        /// <summary>Sets a control's value; valueChangeCallback runs when it changed and notify is true.</summary>
        protected void setAndNotify<T>(ref T field, T newValue, bool notify)
        {
            bool changed = !System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, newValue);
            field = newValue;
            if (changed && notify && valueChangeCallback != null) valueChangeCallback(this);
        }

        /// <summary>The rect of the enclosing container (the screen for a root or a loose element).</summary>
        public Rect containerRect
        {
            get
            {
                var parent = transform.parent;
                var container = parent != null ? parent.GetComponent<iGUIContainer>() : null;
                if (container != null)
                {
                    return container.rect;
                }
                float scale = root != null ? root.dpiScale : 1f;
                return new Rect(0, 0, Screen.width / scale, Screen.height / scale);
            }
        }

        public virtual Rect rect
        {
            get
            {
                var container = containerRect;
                return new Rect(container.x + positionAndSize.x, container.y + positionAndSize.y, positionAndSize.width, positionAndSize.height);
            }
        }

        public iGUIRoot root
        {
            get
            {
                var found = GetComponentInParent<iGUIRoot>();
                return found != null ? found : iGUIRoot.instance;
            }
        }

        public bool hasFocus()
        {
            return _hasFocus;
        }

        public void setEnabled(bool value)
        {
            enabled = value;
        }

        public void setPosition(Vector2 position)
        {
            positionAndSize = new Rect(position.x, position.y, positionAndSize.width, positionAndSize.height);
        }

        public void setPositionAndSize(Rect value)
        {
            positionAndSize = value;
        }

        public void setWidth(float width)
        {
            positionAndSize = new Rect(positionAndSize.x, positionAndSize.y, width, positionAndSize.height);
        }

        public void setHeight(float height)
        {
            positionAndSize = new Rect(positionAndSize.x, positionAndSize.y, positionAndSize.width, height);
        }

        public void setLayer(int value)
        {
            layer = value;
        }

        /// <summary>Rects are computed on every read, so there is nothing to refresh.</summary>
        public void refreshRect()
        {
        }

        /// <summary>The rect in screen pixels (scaled by the root's dpiScale).</summary>
        public Rect getAbsoluteRect()
        {
            var r = rect;
            float scale = root != null ? root.dpiScale : 1f;
            return new Rect(r.x * scale, r.y * scale, r.width * scale, r.height * scale);
        }

        public Rect getAbsoluteRectNonScaled()
        {
            return rect;
        }

        protected virtual void afterInit()
        {
        }

        protected virtual void beforeDraw()
        {
        }

        protected virtual void afterDraw()
        {
        }

        protected void Start()
        {
            afterInit();
        }

        protected void OnGUI()
        {
            beforeDraw();
            afterDraw();
        }
    }

    public class iGUIContainer : iGUIElement
    {
        public RectOffset itemsMargin = new RectOffset();

        /// <summary>Adds a child element on a new child GameObject.</summary>
        public T addElement<T>() where T : iGUIElement
        {
            var child = new GameObject(typeof(T).Name);
            child.transform.SetParent(transform, false);
            return child.AddComponent<T>();
        }
    }

    public class iGUIScrollView : iGUIContainer
    {
        public Vector2 scrollPosition;
        public float areaHeight;

        public void setAreaHeight(float height)
        {
            areaHeight = height;
        }

        public void scrollToBottom()
        {
            scrollPosition = new Vector2(scrollPosition.x, Mathf.Max(0, areaHeight - rect.height));
        }
    }

    public class iGUIPanel : iGUIContainer
    {
    }

    public class iGUIRoot : iGUIContainer
    {
        public static iGUIRoot instance;
        public static GUISkin skin = new GUISkin();
        /// <summary>The element under the pointer; set by whoever plays the pointer (host or test).</summary>
        public static iGUIElement mouseOverElement;

        public float dpiScale = 1f;

        /// <summary>A root covers the screen.</summary>
        public override Rect rect
        {
            get { return new Rect(0, 0, Screen.width / dpiScale, Screen.height / dpiScale); }
        }

        public static void setAllRootDpiScale(float scale)
        {
            foreach (var r in FindObjectsOfType<iGUIRoot>())
            {
                r.dpiScale = scale;
            }
        }

        protected void Awake()
        {
            instance = this;
        }
    }
}
