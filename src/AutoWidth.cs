/*
 * Keeps an iGUILabel on the same GameObject exactly as wide as its text, measuring only when the
 * text changes.
 */
using System;
using UnityEngine;
using iGUI;

public class AutoWidth : MonoBehaviour {
	private string _prevText;
	private iGUILabel _label;

	private void Awake() {
		_label = GetComponent<iGUILabel>();
		if (_label == null) {
			throw new Exception(typeof(AutoWidth).Name + " was added to " + gameObject.name + " which is not a label.");
		}
	}

	private void OnGUI() {
		string currentText = _label.label.text;

		// _prevText starts null, so the first non-null text always triggers a resize.
		if (currentText != _prevText) {
			float newWidth = _label.style.CalcSize(_label.label).x;
			_label.setWidth(newWidth);
			_prevText = currentText;
		}
	}
}
