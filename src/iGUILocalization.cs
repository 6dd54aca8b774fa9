/*
 * Looks up LanguageKey with Translation.Get and writes the result to the first iGUI label, button,
 * panel or loading indicator found on this object, checked in that order. A null or empty key
 * leaves the text unchanged.
 */
using iGUI;
using UnityEngine;

public class iGUILocalization : MonoBehaviour
{
	public string LanguageKey;

	void Start()
	{
		if (!string.IsNullOrEmpty(LanguageKey))
		{
			var translation = Translation.Get(LanguageKey);
			var label = GetComponent<iGUILabel>();
			if (label != null) {
				label.SetText(translation);
				return;
			}
			var button = GetComponent<iGUIButton>();
			if (button != null) {
				button.SetText(translation);
				return;
			}
			var panel = GetComponent<iGUIPanel>();
			if (panel != null) {
				panel.SetText(translation);
				return;
			}
			var loadingIndicator = GetComponent<iGUILoadingIndicator>();
			if (loadingIndicator != null) {
				loadingIndicator.SetText(translation);
				return;
			}
		}
	}
}
