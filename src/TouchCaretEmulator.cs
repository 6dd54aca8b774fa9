/*
 * Draws a blinking caret image for an iGUI text or password field on touch devices. Focus and blur
 * callbacks keep the focus flag up to date. Each OnGUI pass places the caret after the measured
 * text, hides it when the text runs past the right padding, and otherwise blinks it.
 */
using System;
using Talletra;
using Talletra.UI.IGUI;
using iGUI;
using UnityEngine;

public class TouchCaretEmulator : MonoBehaviour
{
	private ITextFieldProxy _textField;
	private iGUIImage _caretImage;
	private IPlatform _platform;
	private bool _hasFocus;
	private iGUIPasswordField _passwordField;

	public bool HasFocus {
		get {
			return _hasFocus;
		}
		set {
			_hasFocus = value;
		}
	}

	// Use this for initialization
	void Start ()
	{
		_platform = MainConfiguration.Instance.Platform;
		_textField = this.gameObject.GetTextFieldProxy();
		_passwordField = this.gameObject.GetComponent<iGUIPasswordField>();

		_textField.FocusCallback += caller => { _hasFocus = true; };
		_textField.BlurCallback += caller => { _hasFocus = false; };

		var container = transform.parent.GetComponent<iGUIContainer>();
		// The caret is added to the parent container, so its rect is computed relative to that
		// container's origin.
		_caretImage = container.addElement<iGUIImage>();
		_caretImage.image = (Texture)Resources.Load("color-images/black");
		_caretImage.setLayer(5);

		_caretImage.setEnabled(false);
	}

	void OnGUI()
	{
		if (_platform.IsTouchDevice && _hasFocus)
		{
			var tfRect = new Rect(_textField.Rect.x - _textField.ContainerRect.x, _textField.Rect.y - _textField.ContainerRect.y, _textField.Rect.width, _textField.Rect.height);
			float hUsedByText = _textField.Style.CalcHeight(new GUIContent("SII3"), 400); //1px margin on top and bottom way too much ... I decided to user 'SII3' as text to take in count only the uppercase and the number 3. Can't think about other way right now
			float yOffsetForCentering = (tfRect.height - hUsedByText) / 2f;
		
			string textValue = _textField.Value;
			// A password field shows mask characters, so the width is measured on a string of the
			// same length made of the first mask character.
			if (_passwordField != null) 
				textValue = new string(_passwordField.maskCharacter[0], textValue.Length);

			// Wrapping the text in dots and subtracting the width of ".." makes leading and
			// trailing spaces count. For "ab" the result is just the width of "ab".
			float uselessWidth = _textField.Style.CalcSize(new GUIContent("..")).x;
			float workingTextWidth = _textField.Style.CalcSize(new GUIContent("." + textValue + ".")).x - uselessWidth;
			int additionalCaretOffset = 2;
			// With empty text the caret sits right at the left padding, without the 2-pixel gap.
			if (textValue == String.Empty)
				additionalCaretOffset = 0
					;
			float caretHorizontalOffset = workingTextWidth + additionalCaretOffset + _textField.Style.padding.left;

			bool isTextOverflown = false;
			if (caretHorizontalOffset > tfRect.width - _textField.Style.padding.right) {
				isTextOverflown = true;	
			}

			_caretImage.setPositionAndSize(new Rect(tfRect.x + caretHorizontalOffset, tfRect.y + yOffsetForCentering, 2, hUsedByText));

			// Blinks in 500 ms halves: the caret is visible while the milliseconds since startup
			// divided by 500 is even, so it shows from 0 to 499 ms and hides from 500 to 999 ms.
			if (isTextOverflown)
				_caretImage.setEnabled(false);
			else {
				//Caret blinking
				_caretImage.setEnabled((int)(Time.realtimeSinceStartup * 1000) / 500 % 2 == 0);	
			}
		} else {
			_caretImage.setEnabled(false);
		}

	}
}
