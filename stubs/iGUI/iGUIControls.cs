// Stand-in for the iGUI asset's controls (namespace iGUI): buttons, labels, images, text inputs,
// switch, slider, drop-down list, loading indicator. Plain holders of their values; setValue
// stores the value and calls valueChangeCallback when it changed.
using System.Collections.Generic;
using UnityEngine;

namespace iGUI
{
    public class iGUIButton : iGUIElement
    {
    }

    public class iGUILabel : iGUIElement
    {
    }

    public class iGUIImage : iGUIElement
    {
        public Texture image;
    }

    public class iGUILoadingIndicator : iGUIElement
    {
        public GUIStyle labelStyle = new GUIStyle();
    }

    public class iGUITextfield : iGUIElement
    {
        public string value = "";

        public void setValue(string newValue) { setAndNotify(ref value, newValue, true); }
    }

    public class iGUIPasswordField : iGUIElement
    {
        public string value = "";
        public string maskCharacter = "*";

        public void setValue(string newValue) { setAndNotify(ref value, newValue, true); }
    }

    public class iGUITextarea : iGUIElement
    {
        public string value = "";

        public void setValue(string newValue) { setAndNotify(ref value, newValue, true); }
    }

    public class iGUISwitch : iGUIElement
    {
        public bool value;

        public void setValue(bool newValue, bool callCallback) { setAndNotify(ref value, newValue, callCallback); }
    }

    public class iGUIFloatHorizontalSlider : iGUIElement
    {
        public float value;
        public float min;
        public float max = 1f;
        public float valueTipDuration;

        public void setValue(float newValue) { setAndNotify(ref value, newValue, true); }
    }

    public class iGUIDropDownList : iGUIElement
    {
        public List<GUIContent> options = new List<GUIContent>();
        public int selectedIndex;
    }
}
