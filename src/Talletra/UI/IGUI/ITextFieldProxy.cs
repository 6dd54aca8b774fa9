using UnityEngine;
using iGUI;

namespace Talletra.UI.IGUI
{
    /// <summary>
    /// Common face of iGUI text fields, password fields and text areas.
    /// </summary>
    public interface ITextFieldProxy
    {
        iGUIEventCallback FocusCallback { get; set; }
        iGUIEventCallback BlurCallback { get; set; }
        iGUIEventCallback EnterKeyCallback { get; set; }
        string Value { get; set; }
        Color TextColor { get; set; }
        bool HasFocus { get; }
        GUIStyle Style { get; }
        Rect Rect { get; }
        Rect ContainerRect { get; }
        Transform Transform { get; }
        iGUIElement IGUIElement { get; }
        string Label { get; set; }
    }
}
