/*
 * Spins the attached UI Image about Z each frame by Speed times the unscaled frame time, so it
 * keeps turning while Time.timeScale is zero. Reverse flips the direction.
 */
using Talletra;
using DorneTra.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SmoothSpinningImage : MonoBehaviour
{
	public float Speed;
	public bool Reverse;

	private Image _image;

	void Start()
	{
		_image = GetComponent<Image>();
	}

	void Update()
	{
		var rot = _image.transform.rotation.eulerAngles;
		float angularSpeed = Speed * Time.unscaledDeltaTime;
		if (Reverse)
			angularSpeed = - angularSpeed;
		rot = rot.ChangeZ(rot.z - angularSpeed);
		_image.transform.rotation = Quaternion.Euler(rot);
	}
}
