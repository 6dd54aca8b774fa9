/*
 * Extension methods set text on iGUI controls and on Unity UI Text. Each routes the string through
 * RemoveDiacriticsIfNecessary together with the control's style or font. RemoveDiacritics strips
 * accent marks.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using iGUI;
using UnityEngine.UI;

public static class RemoveDiacriticsExtensions
{
	public static void SetText(this iGUILoadingIndicator loadingIndicator, string text) {
		loadingIndicator.label.text = text.RemoveDiacriticsIfNecessary(loadingIndicator.labelStyle);
	}

	public static void SetText(this iGUIPanel panel, string text) {
		panel.label.text = text.RemoveDiacriticsIfNecessary(panel.style);
	}

	public static void SetText(this iGUILabel label, string text) {
		label.label.text = text.RemoveDiacriticsIfNecessary(label.style);
	}

	public static void SetText(this iGUIButton button, string text) {
		button.label.text = text.RemoveDiacriticsIfNecessary(button.style);
	}

	public static void SetText(this UnityEngine.UI.Text control, string text) {
		control.text = text.RemoveDiacriticsIfNecessary(control.font);
	}

	/// <summary>
	/// Returns the text as given; the style is not read.
	/// </summary>
	public static string RemoveDiacriticsIfNecessary(this string text, GUIStyle style) {
		return text;
	}

	public static string RemoveDiacriticsIfNecessary(this string text, Font font) {
		return text;
	}

	public static string RemoveDiacritics(this string text) {
		// FormD splits an accented letter into its base letter plus a combining mark, so é becomes
		// e and U+0301. The loop drops the marks and FormC recomposes what remains, turning "Café"
		// into "Cafe". Letters with no canonical decomposition, such as ø, pass through unchanged.
		var normalizedString = text.Normalize(NormalizationForm.FormD);
		var stringBuilder = new StringBuilder();
		foreach (char c in normalizedString) {
			var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
			if (unicodeCategory != UnicodeCategory.NonSpacingMark)
				stringBuilder.Append(c);
		}
		return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
	}
}
