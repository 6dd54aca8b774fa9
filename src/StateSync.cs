/*
 * Stores the latest value published for each StateName and pushes each new value to the observers
 * subscribed to that name; late subscribers get the stored value at once. A helper GameObject
 * marks the current scene: once Unity destroys it, the next Instance access counts a scene reset,
 * publishes that count, then clears all states and observers.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateSync
{
    // singleton
    private StateSync()
    {
        Init();
    }
    private static StateSync _instance = null;
    private void Init()
    {
        _lastStates = new Dictionary<int, object>();
        _observersByStateName = new Dictionary<int, List<IStateObserver>>();
        _objectOfCurrentScene = new GameObject();
        _objectOfCurrentScene.name = "StateSyncHelperObject";
    }

    // instance content
    private static int _sceneResetCount = 0;
    Dictionary<int, object> _lastStates;
    Dictionary<int, List<IStateObserver>> _observersByStateName;
    GameObject _objectOfCurrentScene;
    public static StateSync Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StateSync();
            }
            // Unity's overloaded equality reports a destroyed GameObject as null, so this detects
            // that the scene was unloaded.
            if (_instance._objectOfCurrentScene == null)
            {
                _sceneResetCount += 1;
                // Publishing before Init lets observers from the previous scene receive the count;
                // Init then discards them along with the stored value.
                _instance.NotifyState(StateName.LoadSceneCount, _sceneResetCount);
                _instance.Init();
            }
            return _instance;
        }
    }

    public void NotifyState(StateName name, object state)
    {
        // The value is kept even without observers so Subscribe can replay it later.
        _lastStates[(int)name] = state;
        if (_observersByStateName.ContainsKey((int)name))
        {
            var list = _observersByStateName[(int)name];
            // use for loop as calling NewState could add a new observer to the list
            for (int i = 0; i < list.Count; ++i)
            {
                var observer = list[i];
                observer.NewState(name, state);
            }
        }
    }

    public void Subscribe(StateName stateName, IStateObserver observer)
    {
        if (!_observersByStateName.ContainsKey((int)stateName))
        {
            _observersByStateName[(int)stateName] = new List<IStateObserver>();
        }
        // Duplicates are not filtered, so an observer added twice receives every state twice.
        _observersByStateName[(int)stateName].Add(observer);
        if (_lastStates.ContainsKey((int)stateName))
        {
            observer.NewState(stateName, _lastStates[(int)stateName]);
        }
    }

    public void CheckSceneLoaded()
    {
    }
}
