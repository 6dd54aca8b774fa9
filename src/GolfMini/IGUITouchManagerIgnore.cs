/*
 * Counts a touch as being on a UI control when iGUI's hovered element exists and is neither the
 * root nor a label.
 */
using Talletra.UI;

namespace GolfMini
{
	public class IGUITouchManagerIgnore : ITouchManagerIgnore
	{
		bool ITouchManagerIgnore.ThereIsATouchOnAUIControl()
		{
            return iGUI.iGUIRoot.mouseOverElement != null
                && iGUI.iGUIRoot.mouseOverElement != iGUI.iGUIRoot.instance
                && !(iGUI.iGUIRoot.mouseOverElement is iGUI.iGUILabel);
        }
	}
}
