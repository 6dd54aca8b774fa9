/*
 * Holds a float that an IInertiaValueObserver smooths. Update(value) stores the input as the new
 * value and asks the observer to act, and Update() reports that input stopped. The observer then
 * copies, zeroes or decays the value that GetValue returns.
 */
using UnityEngine;

public class FloatInertiaValue : IInertiaValue
{
	private	float					_newValue;
	private	float					_value;

	private	IInertiaValueObserver	_observer;

	void						IInertiaValue.SetObserver(IInertiaValueObserver observer)
	{
		_observer = observer;
	}

	bool						IInertiaValue.IsNewValueZero()
	{
		return _newValue == 0;
	}

	void						IInertiaValue.SetValueToZero()
	{
		_value = 0;
	}

	void						IInertiaValue.CopyNewValueToValue()
	{
		_value = _newValue;
	}

	bool						IInertiaValue.IsAbsMagnitudeGreaterThan(float value)
	{
		return Mathf.Abs(_value) > value;
	}

	void						IInertiaValue.ApplyInertia(float lerpValue)
	{
		_value = Mathf.Lerp(_value, 0, lerpValue);
	}

	// updater
	public void					Update(float value)
	{
		_newValue = value;
		_observer.UpdateEnabled();
	}

	public void					Update()
	{
		_observer.UpdateDisabled();
	}

	// returner
	public float				GetValue()
	{
		return _value;
	}
}
