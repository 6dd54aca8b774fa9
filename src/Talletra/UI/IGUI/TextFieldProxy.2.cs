using iGUI;
using UnityEngine;

namespace Talletra.UI.IGUI
{
    /// <summary>
    /// Adapts an iGUI text field to ITextFieldProxy; every member reads or writes the wrapped field
    /// directly, so the proxy holds no state of its own.
    /// </summary>
    internal class TextFieldProxy : ITextFieldProxy
    {
        private iGUITextfield _field;
        public TextFieldProxy(iGUITextfield textField)
        {
            _field = textField;
        }

        iGUIEventCallback ITextFieldProxy.FocusCallback
        {
            get
            {
                return _field.focusCallback;
            }
            set
            {
                _field.focusCallback = value;
            }
        }

        iGUIEventCallback ITextFieldProxy.BlurCallback
        {
            get
            {
                return _field.blurCallback;
            }
            set
            {
                _field.blurCallback = value;
            }
        }

        iGUIEventCallback ITextFieldProxy.EnterKeyCallback
        {
            get { return _field.enterKeyCallback; }
            set
            {
                _field.enterKeyCallback = value;
            }
        }

        string ITextFieldProxy.Value
        {
            get
            {
                return _field.value;
            }
            set
            {
                // Written through setValue rather than by assigning the field's value, unlike the
                // other setters here.
                _field.setValue(value);
            }
        }

        Color ITextFieldProxy.TextColor
        {
            get
            {
                // Reads and writes the style's normal state only; colours for other states are
                // left unchanged.
                return _field.style.normal.textColor;
            }
            set
            {
                // This changes the style object the field holds, so anything else sharing that
                // style sees the new colour too.
                _field.style.normal.textColor = value;
            }
        }

        bool ITextFieldProxy.HasFocus
        {
            get { return _field.hasFocus(); }
        }

        GUIStyle ITextFieldProxy.Style
        {
            get { return _field.style; }
        }

        Rect ITextFieldProxy.Rect
        {
            get
            {
                return _field.rect;
            }
        }

        Rect ITextFieldProxy.ContainerRect
        {
            get { return _field.containerRect; }
        }

        Transform ITextFieldProxy.Transform
        {
            get { return _field.transform; }
        }

        iGUIElement ITextFieldProxy.IGUIElement
        {
            // Exposes the wrapped field itself, so callers can get around this interface.
            get { return _field; }
        }


        string ITextFieldProxy.Label
        {
            get
            {
                return _field.label.text;
            }
            set
            {
                _field.label.text = value;
            }
        }
    }
}
