/*
 * Unity component that writes the translation for LanguageKey into the Text on the same object,
 * passed through RemoveDiacriticsIfNecessary with that Text's font, and rewrites it when
 * translations are updated. It remembers the string it last wrote, so it skips an update if
 * another component has replaced the text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string LanguageKey;
    private string _textPutByThisComponent;  // to prevent overriding by other components
    private Text _textComponent;



    private void Start()
    {
        init();
    }

    private void init()
    {
        // Setup needs a key and stops once a Text is found, so the update subscription is added
        // only once.
        if (_textComponent == null && !string.IsNullOrEmpty(LanguageKey))
        {
            _textComponent = GetComponent<Text>();
            if (_textComponent != null)
			{
				updateTranslation();
			  	Translation.OnTranslationsUpdated.Subscribe (() => onTranslationsUpdated());
			}
        }
    }

    public void SetLanguageKey(string key)
    {
        LanguageKey = key;
        // Once initialized, init does nothing more: the new key is applied here.
        if (_textComponent != null)
            updateTranslation();
        init();
    }

    private void updateTranslation()
    {
        _textPutByThisComponent = Translation.Get(LanguageKey).RemoveDiacriticsIfNecessary(_textComponent.font);
        _textComponent.text = _textPutByThisComponent;
    }

    private void onTranslationsUpdated()
    {
        if (_textComponent.text == _textPutByThisComponent)  // nobody else overrode this
        {
            updateTranslation();
        }
    }
}
