/*
 * Shows grey placeholder text in an empty iGUI text field or area by writing it as the value at
 * setup and on blur, and clearing it on focus. Extension methods attach it through a proxy and
 * return the field for chaining.
 */
using UnityEngine;
using iGUI;

namespace Talletra.UI.IGUI {
	public class Placeholder
	{
		private ITextFieldProxy _textField;
		private string _placeholder;
		private Color _textColorBackup;

		internal Placeholder(ITextFieldProxy textField, string placeholder) {
			_textField = textField;
			_placeholder = placeholder;

			// Using += through the proxy keeps any focus or blur handlers already on the field.
			textField.FocusCallback += textField_OnFocus;
			textField.BlurCallback += textField_Blur;

			putPlaceholderIfValueEmpty();
		}

		private void textField_OnFocus(iGUIElement element) {
			removePlaceHolder();
		}

		private void textField_Blur(iGUIElement element) {
			putPlaceholderIfValueEmpty();
		}

		private void putPlaceholderIfValueEmpty() {
			if (string.IsNullOrEmpty(_textField.Value)) {
				// The real colour is saved only when the placeholder goes in, and
				// removePlaceHolder restores that saved colour.
				_textColorBackup = _textField.TextColor;
				_textField.TextColor = new Color(.65f, .65f, .65f);
				_textField.Value = _placeholder;
			}
		}

		private void removePlaceHolder() {
			// Any value equal to the placeholder text is treated as the placeholder and cleared on
			// focus.
			if (_textField.Value == _placeholder) {
				_textField.TextColor = _textColorBackup;
				_textField.Value = string.Empty;
			}
		}
	}

	public static class PlaceholderExtensions {
		public static iGUITextfield Placeholder(this iGUITextfield textField, string placeholder) {
			new Placeholder(textField.Proxy(), placeholder);
			return textField;
		}

		public static iGUITextarea Placeholder(this iGUITextarea textArea, string placeholder) {
			new Placeholder(textArea.Proxy(), placeholder);
			return textArea;
		}
	}
}
