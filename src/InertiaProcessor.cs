/*
 * Gives a value momentum: it follows input while input arrives, then keeps the last value and
 * decays it each frame until it falls under the stop threshold.
 */
using UnityEngine;

public class InertiaProcessor : IInertiaValueObserver
{
	private	int					_numberOfZeroUpdates;
	private	float				_inertia;
	private	float				_minValueTriggeringInertia;
	private bool				_hasControlLiftBeenProcessed;
	private	bool				_mustApplyInertia;

	private	IInertiaValue		_inertiaValue;

	private	float				_stopThreshold;

	public		InertiaProcessor(float inertia, float minValueTriggeringInertia, IInertiaValue inertiaValue, float stopThreshold)
	{
		_inertiaValue = inertiaValue;
		_inertia = inertia;
		_stopThreshold = stopThreshold;
		_minValueTriggeringInertia = minValueTriggeringInertia;

		_inertiaValue.SetObserver(this);
	}

	void						IInertiaValueObserver.UpdateEnabled()
	{
		if (_inertiaValue.IsNewValueZero())
		{
			_numberOfZeroUpdates++;

			// A single zero input keeps the previous value; two or more zero inputs in a row set
			// it to zero.
			if (_numberOfZeroUpdates > 1)
			{
				_inertiaValue.SetValueToZero();
			}
		}
		else
		{
			_numberOfZeroUpdates = 0;
			_inertiaValue.CopyNewValueToValue();
		}

		_hasControlLiftBeenProcessed = false;
	}

	void						IInertiaValueObserver.UpdateDisabled()
	{
		// Only the first input-less update after input decides whether to coast: values above the
		// trigger threshold keep their momentum, and smaller ones are zeroed.
		if (_hasControlLiftBeenProcessed == false)
		{
			// default is false
			if (_inertiaValue.IsAbsMagnitudeGreaterThan(_minValueTriggeringInertia))
			{
				_mustApplyInertia = true;
			} 
			else
			{
				_inertiaValue.SetValueToZero();
				_mustApplyInertia = false;
			}

			_hasControlLiftBeenProcessed = true;
		}
		else if (_mustApplyInertia)
		{
			if (_inertiaValue.IsAbsMagnitudeGreaterThan(_stopThreshold))
			{
				// Example: inertia 0.9 at deltaTime 0.02 gives 0.1 × 0.02 × 50 = 0.1, moving the
				// value 10% toward zero this frame.
				_inertiaValue.ApplyInertia((1f - _inertia) * Time.deltaTime * 50.0f);
			}
			else
			{
				_inertiaValue.SetValueToZero();
				_mustApplyInertia = false;
			}
		}
	}
}
