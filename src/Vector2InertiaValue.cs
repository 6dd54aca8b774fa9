/*
 * Vector2 counterpart of the float inertia value. Update(value) stores input and notifies the
 * observer, and Update() reports that input was released. The observer then copies, zeroes or
 * decays the value that GetValue returns.
 */
using UnityEngine;

public class Vector2InertiaValue : IInertiaValue
{
	private	Vector2					_newValue;
	private	Vector2					_value;

	private	IInertiaValueObserver	_observer;

	void						IInertiaValue.SetObserver(IInertiaValueObserver observer)
	{
		_observer = observer;
	}

	bool						IInertiaValue.IsNewValueZero()
	{
		return _newValue == Vector2.zero;
	}

	void						IInertiaValue.SetValueToZero()
	{
		_value = Vector2.zero;
	}

	void						IInertiaValue.CopyNewValueToValue()
	{
		_value = _newValue;
	}

	bool						IInertiaValue.IsAbsMagnitudeGreaterThan(float value)
	{
		// Magnitude is never negative, so Abs leaves it unchanged and the test compares the
		// vector's length with the threshold.
		return Mathf.Abs(_value.magnitude) > value;
	}

	void						IInertiaValue.ApplyInertia(float lerpValue)
	{
		_value = Vector2.Lerp(_value, Vector2.zero, lerpValue);
	}

	// updater
	public void					Update(Vector2 value)
	{
		_newValue = value;
		_observer.UpdateEnabled();
	}

	public void					Update()
	{
		_observer.UpdateDisabled();
	}

	// returner
	public Vector2				GetValue()
	{
		return _value;
	}
}
