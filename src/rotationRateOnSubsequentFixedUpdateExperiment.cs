/*
 * Measures how many fixed steps pass between changes in the gyroscope's unbiased rotation rate.
 * Once per second it reports that second's counts as one comma-separated line.
 */
using UnityEngine;
using Talletra;
using System.Collections.Generic;

public class RotationRateOnSubsequentFixedUpdateExperiment :  IFixedUpdateConsumer, IMonoBehaviourEventConsumer
{
    private List<int> _listFixedUpdCountBetweenRRateUpdates = new List<int>();
    private int _fixedUpdateCountSinceLastRRateUpdate;
    private int _nextSecondForDump = 1;
    private float _startTime;

    private Vector3 _currentRRate = Vector3.zero;

    public RotationRateOnSubsequentFixedUpdateExperiment(IMonoBehaviourEventDispatcher mbed)
    {
        mbed.SubscribeFixedUpdate(this);
    }

    public void FixedUpdate()
    {
        _fixedUpdateCountSinceLastRRateUpdate++;
        float currentTime = Time.time;

        // A start time of 0 means unset, so the first fixed step records the time.
        if (_startTime == 0)
        {
            _startTime = currentTime;
        }

        var rRate = Input.gyro.rotationRateUnbiased;

        if (rRate != _currentRRate)
        {
            _currentRRate = rRate;
            // Changes on consecutive fixed steps each record 1, since the count includes the
            // current step.
            _listFixedUpdCountBetweenRRateUpdates.Add(_fixedUpdateCountSinceLastRRateUpdate);
            _fixedUpdateCountSinceLastRRateUpdate = 0;
        }

        // With a start at 2.0, the first dump, labelled 1, happens once time passes 3.0. Each
        // label is the second just ended.
        if (currentTime - _startTime > _nextSecondForDump)
        {
            dumpCurrentData();
            _listFixedUpdCountBetweenRRateUpdates.Clear();
            _nextSecondForDump++;
        }
    }

    public void dumpCurrentData()
    {
        var line = string.Join(", ", _listFixedUpdCountBetweenRRateUpdates.ConvertAll<int, string>(x => x.ToString()).ToArray());
        Dbg.Var(_nextSecondForDump.ToString(), line);
    }
}
