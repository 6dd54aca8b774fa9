/*
 * On start, copies the text of a descendant iGUI label into the Label of the proxy for the
 * descendant text field. If no text field is found, the password field is used instead.
 */
using iGUI;
using Talletra.UI.IGUI;
using UnityEngine;

public class TextFieldWithLabel : MonoBehaviour
{
	private void Start()
	{
		var labelControl = gameObject.GetComponentInDescendance<iGUILabel>();
		var textField = gameObject.GetComponentInDescendance<iGUITextfield>();
		var passwordField = gameObject.GetComponentInDescendance<iGUIPasswordField>();

		ITextFieldProxy textFieldProxy;
		if (textField != null)
			textFieldProxy = textField.Proxy();
		else
			textFieldProxy = passwordField.Proxy();

		textFieldProxy.Label = labelControl.label.text;
	}
}
