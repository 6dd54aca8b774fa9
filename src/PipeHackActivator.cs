/*
 * Enables the listed colliders only while the object named "ball" is inside this trigger. The flag
 * starts true so that the disabling call in Start takes effect, and repeated calls with the same
 * state do nothing.
 */
using UnityEngine;

public class PipeHackActivator : MonoBehaviour
{
	private	GameObject	_ball;

	public GameObject[]	HackColliders;

	private	bool		_hackEnabled = true;

	private	void		Start()
	{
		_ball = GameObject.Find("ball");

		setEnabledHack(false);
	}

	private	void		setEnabledHack(bool hackEnabled)
	{
		if (hackEnabled != _hackEnabled)
		{
			foreach (var hackCollider in HackColliders)
			{
				hackCollider.collider.enabled = hackEnabled;
			}

			_hackEnabled = hackEnabled;
		}
	}

	private void		OnTriggerEnter(Collider other)
	{
		if (other.gameObject == _ball)
		{
			setEnabledHack(true);
		}
	}

	private	void		OnTriggerExit(Collider other)
	{
		if (other.gameObject == _ball)
		{
			setEnabledHack(false);
		}
	}
}
