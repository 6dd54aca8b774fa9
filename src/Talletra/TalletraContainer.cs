/*
 * Gives each MonoBehaviour type one shared instance, kept as a component on one of two holder
 * GameObjects that are found by name. The persistent holder survives scene loads; the other is
 * destroyed with its scene, so its components are rebuilt on the first request after a load. Every
 * public method finds or creates its holder, then returns the component of type T, adding it if
 * absent. The out overloads report whether it was just added, so the caller can set it up.
 */
using System;
using UnityEngine;

namespace Talletra
{
    public static class TalletraContainer
    {
        private static GameObject getPersistentTalletraGameObject()
        {
            // GameObject.Find matches only active objects, so an inactive holder leads to a second
            // one being created.
            GameObject persistentTalletraGameObject = GameObject.Find("persistent talletra container");
            if (persistentTalletraGameObject == null)
            {
                persistentTalletraGameObject = new GameObject("persistent talletra container");
                UnityEngine.Object.DontDestroyOnLoad(persistentTalletraGameObject);
            }

            return persistentTalletraGameObject;
        }

        private static GameObject getNonPersistentTalletraGameObject()
        {
            GameObject nonPersistentTalletraGameObject = GameObject.Find("non persistent talletra container");
            if (nonPersistentTalletraGameObject == null)
            {
                // Not marked DontDestroyOnLoad, so it is destroyed when its scene unloads.
                nonPersistentTalletraGameObject = new GameObject("non persistent talletra container");
            }

            return nonPersistentTalletraGameObject;
        }

        public static T GetScriptInstance<T>()
            where T : MonoBehaviour
        {
            bool foundBlankObject;
            return getScriptInstance<T>(getNonPersistentTalletraGameObject(), out foundBlankObject);
        }

        public static T GetScriptInstance<T>(out bool didCreateInstance)
            where T : MonoBehaviour
        {
            return getScriptInstance<T>(getNonPersistentTalletraGameObject(), out didCreateInstance);
        }

        public static T GetPersistentScriptInstance<T>()
            where T : MonoBehaviour
        {
            bool foundBlankObject;
            return getScriptInstance<T>(getPersistentTalletraGameObject(), out foundBlankObject);
        }

        public static T GetPersistentScriptInstance<T>(out bool didCreateInstance)
            where T : MonoBehaviour
        {
            return getScriptInstance<T>(getPersistentTalletraGameObject(), out didCreateInstance);
        }

        private static T getScriptInstance<T>(GameObject talletraObject, out bool didCreateInstance)
            where T : MonoBehaviour
        {
            // There is one component of type T per holder: the first call adds it and reports
            // true, and later calls get the same one and false.
            T component = talletraObject.GetComponent<T>();
            if (component == null)
            {
                component = talletraObject.AddComponent<T>();
                didCreateInstance = true;
            }
            else
            {
                didCreateInstance = false;
            }

            return component;
        }
    }
}
