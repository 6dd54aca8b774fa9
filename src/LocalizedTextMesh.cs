/*
 * On Awake, fills the required TextMesh with the string Language.Get returns for keyValue; a null
 * key only logs an error.
 */
using UnityEngine;

[RequireComponent (typeof(TextMesh))]
public class LocalizedTextMesh : MonoBehaviour {

	public string keyValue;

	public void Awake () {
		LocalizeTextMesh (keyValue);
	}

	public void LocalizeTextMesh (string keyValue) {
		if (keyValue == null) {
			Debug.LogError ("Please set the KeyValue that should be used for this TextMesh (" + name + ")");
			return;
		}
		TextMesh textMesh = this.gameObject.GetComponent<TextMesh> ();
		textMesh.text = Language.Get(keyValue);
	}

}
