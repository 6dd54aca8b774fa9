/*
 * Holds one form field's label, input and required flag for validation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFieldInfo : MonoBehaviour
{
	public Text Label;
	public InputField InputField;
	public bool Required;
}
