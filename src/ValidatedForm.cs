/*
 * Validates a Unity UI form when its button is clicked, using the UIFieldInfo components found
 * below it. Empty required fields and malformed email fields are collected into localized alerts
 * shown in one dialog. When every field passes, FormWasValidated is raised with a completion
 * callback. Until a handler calls that callback, the form counts as in progress, the spinner found
 * below it stays visible, and further clicks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Talletra;
using Talletra.Net;
using GolfMini;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ValidatedForm : MonoBehaviour
{
	public Button ValidateButton;

	private List<UIFieldInfo> _fields;
	private GameObject _progressIndicator;
	private bool _isFormInProgress;

	public event Action<Action> FormWasValidated;

	void Start()
	{
		ValidateButton.onClick.AddListener(() => validateForm());
		_fields = gameObject.GetComponentsInDescendance<UIFieldInfo>();

		var spinningImage = gameObject.GetComponentInDescendance<SmoothSpinningImage>();
		if (spinningImage != null)
			_progressIndicator = spinningImage.gameObject;
		if (_progressIndicator != null)
			_progressIndicator.SetActive(false);
	}

	private void validateForm()
	{
		if (!_isFormInProgress)
		{
			var emptyRequiredFieldNames = new List<string>();
			var emailFieldNames = new List<string>();
			bool isFormValidatedSuccessfully = true;
			var alerts = new List<string>();
			foreach (var field in _fields)
			{
				// A field's email format is checked only when it is not reported as required and
				// empty. Because the pattern needs at least one character, an empty optional email
				// field is reported as invalid.
				if (field.Required && string.IsNullOrEmpty(field.InputField.text.Trim()))
					emptyRequiredFieldNames.Add(field.Label.text);
				else if (field.InputField.contentType == InputField.ContentType.EmailAddress && !isValidEmail(field.InputField.text))
					emailFieldNames.Add(field.Label.text);
			}
			if (emptyRequiredFieldNames.Count > 0) {
				isFormValidatedSuccessfully = false;
				alerts.Add(Translation.Get("ALERT_MSG_EMPTY_REQUIRED_FIELDS").Fmt(getFieldsSubstring(emptyRequiredFieldNames)));
			}
			if (emailFieldNames.Count > 0) {
				isFormValidatedSuccessfully = false;
				alerts.Add(Translation.Get("ALERT_MSG_INVALID_EMAIL").Fmt(getFieldsSubstring(emailFieldNames)));
			}

			// With no subscribers a valid form does nothing, and the in-progress flag stays clear.
			if (isFormValidatedSuccessfully) {
				if (FormWasValidated != null)
				{
					_isFormInProgress = true;
					if (_progressIndicator != null)
						_progressIndicator.SetActive(true);

					FormWasValidated(() => {
						_isFormInProgress = false;
						if (_progressIndicator != null) 
							_progressIndicator.SetActive(false);
					});
				}
			} else  
			{
				string alertString = string.Empty;
				// A single alert is shown as it is; several are each prefixed with a dash and
				// placed on their own line.
				if (alerts.Count == 1) { 
					alertString = alerts[0]; 
				} else {
					foreach(var s in alerts) {
						alertString += "-" + s + Environment.NewLine;
					}
				}
				Alert.Info(Translation.Get("ALERT_TITLE_VALIDATION_ERROR"), alertString);
			}

		}
	}

	private string getFieldsSubstring(List<string> fieldNames)
	{
		string s;
		if (fieldNames.Count == 1)
			s = Translation.Get("ALERT_FIELDS_PART_SINGULAR").Fmt(fieldNames[0]);
		else
			s = Translation.Get("ALERT_FIELDS_PART_PLURAL").Fmt(LocalizedTextEnumeration.EnumerateInTextLocalized(fieldNames));
		// The whole phrase is lowercased, field names included.
		return s.ToLower();
	}

	/// <summary>
	/// Case-insensitive match over the whole string: a local part of dot-separated atoms, then an
	/// @, then domain labels that start and end with a letter or digit, with at least one dot after
	/// the @.
	/// </summary>
	private bool isValidEmail(string value)
	{
		return Regex.IsMatch(value, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
	}

}
