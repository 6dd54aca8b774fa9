/*
 * Wraps iGUI text fields, password fields and text areas behind ITextFieldProxy so callers such as
 * Placeholder handle all three through one type. The Proxy extension methods build a new proxy on
 * every call, and each proxy stores only the wrapped field. Several proxies of one field therefore
 * see and change the same state. GetTextFieldProxy picks the right proxy from the components of a
 * GameObject.
 */
using System;
using System.Linq;
using UnityEngine;
using iGUI;

namespace Talletra.UI.IGUI {
	public static class ProxyExtensions {
		public static ITextFieldProxy Proxy(this iGUITextfield textField) {
			return new TextFieldProxy(textField);
		}

		public static ITextFieldProxy Proxy(this iGUIPasswordField passwordField) {
			return new PasswordFieldProxy(passwordField);
		}

		public static ITextFieldProxy Proxy(this iGUITextarea textArea) {
			return new TextAreaProxy(textArea);
		}

		/// <summary>
		/// A text field wins over a password field when both exist; text areas are not looked up
		/// here, so a GameObject carrying only an iGUITextarea throws NotImplementedException.
		/// </summary>
		public static ITextFieldProxy GetTextFieldProxy(this GameObject gameObject) {
			iGUITextfield field = gameObject.GetComponent<iGUITextfield>();
			iGUIPasswordField passwordField = gameObject.GetComponent<iGUIPasswordField>();
			
			if (field != null) {
				return field.Proxy();
			} else if (passwordField != null) {
				return passwordField.Proxy();
			} else {
				throw new NotImplementedException("Could not retrieve textfield from gameobject\"" + gameObject.transform.name + "\"");
			}
		}
	}

	/// <summary>
	/// The three proxies forward to identical iGUI members so placeholder code can work with any
	/// field type.
	/// Adapts an iGUI text field to ITextFieldProxy; every member reads or writes the wrapped field
	/// directly, so the proxy holds no state of its own.
	/// </summary>
	class TextFieldProxy : ITextFieldProxy
	{
		private iGUITextfield _field;

		public TextFieldProxy(iGUITextfield textField) {
			_field = textField;
		}

		/// <summary>
		/// The setters replace the field's delegate, so Placeholder's += reads the current handlers
		/// through the getter and writes back the combined delegate, leaving earlier handlers
		/// attached.
		/// </summary>
		iGUIEventCallback ITextFieldProxy.FocusCallback
		{
			get { return _field.focusCallback; }
			set { _field.focusCallback = value; }
		}

		iGUIEventCallback ITextFieldProxy.BlurCallback
		{
			get { return _field.blurCallback; }
			set { _field.blurCallback = value; }
		}

		/// <summary>
		/// Settable here, unlike TextAreaProxy, which throws for this member.
		/// </summary>
		iGUIEventCallback ITextFieldProxy.EnterKeyCallback
		{
			get { return _field.enterKeyCallback; }
			set { _field.enterKeyCallback = value; }
		}

		string ITextFieldProxy.Value
		{
			get { return _field.value; }
			set { _field.setValue(value); }
		}

		Color ITextFieldProxy.TextColor
		{
			// Only the normal-state colour of the field's style is read and changed; other style
			// states are left as they are.
			get { return _field.style.normal.textColor; }
			set { _field.style.normal.textColor = value; }
		}

		bool ITextFieldProxy.HasFocus
		{
			// Queried from the field on every read, never cached.
			get { return _field.hasFocus(); }
		}

		GUIStyle ITextFieldProxy.Style
		{
			get { return _field.style; }
		}

		Rect ITextFieldProxy.Rect
		{
			get { return _field.rect; }
		}

		Rect ITextFieldProxy.ContainerRect
		{
			get { return _field.containerRect; }
		}

		Transform ITextFieldProxy.Transform
		{
			get { return _field.transform; }
		}

		/// <summary>
		/// Returns the wrapped field itself, giving access to iGUIElement members the interface
		/// does not expose.
		/// </summary>
		iGUIElement ITextFieldProxy.IGUIElement
		{
			get { return _field; }
		}

		string ITextFieldProxy.Label
		{
			// Label is the text of the field's label content, separate from Value.
			get { return _field.label.text; }
			set { _field.label.text = value; }
		}
	}

	/// <summary>
	/// Same forwarding as TextFieldProxy, against iGUIPasswordField; created by
	/// Proxy(iGUIPasswordField) and GetTextFieldProxy.
	/// </summary>
	class PasswordFieldProxy : ITextFieldProxy
	{
		private iGUIPasswordField _field;

		public PasswordFieldProxy(iGUIPasswordField passwordField) {
			_field = passwordField;
		}

		iGUIEventCallback ITextFieldProxy.FocusCallback
		{
			get { return _field.focusCallback; }
			set { _field.focusCallback = value; }
		}

		iGUIEventCallback ITextFieldProxy.BlurCallback
		{
			get { return _field.blurCallback; }
			set { _field.blurCallback = value; }
		}

		iGUIEventCallback ITextFieldProxy.EnterKeyCallback
		{
			get { return _field.enterKeyCallback; }
			set { _field.enterKeyCallback = value; }
		}

		string ITextFieldProxy.Value
		{
			get { return _field.value; }
			set { _field.setValue(value); }
		}

		Color ITextFieldProxy.TextColor
		{
			get { return _field.style.normal.textColor; }
			set { _field.style.normal.textColor = value; }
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
			get { return _field.rect; }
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
			get { return _field; }
		}

		string ITextFieldProxy.Label
		{
			get { return _field.label.text; }
			set { _field.label.text = value; }
		}
	}

	/// <summary>
	/// Same forwarding for iGUITextarea, except for EnterKeyCallback.
	/// </summary>
	class TextAreaProxy : ITextFieldProxy
	{
		private iGUITextarea _field;

		public TextAreaProxy(iGUITextarea textArea) {
			_field = textArea;
		}

		iGUIEventCallback ITextFieldProxy.FocusCallback
		{
			get { return _field.focusCallback; }
			set { _field.focusCallback = value; }
		}

		iGUIEventCallback ITextFieldProxy.BlurCallback
		{
			get { return _field.blurCallback; }
			set { _field.blurCallback = value; }
		}

		/// <summary>
		/// Both accessors throw NotImplementedException, so even reading this member or using += on
		/// it fails for text areas; Placeholder only uses focus and blur.
		/// </summary>
		iGUIEventCallback ITextFieldProxy.EnterKeyCallback {
			get {
				throw new NotImplementedException("EnterKeyCallback not supported for " + typeof(iGUITextarea).Name);
			}
			set {
				throw new NotImplementedException("EnterKeyCallback not supported for " + typeof(iGUITextarea).Name);
			}
		}

		string ITextFieldProxy.Value
		{
			get { return _field.value; }
			set { _field.setValue(value); }
		}

		Color ITextFieldProxy.TextColor
		{
			get { return _field.style.normal.textColor; }
			set { _field.style.normal.textColor = value; }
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
			get { return _field.rect; }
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
			get { return _field; }
		}

		string ITextFieldProxy.Label
		{
			get { return _field.label.text; }
			set { _field.label.text = value; }
		}
	}
}
